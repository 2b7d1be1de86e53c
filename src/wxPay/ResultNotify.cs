/*
 * Handles a WeChat Pay payment notification posted to an ASP.NET page and marks the paid orders.
 * ProcessNotify runs Handle and answers with an XML return_code of SUCCESS or FAIL, then ends the
 * response. Handle reads the raw body and checks its signature. It then queries the trade by
 * transaction_id through PayGateway and acts only when that signed reply reports trade_state
 * SUCCESS. SetOrderPaid then marks the orders listed in attach as paid and, for the combined
 * payment, deducts the balance portion from the user found by openid.
 */
using Common;
using Common.Define;
using Model;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;

namespace WxPayAPI
{
    /// <summary>
    /// 微信支付结果通知：核对签名，并向微信支付查实这笔交易已付款，再把 attach 里的订单置为已支付
    /// </summary>
    public class ResultNotify
    {
        private Page page;

        public ResultNotify(Page page)
        {
            this.page = page;
        }

        /// <summary>
        /// 处理通知并答复微信支付（return_code SUCCESS 或 FAIL）
        /// </summary>
        public void ProcessNotify()
        {
            string refused;
            try
            {
                refused = Handle();
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                refused = "处理出错";
            }
            if (refused != null)
            {
                LogHelper.LogInfo(this.GetType(), "支付通知未受理:" + refused);
            }

            WxPayData reply = new WxPayData();
            // A null result means the notice was handled; any refusal reason, including a caught
            // exception, is sent back with FAIL.
            reply["return_code"] = refused == null ? "SUCCESS" : "FAIL";
            reply["return_msg"] = refused ?? "OK";
            page.Response.ContentType = "text/xml";
            page.Response.Write(reply.ToXml());
            page.Response.End();
        }

        /// <summary>
        /// 已处理时返回null，否则返回不受理的原因
        /// </summary>
        private string Handle()
        {
            Stream input = page.Request.InputStream;
            // The stream is rewound because it may already have been read, and ReadToEnd would
            // then return nothing.
            input.Position = 0;
            WxPayData notice = WxPayData.Parse(new StreamReader(input, Encoding.UTF8).ReadToEnd());
            if (!notice.SignMatches())
            {
                return "sign不符";
            }
            LogHelper.LogInfo(this.GetType(), "支付通知:" + notice.Value("transaction_id") + " " + notice.Value("attach"));

            //只信微信支付查询的结果
            WxPayData query = new WxPayData();
            // Only transaction_id is taken from the notice, so the paid state comes from the
            // signed query reply and not from the posted fields.
            query["transaction_id"] = notice.Value("transaction_id");
            WxPayData state = PayGateway.Post("/pay/orderquery", query);
            if (!state.SignMatches() || state.Value("trade_state") != "SUCCESS")
            {
                return "未查到该笔交易已付款";
            }
            // attach and openid still come from the notice, whose signature was checked above.
            SetOrderPaid(notice.Value("attach"), notice.Value("openid"));
            return null;
        }

        /// <summary>
        /// 把attach中的订单置成已支付
        /// "pay|订单id,订单id"：微信支付
        /// "WxPayAndBalance|订单id,订单id|余额"：微信支付+余额支付，余额部分从用户余额中扣除并记台账
        /// 已不是待支付的订单（重复通知）不再处理
        /// </summary>
        private void SetOrderPaid(string attach, string openid)
        {
            string[] parts = attach.Split('|');
            bool withBalance = parts[0] == "WxPayAndBalance";
            // parts[2] is read only for WxPayAndBalance; a malformed attach throws here, and
            // ProcessNotify turns that into FAIL.
            decimal balance = withBalance ? Convert.ToDecimal(parts[2]) : 0;
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            syvitiaEntities db = new syvitiaEntities();
            Sys_Users user = db.Sys_Users.FirstOrDefault(u => u.openId == openid);
            foreach (string orderId in parts[1].Split(','))
            {
                int id;
                if (!int.TryParse(orderId.Trim(), out id))
                {
                    continue;
                }
                Order_Order order = db.Order_Order.FirstOrDefault(o => o.id == id);
                // Unknown orders and orders no longer awaiting payment are skipped, so a repeated
                // notice changes nothing and deducts no balance again.
                if (order == null || order.orderState != (int)OrderStateEnum.待支付)
                {
                    continue;
                }
                order.orderState = (int)OrderStateEnum.已支付;
                order.payDateTime = now;
                order.payPath = withBalance ? (int)PayPathEnum.WxPayAndBalance : (int)PayPathEnum.WxPay;

                //余额部分：依次抵扣各订单金额
                if (withBalance && balance > 0 && user != null)
                {
                    // For example, a balance of 30 over orders of 20 and 25 deducts 20, then 10;
                    // later orders get no deduction once the balance reaches 0.
                    decimal part = Math.Min(balance, Convert.ToDecimal(order.totalPrice));
                    balance -= part;
                    user.balance = user.balance - part;
                    //台账
                    Pay_InOutDetail inOut = new Pay_InOutDetail();
                    inOut.userId = user.id;
                    inOut.amount = -part;
                    inOut.tranType = (int)Configure.tradeType.支出;
                    inOut.tranDateTime = now;
                    inOut.payPath = (int)PayPathEnum.BalancePay;
                    inOut.description = "消费";
                    inOut.payOrderNO = order.payOrderNO;
                    db.Pay_InOutDetail.Add(inOut);
                }
            }
            // Order states, the user's balance and the ledger rows are all written by this single
            // SaveChanges call.
            db.SaveChanges();
        }
    }
}
