// A stand-in for WeChat's servers (api.weixin.qq.com and WeChat Pay's api.mch.weixin.qq.com), for running and
// testing the shop on this machine only. It is not WeChat and talks to nothing outside 127.0.0.1.
//
//   GET  /sns/jscode2session?appid=&secret=&js_code=&grant_type=   openid + session_key computed from js_code
//   GET  /cgi-bin/token?grant_type=client_credential&appid=&secret=  a new access_token (remembered)
//   POST /wxa/getwxacodeunlimit?access_token=   (JSON body)           a PNG image drawn from scene/width
//   POST /pay/unifiedorder   (XML, signed with the merchant key)      prepay_id; the order is remembered
//   POST /pay/orderquery     (XML, signed; by transaction_id)         trade_state SUCCESS for a paid order
//
// Billing answers unpaid: nothing here ever pays an order by itself. Only a test's (or a person's) own call does:
//   POST /stand-in/pay?prepay_id=...      (as found in the JS parameters' package "prepay_id=...")
//                                         marks the order paid, sends the signed result notification XML to the
//                                         order's notify_url and answers with what that URL answered (status 200,
//                                         header X-Transaction-Id; 502 when notify_url failed, 404 for no such order).
//                                         Called again, it sends the same notification again (as WeChat Pay retries).
//   GET  /stand-in/orders                 the remembered orders as JSON
//
// Usage: mono WeChatStandIn.exe [--port 9100] [--key <merchant key>]
//        (or env WECHAT_STANDIN_PORT / WXPAY_KEY; the key must equal Web.config's WxPayKey)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace WeChatStandIn
{
    public class Program
    {
        public static int Main(string[] args)
        {
            int port = 9100;
            string key = "00000000000000000000000000000000";
            string envPort = Environment.GetEnvironmentVariable("WECHAT_STANDIN_PORT");
            string envKey = Environment.GetEnvironmentVariable("WXPAY_KEY");
            if (!string.IsNullOrEmpty(envPort)) port = int.Parse(envPort);
            if (!string.IsNullOrEmpty(envKey)) key = envKey;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--key" && i + 1 < args.Length) key = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: WeChatStandIn.exe [--port N] [--key MERCHANT_KEY]");
                    return 2;
                }
            }

            var server = new StandInServer(key);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("WeChat stand-in listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => server.Handle(ctx));
            }
        }
    }

    /// <summary>One order as WeChat Pay remembers it; transaction_id is set once it is paid.</summary>
    public class PayOrder
    {
        public string out_trade_no;
        public string prepay_id;
        public int total_fee;
        public string attach;
        public string notify_url;
        public string openid;
        public string transaction_id;
    }

    public class StandInServer
    {
        private readonly string key;
        private readonly object sync = new object();
        private readonly Dictionary<string, PayOrder> orders = new Dictionary<string, PayOrder>(); // by prepay_id
        private readonly HashSet<string> accessTokens = new HashSet<string>();

        public StandInServer(string key)
        {
            this.key = key;
        }

        public void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                string body = ReadBody(ctx.Request);
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
                switch (path)
                {
                    case "/sns/jscode2session": JsCode2Session(ctx); break;
                    case "/cgi-bin/token": Token(ctx); break;
                    case "/wxa/getwxacodeunlimit": WxaCode(ctx, body); break;
                    case "/pay/unifiedorder": UnifiedOrder(ctx, body); break;
                    case "/pay/orderquery": OrderQuery(ctx, body); break;
                    case "/stand-in/pay": MarkPaid(ctx); break;
                    case "/stand-in/orders": ListOrders(ctx); break;
                    default: Write(ctx, 404, "text/plain", "not found: " + path); break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { Write(ctx, 500, "text/plain", ex.Message); } catch { }
            }
        }

        #region sign-in, token, mini-program code
        private void JsCode2Session(HttpListenerContext ctx)
        {
            // Here appid and secret are not checked and a js_code can be used any number of times,
            // whereas WeChat rejects a wrong secret and a code that has already been used.
            string code = ctx.Request.QueryString["js_code"];
            if (string.IsNullOrEmpty(code))
            {
                WriteJson(ctx, "{\"errcode\":41008,\"errmsg\":\"missing code\"}");
                return;
            }
            // the same code always gives the same user
            string openid = "o" + Base64Url(Util.Sha256("openid:" + code)).Substring(0, 27);
            string sessionKey = Convert.ToBase64String(Util.Sha256("session_key:" + code).Take(16).ToArray());
            WriteJson(ctx, "{\"session_key\":" + Json.Str(sessionKey) + ",\"openid\":" + Json.Str(openid) + "}");
        }

        private void Token(HttpListenerContext ctx)
        {
            // Only grant_type and a non-empty appid are checked here; WeChat also checks the
            // secret.
            if (ctx.Request.QueryString["grant_type"] != "client_credential" || string.IsNullOrEmpty(ctx.Request.QueryString["appid"]))
            {
                WriteJson(ctx, "{\"errcode\":40002,\"errmsg\":\"invalid grant_type\"}");
                return;
            }
            string token = Base64Url(Util.RandomBytes(48));
            // Tokens here stay valid for as long as the process runs, whatever expires_in says,
            // whereas WeChat's access tokens expire.
            lock (sync) accessTokens.Add(token);
            WriteJson(ctx, "{\"access_token\":" + Json.Str(token) + ",\"expires_in\":7200}");
        }

        private void WxaCode(HttpListenerContext ctx, string body)
        {
            string token = ctx.Request.QueryString["access_token"] ?? "";
            bool known;
            lock (sync) known = accessTokens.Contains(token);
            if (!known)
            {
                WriteJson(ctx, "{\"errcode\":40001,\"errmsg\":\"invalid credential, access_token is invalid or not latest\"}");
                return;
            }
            string scene = Json.Field(body, "scene");
            if (string.IsNullOrEmpty(scene))
            {
                WriteJson(ctx, "{\"errcode\":41030,\"errmsg\":\"invalid scene\"}");
                return;
            }
            int width;
            if (!int.TryParse(Json.Field(body, "width"), out width)) width = 430;
            width = Math.Max(64, Math.Min(1280, width));
            // The image is a pattern drawn from a hash of scene and page, not a code that WeChat
            // can scan.
            byte[] png = Png.Code(scene + "|" + Json.Field(body, "page"), width);
            Write(ctx, 200, "image/png", png);
        }
        #endregion

        #region WeChat Pay
        private void UnifiedOrder(HttpListenerContext ctx, string body)
        {
            SortedDictionary<string, string> req;
            string error = ParseSigned(body, out req);
            int fee = 0;
            // Only sign, total_fee and notify_url are checked here; WeChat Pay also requires
            // fields such as appid, mch_id, nonce_str, body and trade_type.
            if (error == null && (!int.TryParse(Get(req, "total_fee"), out fee) || fee <= 0)) error = "total_fee格式错误";
            if (error == null && Get(req, "notify_url") == null) error = "缺少参数notify_url";
            if (error != null) { WriteXml(ctx, Fail(error)); return; }

            var order = new PayOrder
            {
                out_trade_no = Get(req, "out_trade_no"),
                prepay_id = "wx" + DateTime.Now.ToString("ddHHmmss") + Util.Hex(Util.RandomBytes(12)),
                total_fee = fee,
                attach = Get(req, "attach"),
                notify_url = req["notify_url"],
                openid = Get(req, "openid"),
            };
            lock (sync) orders[order.prepay_id] = order;
            // The answer carries only prepay_id, without the appid, mch_id, nonce_str and
            // trade_type fields that WeChat Pay also sends back.
            WriteXml(ctx, Signed("return_code", "SUCCESS", "result_code", "SUCCESS", "prepay_id", order.prepay_id));
        }

        private void OrderQuery(HttpListenerContext ctx, string body)
        {
            SortedDictionary<string, string> req;
            string error = ParseSigned(body, out req);
            if (error != null) { WriteXml(ctx, Fail(error)); return; }
            // Orders are looked up only by transaction_id, not by out_trade_no, and an unpaid
            // order answers ORDERNOTEXIST, where WeChat Pay answers trade_state NOTPAY.
            string transactionId = Get(req, "transaction_id");
            bool found;
            lock (sync) found = transactionId != null && orders.Values.Any(o => o.transaction_id == transactionId);
            WriteXml(ctx, found
                ? Signed("return_code", "SUCCESS", "result_code", "SUCCESS", "trade_state", "SUCCESS")
                : Signed("return_code", "SUCCESS", "result_code", "FAIL", "err_code", "ORDERNOTEXIST"));
        }
        #endregion

        #region test-only calls
        private void MarkPaid(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST") { Write(ctx, 405, "text/plain", "POST only"); return; }
            string prepayId = ctx.Request.QueryString["prepay_id"] ?? "";
            PayOrder order;
            lock (sync)
            {
                if (orders.TryGetValue(prepayId, out order) && order.transaction_id == null)
                {
                    order.transaction_id = "42000" + DateTime.Now.ToString("yyyyMMdd") + Util.RandomDigits(15);
                }
            }
            if (order == null) { Write(ctx, 404, "text/plain", "no such order: " + prepayId); return; }

            // the result notification, as WeChat Pay posts it to notify_url (sent again when called again)
            string notifyXml = Signed("return_code", "SUCCESS", "result_code", "SUCCESS", "openid", order.openid,
                "transaction_id", order.transaction_id, "attach", order.attach);

            string answer;
            int status;
            try
            {
                using (var web = new WebClient { Encoding = Encoding.UTF8 })
                {
                    web.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    answer = web.UploadString(order.notify_url, notifyXml);
                    status = 200;
                }
            }
            catch (WebException ex)
            {
                status = 502;
                answer = "notify_url failed: " + ex.Message;
                if (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                        answer += "\n" + reader.ReadToEnd();
                }
            }
            ctx.Response.AddHeader("X-Transaction-Id", order.transaction_id);
            Write(ctx, status, status == 200 ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8", answer);
        }

        private void ListOrders(HttpListenerContext ctx)
        {
            lock (sync)
            {
                WriteJson(ctx, "[" + string.Join(",", orders.Values.Select(o =>
                    "{\"out_trade_no\":" + Json.Str(o.out_trade_no) + ",\"prepay_id\":" + Json.Str(o.prepay_id)
                    + ",\"total_fee\":" + o.total_fee + ",\"attach\":" + Json.Str(o.attach) + "}")) + "]");
            }
        }
        #endregion

        #region XML and signing
        /// <summary>Parses a signed request; null when it is well formed and its sign matches, else the error text.</summary>
        private string ParseSigned(string body, out SortedDictionary<string, string> values)
        {
            values = null;
            try { values = PayXml.Parse(body); }
            catch (Exception) { return "XML格式错误"; }
            string sign = Get(values, "sign");
            if (sign == null) return "缺少参数sign";
            // Only the MD5 sign is checked here; WeChat Pay also accepts HMAC-SHA256 when
            // sign_type asks for it.
            if (!string.Equals(sign, PayXml.Sign(values, key), StringComparison.Ordinal)) return "签名错误";
            return null;
        }

        /// <summary>An answer or notification of name, value pairs, signed with the merchant key.</summary>
        private string Signed(params string[] nameValues)
        {
            var values = new SortedDictionary<string, string>(StringComparer.Ordinal);
            for (int i = 0; i < nameValues.Length; i += 2) values[nameValues[i]] = nameValues[i + 1];
            values["sign"] = PayXml.Sign(values, key);
            return PayXml.ToXml(values);
        }

        private static string Fail(string msg)
        {
            var res = new SortedDictionary<string, string>(StringComparer.Ordinal);
            res["return_code"] = "FAIL";
            res["return_msg"] = msg;
            return PayXml.ToXml(res);
        }

        private static string Get(SortedDictionary<string, string> values, string name)
        {
            string v;
            return values.TryGetValue(name, out v) && v != "" ? v : null;
        }
        #endregion

        #region HTTP helpers
        private static string ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody) return "";
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        private static void WriteJson(HttpListenerContext ctx, string json)
        {
            Write(ctx, 200, "application/json; charset=utf-8", json);
        }

        private static void WriteXml(HttpListenerContext ctx, string xml)
        {
            Write(ctx, 200, "text/xml; charset=utf-8", xml);
        }

        private static void Write(HttpListenerContext ctx, int status, string contentType, string text)
        {
            Write(ctx, status, contentType, Encoding.UTF8.GetBytes(text ?? ""));
        }

        private static void Write(HttpListenerContext ctx, int status, string contentType, byte[] data)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.OutputStream.Close();
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }
        #endregion
    }

    /// <summary>Minimal JSON text helpers (string quoting, reading one top-level field of a flat request body).</summary>
    public static class Json
    {
        public static string Str(string s)
        {
            if (s == null) return "null";
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        /// <summary>The value of "name": "text" or "name": number in the body (null when absent).</summary>
        public static string Field(string body, string name)
        {
            Match m = Regex.Match(body ?? "", "\"" + Regex.Escape(name) + "\"\\s*:\\s*(?:\"((?:[^\"\\\\]|\\\\.)*)\"|(-?[0-9.]+))");
            if (!m.Success) return null;
            return m.Groups[1].Success ? Regex.Unescape(m.Groups[1].Value) : m.Groups[2].Value;
        }
    }
}
