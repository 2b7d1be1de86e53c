/*
 * Creates a WeChat Pay JSAPI order for a mini program and then builds the signed parameters the
 * mini program needs to open payment. GetUnifiedOrderResult must run first on the same instance,
 * because it stores the prepay id that GetJsApiParameters puts into package.
 */
using System;
using System.Web;
using Newtonsoft.Json;

namespace WxPayAPI
{
    /// <summary>
    /// 小程序支付：向微信支付下单，再给出小程序调起支付所需的签名参数
    /// </summary>
    public class JsApiPay
    {
        private HttpContext context;

        /// <summary>
        /// 下单得到的预支付交易会话标识
        /// </summary>
        private string prepayId;

        /// <summary>
        /// 付款人的 openid
        /// </summary>
        public string openid { get; set; }

        /// <summary>
        /// 金额（分）
        /// </summary>
        public int total_fee { get; set; }

        public JsApiPay(HttpContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// 向微信支付下单
        /// </summary>
        /// <param name="body">商品描述</param>
        /// <param name="attach">支付结果通知里原样带回："pay|订单id" 或 "WxPayAndBalance|订单id|余额"</param>
        /// <returns>微信支付的应答</returns>
        public WxPayData GetUnifiedOrderResult(string body, string attach)
        {
            WxPayData order = new WxPayData();
            order["body"] = body;
            order["attach"] = attach;
            // A new 32-character GUID on every call, so each call places a separate order.
            order["out_trade_no"] = Guid.NewGuid().ToString("N");
            // The amount is in fen: 12.50 yuan is 1250.
            order["total_fee"] = total_fee.ToString();
            order["spbill_create_ip"] = context.Request.UserHostAddress;
            order["notify_url"] = PayGateway.NotifyUrl;
            order["trade_type"] = "JSAPI";
            order["openid"] = openid;

            WxPayData answer = PayGateway.Post("/pay/unifiedorder", order);
            // Stored for GetJsApiParameters; if that runs before this, package is just
            // "prepay_id=".
            prepayId = answer.Value("prepay_id");
            return answer;
        }

        /// <summary>
        /// 调起支付的参数（JSON）：appId、timeStamp、nonceStr、package、signType、paySign
        /// </summary>
        public string GetJsApiParameters()
        {
            WxPayData js = new WxPayData();
            js["appId"] = PayGateway.AppId;
            js["timeStamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            js["nonceStr"] = PayGateway.NewNonce();
            js["package"] = "prepay_id=" + prepayId;
            js["signType"] = "MD5";
            // Sign is called once the other five fields are set, before paySign itself is added to
            // js.
            js["paySign"] = js.Sign();
            return JsonConvert.SerializeObject(js);
        }
    }
}
