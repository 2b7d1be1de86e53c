/*
 * Starts WeChat JSAPI payments for one or more orders. It sums totalPrice over the requested order
 * ids, converts the amount to fen and places a unified order through JsApiPay. It then writes the
 * JSAPI parameters for the client page. WxPay charges the whole sum, while WxPayAndBalance charges
 * only the part above the member's balance and puts that balance into attach next to the order
 * ids. It implements IHttpHandler directly, and no role check appears here.
 */
using System;
using System.Linq;
using System.Web;
using Common;
using Model;
using System.Data.SqlClient;
using Common.Define;
using WxPayAPI;

namespace syvitia.admin.page.ashx.pay
{
    /// <summary>
    /// pay 的摘要说明
    /// </summary>
    public class pay : IHttpHandler
    {
        /// <summary>
        /// These fields are per instance; IsReusable returns false, so they are not shared across
        /// requests.
        /// </summary>
        private syvitiaEntities db = new syvitiaEntities();
        private BaseDao<Order_Order> baseDao = new BaseDao<Order_Order>();

        public void ProcessRequest(HttpContext context)
        {

            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];



            //微信支付
            if (act == "WxPay")
            {
                string openId = context.Request.QueryString["openId"];
                // A missing orderIds becomes an empty string, so SafeIds always has a string to
                // split.
                string orderIds = string.IsNullOrEmpty(context.Request.QueryString["orderIds"]) ? "" : context.Request.QueryString["orderIds"];//订单id集合


                LogHelper.LogInfo(this.GetType(), "27:" + openId);
                //计算订单总金额
                string sql = "select sum(totalPrice) from Order_Order where id in(" + SafeIds(orderIds) + ")";
                var totalPrice = db.Database.SqlQuery<decimal>(sql).FirstOrDefault();
                // Converts yuan to fen: 12.34 gives 1234; Convert.ToInt32 rounds any fraction of a
                // fen to the nearest value, with ties going to even.
                int total_fee = Convert.ToInt32(totalPrice * 100);//微信支付以分为单位 100为1元 


                string body = "产品";
                // attach carries the raw orderIds text, not the filtered list that was summed.
                string attach = "pay|" + orderIds;
                LogHelper.LogInfo(this.GetType(), "35:" + attach);


                JsApiPay jsApiPay = new JsApiPay(context);
                jsApiPay.openid = openId;
                // openid and total_fee are set on the instance before the unified order call,
                // which itself takes only body and attach.
                jsApiPay.total_fee = total_fee;
                LogHelper.LogInfo(this.GetType(), "39:" + total_fee);

                WxPayData unifiedOrderResult = jsApiPay.GetUnifiedOrderResult(body, attach);
                context.Response.Write(jsApiPay.GetJsApiParameters());

            }
            //微信支付+余额支付
            else if (act == "WxPayAndBalance")
            {
                string openId = context.Request.QueryString["openId"];
                string orderIds = string.IsNullOrEmpty(context.Request.QueryString["orderIds"]) ? "" : context.Request.QueryString["orderIds"];//订单id集合


                //计算订单总金额
                string sql = "select sum(totalPrice) from Order_Order where id in(" + SafeIds(orderIds) + ")";
                var totalPrice = db.Database.SqlQuery<decimal>(sql).FirstOrDefault();

                //会员的余额
                var user = db.Sys_Users.Where(c => c.openId == openId).FirstOrDefault();

                // Something is written only when the sum exceeds the balance; if the balance
                // covers everything, this branch writes an empty reply.
                if (totalPrice > user.balance)
                {
                    // Only the shortfall is charged: totalPrice 50.00 with balance 20.00 gives
                    // total_fee 3000.
                    int total_fee = Convert.ToInt32((((totalPrice - user.balance) * 100)));//微信支付以分为单位 100为1元 


                    string body = "产品";
                    // attach has the form WxPayAndBalance|ids|balance, for example
                    // WxPayAndBalance|3,7|20.00.
                    string attach = "WxPayAndBalance|" + orderIds + "|" + user.balance.ToString();
                    LogHelper.LogInfo(this.GetType(), "35:" + attach);


                    JsApiPay jsApiPay = new JsApiPay(context);
                    jsApiPay.openid = openId;
                    jsApiPay.total_fee = total_fee;
                    LogHelper.LogInfo(this.GetType(), "39:" + total_fee);

                    WxPayData unifiedOrderResult = jsApiPay.GetUnifiedOrderResult(body, attach);
                    context.Response.Write(jsApiPay.GetJsApiParameters());
                }
            }
        }

        /// <summary>
        /// 只保留数字形式的订单id
        /// </summary>
        private static string SafeIds(string orderIds)
        {
            // Splits on commas, trims each entry and keeps those that parse as int, so " 1, 2,x,3"
            // becomes "1,2,3".
            return string.Join(",", orderIds.Split(',').Select(x => x.Trim()).Where(x => { int n; return int.TryParse(x, out n); }));
        }

        /// <summary>
        /// Returning false tells ASP.NET not to reuse this handler instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
