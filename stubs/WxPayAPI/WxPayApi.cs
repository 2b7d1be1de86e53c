// A replacement for the WeChat Pay SDK (namespace WxPayAPI): merchant settings from Web.config, the HTTP calls to
// WeChat Pay's unified order and order query, nonce/timestamp/trade-number helpers and the SDK's exception type.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace WxPayAPI
{
    /// <summary>
    /// 商户配置（Web.config appSettings：WxPayApiBase、WxPayAppId、WxPayMchId、WxPayKey、WxPayNotifyUrl）
    /// </summary>
    public class WxPayConfig
    {
        /// <summary>
        /// The WeChat Pay SDK posts to WeChat Pay's fixed host and keeps these settings as
        /// constants; this stub reads the host and merchant values from appSettings.
        /// </summary>
        public static string API_BASE { get { return (ConfigurationManager.AppSettings["WxPayApiBase"] ?? "").TrimEnd('/'); } }
        public static string APPID { get { return ConfigurationManager.AppSettings["WxPayAppId"]; } }
        public static string MCHID { get { return ConfigurationManager.AppSettings["WxPayMchId"]; } }
        public static string KEY { get { return ConfigurationManager.AppSettings["WxPayKey"]; } }
        public static string NOTIFY_URL { get { return ConfigurationManager.AppSettings["WxPayNotifyUrl"]; } }
    }

    /// <summary>
    /// 微信支付异常
    /// </summary>
    public class WxPayException : Exception
    {
        public WxPayException(string msg) : base(msg)
        {
        }
    }

    /// <summary>
    /// 微信支付接口
    /// </summary>
    public class WxPayApi
    {
        /// <summary>
        /// 统一下单（out_trade_no、body、total_fee、trade_type必填，JSAPI时openid必填）
        /// </summary>
        public static WxPayData UnifiedOrder(WxPayData inputObj, int timeOut = 6)
        {
            foreach (string name in new[] { "out_trade_no", "body", "total_fee", "trade_type" })
            {
                if (!inputObj.IsSet(name))
                {
                    throw new WxPayException("统一下单接口缺少必填参数" + name + "！");
                }
            }
            // The SDK also requires product_id when trade_type is NATIVE; this stub does not check
            // it.
            if (Convert.ToString(inputObj.GetValue("trade_type")) == "JSAPI" && !inputObj.IsSet("openid"))
            {
                throw new WxPayException("统一下单接口中，trade_type为JSAPI时，openid为必填参数！");
            }
            if (!inputObj.IsSet("notify_url"))
            {
                inputObj.SetValue("notify_url", WxPayConfig.NOTIFY_URL);
            }
            if (!inputObj.IsSet("spbill_create_ip"))
            {
                inputObj.SetValue("spbill_create_ip", "127.0.0.1");
            }
            return Call("/pay/unifiedorder", inputObj, timeOut);
        }

        /// <summary>
        /// 查询订单（out_trade_no或transaction_id必填其一）
        /// </summary>
        public static WxPayData OrderQuery(WxPayData inputObj, int timeOut = 6)
        {
            if (!inputObj.IsSet("out_trade_no") && !inputObj.IsSet("transaction_id"))
            {
                throw new WxPayException("订单查询接口中，out_trade_no、transaction_id至少填一个！");
            }
            return Call("/pay/orderquery", inputObj, timeOut);
        }

        /// <summary>
        /// 补上appid、mch_id、nonce_str、sign后POST到微信支付，读回应答并校验其签名
        /// </summary>
        private static WxPayData Call(string path, WxPayData inputObj, int timeOut)
        {
            inputObj.SetValue("appid", WxPayConfig.APPID);
            inputObj.SetValue("mch_id", WxPayConfig.MCHID);
            inputObj.SetValue("nonce_str", GenerateNonceStr());
            inputObj.SetValue("sign", inputObj.MakeSign());

            string response = Post(inputObj.ToXml(), WxPayConfig.API_BASE + path, timeOut);
            WxPayData result = new WxPayData();
            result.FromXml(response);
            // 通信失败的应答不带签名；成功的应答必须签名正确
            if (Convert.ToString(result.GetValue("return_code")) == "SUCCESS" && !result.CheckSign())
            {
                throw new WxPayException("WxPayData签名验证错误!");
            }
            return result;
        }

        private static string Post(string xml, string url, int timeOut)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = timeOut * 1000;
            request.ContentType = "text/xml; charset=utf-8";
            byte[] data = Encoding.UTF8.GetBytes(xml);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 32位随机字符串
        /// </summary>
        public static string GenerateNonceStr()
        {
            byte[] buffer = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buffer)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 时间戳（1970-01-01 UTC起的秒数）
        /// </summary>
        public static string GenerateTimeStamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
        }

        /// <summary>
        /// 商户订单号：商户号 + 时间 + 随机数（32位以内，不重复）
        /// </summary>
        public static string GenerateOutTradeNo()
        {
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            return WxPayConfig.MCHID + DateTime.Now.ToString("yyyyMMddHHmmss") + (BitConverter.ToUInt32(buffer, 0) % 1000000).ToString("D6");
        }
    }
}
