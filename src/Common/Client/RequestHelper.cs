/*
 * Calls the API over HTTP GET, either plainly or with signed headers. GetFilter first collects the
 * URL's query parameters. It then gets the staff member's sign token through GetSignToken, which
 * fetches it from the GetToken endpoint with an unsigned GET and caches it in HttpRuntime.Cache
 * until its ExpireTime. GetQueryString joins the sorted parameters, and SignExtension.Sign hashes
 * them with the timestamp, nonce, staff id and token. The four values are sent as headers, and the
 * JSON response is deserialized into the caller's type.
 */
using Common.API;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Caching;

namespace Common.Client
{
    /// <summary>
    /// 调用接口的客户端：普通 GET 请求，以及按 Filters/ApiSecurityFilter 的规则签名的请求
    /// </summary>
    public class RequestHelper
    {
        /// <summary>
        /// GET 请求，返回响应正文（UTF-8）
        /// </summary>
        public static string RequestGet(string url)
        {
            return RequestGet(url, null);
        }

        private static string RequestGet(string url, IDictionary<string, string> headers)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            // GetResponse throws WebException for error status codes, so such responses never
            // reach the reader.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 取员工的签名令牌：调用 api/GetToken/GetToken，令牌缓存到过期为止
        /// </summary>
        public static Token GetSignToken(int staffId)
        {
            return GetSignToken(staffId, false);
        }

        private static Token GetSignToken(int staffId, bool refresh)
        {
            string key = "client_token_" + staffId;
            Token token = HttpRuntime.Cache.Get(key) as Token;
            // A new token is fetched on a cache miss, on a forced refresh, or once ExpireTime has
            // passed.
            if (token == null || refresh || token.ExpireTime <= DateTime.Now)
            {
                string json = RequestGet(ApiBase() + "/api/GetToken/GetToken?staffId=" + staffId);
                ResultObj<Token> result = JsonConvert.DeserializeObject<ResultObj<Token>>(json);
                token = result == null ? null : result.body;
                if (token != null)
                {
                    // The token is cached with an absolute expiry at its own ExpireTime; a failed
                    // or empty result caches nothing, and null is returned.
                    HttpRuntime.Cache.Insert(key, token, null, token.ExpireTime, Cache.NoSlidingExpiration);
                }
            }
            return token;
        }

        /// <summary>
        /// GET 请求的签名数据：参数按名称排序后“名值”依次相连，例如 {b:2,a:1} 得到 "a1b2"
        /// </summary>
        public static string GetQueryString(Dictionary<string, string> parames)
        {
            // SortedDictionary uses the default string comparer, which is culture-aware, so the
            // server must order parameter names the same way or the signature will not match.
            IDictionary<string, string> sorted = new SortedDictionary<string, string>(parames);
            StringBuilder query = new StringBuilder();
            foreach (var item in sorted)
            {
                if (!string.IsNullOrEmpty(item.Key))
                {
                    query.Append(item.Key).Append(item.Value);
                }
            }
            return query.ToString();
        }

        /// <summary>
        /// 带签名的 GET 请求，响应 json 转为 T
        /// </summary>
        /// <param name="url">接口地址（含查询参数）</param>
        /// <param name="staffId">员工 id</param>
        /// <param name="sign">是否用员工令牌签名（否则为公共签名，令牌为空）</param>
        /// <param name="refreshToken">是否重新获取令牌</param>
        public static T GetFilter<T>(string url, int staffId, bool sign = true, bool refreshToken = false)
        {
            //查询参数
            Dictionary<string, string> parames = new Dictionary<string, string>();
            int index = url.IndexOf('?');
            if (index >= 0)
            {
                var query = HttpUtility.ParseQueryString(url.Substring(index + 1));
                foreach (string name in query.AllKeys)
                {
                    // ParseQueryString returns a parameter without '=' under a null name, and it
                    // is left out of the signed data.
                    if (name != null)
                    {
                        // Values arrive URL-decoded, and a repeated name yields its values joined
                        // by commas, e.g. a=1&a=2 gives "1,2".
                        parames[name] = query[name];
                    }
                }
            }
            string signToken = "";
            if (sign)
            {
                Token token = GetSignToken(staffId, refreshToken);
                // Without a token the empty string is used, the same as a public signature.
                signToken = token == null ? "" : token.SignToken.ToString();
            }
            // Unix-epoch milliseconds in UTC, written as a decimal string.
            string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
            // Format "N" gives 32 hex digits with no hyphens.
            string nonce = Guid.NewGuid().ToString("N");
            string data = GetQueryString(parames);
            var headers = new Dictionary<string, string>
            {
                { "staffid", staffId.ToString() },
                { "timestamp", timestamp },
                { "nonce", nonce },
                { "signature", SignExtension.Sign(timestamp, nonce, staffId, signToken, data) }
            };
            string json = RequestGet(url, headers);
            // A body that is not JSON makes DeserializeObject throw.
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 接口根地址：appSettings 的 ApiBaseUrl，没有时为当前请求的站点
        /// </summary>
        private static string ApiBase()
        {
            string apiBase = ConfigurationManager.AppSettings["ApiBaseUrl"];
            if (string.IsNullOrEmpty(apiBase) && HttpContext.Current != null)
            {
                apiBase = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
            }
            // The trailing slash is trimmed because callers append paths that begin with '/'. With
            // no setting and no current request, the base is empty and the GetToken URL is
            // relative.
            return (apiBase ?? "").TrimEnd('/');
        }
    }
}
