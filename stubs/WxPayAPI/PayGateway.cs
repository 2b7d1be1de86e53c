// Part of the WxPayAPI replacement: the merchant's settings in Web.config and the signed XML request to WeChat Pay.
using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace WxPayAPI
{
    /// <summary>
    /// 商户设置（Web.config：WxPayApiBase、WxPayAppId、WxPayMchId、WxPayKey、WxPayNotifyUrl）与向微信支付发请求
    /// </summary>
    public static class PayGateway
    {
        public static string AppId { get { return Setting("WxPayAppId"); } }
        public static string Key { get { return Setting("WxPayKey"); } }
        public static string NotifyUrl { get { return Setting("WxPayNotifyUrl"); } }

        /// <summary>
        /// 补上appid、mch_id、nonce_str和sign，POST到微信支付的path（如 /pay/orderquery），返回应答
        /// </summary>
        public static WxPayData Post(string path, WxPayData request)
        {
            request["appid"] = AppId;
            request["mch_id"] = Setting("WxPayMchId");
            request["nonce_str"] = NewNonce();
            request["sign"] = request.Sign();
            using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
            {
                web.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                return WxPayData.Parse(web.UploadString(Setting("WxPayApiBase").TrimEnd('/') + path, request.ToXml()));
            }
        }

        /// <summary>
        /// 随机串（32位十六进制）
        /// </summary>
        public static string NewNonce()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static string Setting(string name)
        {
            return ConfigurationManager.AppSettings[name] ?? "";
        }
    }
}
