/*
 * Builds a WeChat Pay JSAPI unified order, then the signed parameters a client needs to start the
 * payment. A caller sets openid and total_fee (in fen) and calls GetUnifiedOrderResult, which
 * sends the order and keeps the reply in unifiedOrderResult. Only then may it call
 * GetJsApiParameters, which reads appid and prepay_id from that reply; called first, it fails on
 * the null result.
 */
using System;
using System.Web;

namespace WxPayAPI
{
    /// <summary>
    /// 公众号/小程序 JSAPI 支付：统一下单并生成前端调起支付的参数
    /// </summary>
    public class JsApiPay
    {
        /// <summary>
        /// 当前请求
        /// </summary>
        private HttpContext context { get; set; }

        /// <summary>
        /// 付款用户的 openid
        /// </summary>
        public string openid { get; set; }

        /// <summary>
        /// 商品金额（单位：分）
        /// </summary>
        public int total_fee { get; set; }

        /// <summary>
        /// 统一下单的结果
        /// </summary>
        public WxPayData unifiedOrderResult { get; set; }

        public JsApiPay(HttpContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// 统一下单（trade_type JSAPI，回调地址取自配置）
        /// </summary>
        /// <param name="body">商品描述</param>
        /// <param name="attach">附加数据，支付通知时原样带回（"pay|订单id" 或 "WxPayAndBalance|订单id|余额"）</param>
        /// <returns>统一下单结果</returns>
        public WxPayData GetUnifiedOrderResult(string body, string attach)
        {
            WxPayData data = new WxPayData();
            data.SetValue("body", body);
            data.SetValue("attach", attach);
            // Each call sends a newly generated out_trade_no, so the app's own order ids reach the
            // payment notification only through attach.
            data.SetValue("out_trade_no", WxPayApi.GenerateOutTradeNo());
            data.SetValue("total_fee", total_fee);
            data.SetValue("time_start", DateTime.Now.ToString("yyyyMMddHHmmss"));
            // The order expires ten minutes after time_start, and both times use the server's
            // local clock.
            data.SetValue("time_expire", DateTime.Now.AddMinutes(10).ToString("yyyyMMddHHmmss"));
            data.SetValue("trade_type", "JSAPI");
            data.SetValue("openid", openid);
            data.SetValue("notify_url", WxPayConfig.NOTIFY_URL);
            // Without a request context, the loopback address is sent as the client IP.
            data.SetValue("spbill_create_ip", context == null ? "127.0.0.1" : context.Request.UserHostAddress);

            WxPayData result = WxPayApi.UnifiedOrder(data);
            // A reply without appid, without prepay_id, or with an empty prepay_id becomes an
            // exception, so unifiedOrderResult is set only on success.
            if (!result.IsSet("appid") || !result.IsSet("prepay_id") || Convert.ToString(result.GetValue("prepay_id")) == "")
            {
                throw new WxPayException("UnifiedOrder response error: " + result.GetValue("return_msg") + " " + result.GetValue("err_code_des"));
            }
            unifiedOrderResult = result;
            return result;
        }

        /// <summary>
        /// 小程序调起支付的参数（appId、timeStamp、nonceStr、package、signType、paySign），JSON 字符串
        /// </summary>
        public string GetJsApiParameters()
        {
            WxPayData jsApiParam = new WxPayData();
            jsApiParam.SetValue("appId", unifiedOrderResult.GetValue("appid"));
            jsApiParam.SetValue("timeStamp", WxPayApi.GenerateTimeStamp());
            jsApiParam.SetValue("nonceStr", WxPayApi.GenerateNonceStr());
            jsApiParam.SetValue("package", "prepay_id=" + unifiedOrderResult.GetValue("prepay_id"));
            jsApiParam.SetValue("signType", "MD5");
            // MakeSign is called only after the five other keys are set, so paySign is computed
            // with them in place.
            jsApiParam.SetValue("paySign", jsApiParam.MakeSign());
            return jsApiParam.ToJson();
        }
    }
}
