using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace syvitia.Tests
{
    /// <summary>
    /// A browser's session with the admin back office: logs in through login.aspx's postback and keeps its cookies.
    /// </summary>
    public class AdminSession
    {
        public readonly CookieContainer Cookies = new CookieContainer();

        /// <summary>Logs in as the seeded super administrator (or the given one).</summary>
        public static AdminSession Login(string name = "admin", string password = "admin123", bool rememberMe = false)
        {
            var session = new AdminSession();
            var form = new NameValueCollection { { "txtName", name }, { "txtPassword", password }, { "btnSubmit", "登录" } };
            if (rememberMe)
            {
                form["chkRememberMe"] = "on";
                form["rememberMe"] = "1";
            }
            session.PostBack("/admin/page/login.aspx", form);
            return session;
        }

        /// <summary>GETs a path; returns the final URL (after redirects) and the text.</summary>
        public string Get(string path, out string finalUrl)
        {
            var request = Request(path);
            return Read(request, out finalUrl);
        }

        public string Get(string path)
        {
            string ignored;
            return Get(path, out ignored);
        }

        /// <summary>POSTs form fields (as a handler reads them) and returns the text.</summary>
        public string Post(string path, NameValueCollection form)
        {
            string ignored;
            return Post(path, form, out ignored);
        }

        /// <summary>POSTs a form to a handler under /admin/page/ashx/ as its list page x/y_list.aspx does (the referrer, which the handler logs).</summary>
        public string Handler(string handler, NameValueCollection form)
        {
            string ignored;
            return Post("/admin/page/ashx/" + handler, form, out ignored, Site.BaseUrl + "/admin/page/" + handler.Replace(".ashx", "_list.aspx"));
        }

        public string Post(string path, NameValueCollection form, out string finalUrl, string referer = null)
        {
            var request = Request(path);
            request.Referer = referer;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.AllKeys.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(form[k]))));
            using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            return Read(request, out finalUrl);
        }

        /// <summary>
        /// Loads a WebForms page, then posts it back with its hidden state fields, the fields it had and the given
        /// ones (a button's name and value to click it), as a browser would.
        /// </summary>
        public string PostBack(string path, NameValueCollection fields, out string finalUrl)
        {
            string page = Get(path);
            var form = new NameValueCollection();
            foreach (Match m in Regex.Matches(page, "<input[^>]*>"))
            {
                string tag = m.Value;
                string name = Attr(tag, "name"), type = (Attr(tag, "type") ?? "text").ToLowerInvariant();
                if (name == null || type == "submit" || type == "button" || type == "checkbox" || type == "file") continue;
                form[name] = HttpUtility.HtmlDecode(Attr(tag, "value") ?? "");
            }
            foreach (Match m in Regex.Matches(page, "<select[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var selected = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected");
                var first = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                form[m.Groups[1].Value] = HttpUtility.HtmlDecode(selected.Success ? selected.Groups[1].Value + selected.Groups[2].Value : first.Groups[1].Value);
            }
            foreach (Match m in Regex.Matches(page, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                form[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
            foreach (string key in fields.AllKeys) form[key] = fields[key];
            return Post(path, form, out finalUrl);
        }

        public string PostBack(string path, NameValueCollection fields)
        {
            string ignored;
            return PostBack(path, fields, out ignored);
        }

        private static string Attr(string tag, string name)
        {
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        private HttpWebRequest Request(string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(path.StartsWith("http") ? path : Site.BaseUrl + path);
            request.CookieContainer = Cookies;
            request.Timeout = 120000;
            return request;
        }

        private static string Read(HttpWebRequest request, out string finalUrl)
        {
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                finalUrl = response.ResponseUri.ToString();
                return reader.ReadToEnd();
            }
        }
    }
}
