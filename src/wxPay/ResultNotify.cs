/*
 * Handles a WeChat Pay payment notification. It reads and checks the notification, confirms the
 * trade with an order query by transaction_id, marks the app's orders named in attach as paid, and
 * answers SUCCESS or FAIL. Any exception while reading, querying or saving is caught and becomes a
 * FAIL reply, so ProcessNotify does not throw on these paths. Orders that are no longer pending
 * are skipped, so a repeated notification changes nothing and is still answered SUCCESS.
 */
using Common;
using Common.Define;
using Model;
using System;
using System.Linq;
using System.Web.UI;

namespace WxPayAPI
{
    /// <summary>
    /// 支付结果通知回调处理类
    /// 负责接收微信支付后台发送的支付结果并对订单有效性进行验证，将验证结果反馈给微信支付后台
    /// </summary>
    public class ResultNotify : Notify
    {
        public ResultNotify(Page page) : base(page)
        {
        }

        public void ProcessNotify()
        {
            WxPayData notifyData;
            try
            {
                //读取通知并验证签名
                notifyData = GetNotifyData();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(this.GetType(), "支付通知无效:" + ex.Message);
                Reply("FAIL", ex.Message);
                return;
            }

            //检查支付结果中transaction_id是否存在
            if (!notifyData.IsSet("transaction_id"))
            {
                LogHelper.LogInfo(this.GetType(), "支付结果中微信订单号不存在:" + notifyData.ToXml());
                Reply("FAIL", "支付结果中微信订单号不存在");
                return;
            }

            string transaction_id = Convert.ToString(notifyData.GetValue("transaction_id"));
            string attach = Convert.ToString(notifyData.GetValue("attach"));
            string openid = Convert.ToString(notifyData.GetValue("openid"));
            LogHelper.LogInfo(this.GetType(), "支付通知:" + transaction_id + " " + attach);

            string error = null;
            try
            {
                //向微信支付查询订单，确认已支付
                if (!QueryOrder(transaction_id))
                {
                    error = "订单查询失败";
                }
                else
                {
                    SetOrderPaid(attach, openid);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                error = "订单处理失败";
            }

            if (error != null)
            {
                Reply("FAIL", error);
            }
            else
            {
                Reply("SUCCESS", "OK");
            }
        }

        /// <summary>
        /// 查询订单：微信支付确认该交易已支付成功
        /// </summary>
        private bool QueryOrder(string transaction_id)
        {
            WxPayData req = new WxPayData();
            req.SetValue("transaction_id", transaction_id);
            WxPayData res = WxPayApi.OrderQuery(req);
            // return_code, result_code and trade_state must all be SUCCESS; any other trade_state
            // gives false and so a FAIL reply.
            return Convert.ToString(res.GetValue("return_code")) == "SUCCESS"
                && Convert.ToString(res.GetValue("result_code")) == "SUCCESS"
                && Convert.ToString(res.GetValue("trade_state")) == "SUCCESS";
        }

        /// <summary>
        /// 把attach中的订单置成已支付
        /// "pay|订单id,订单id"：微信支付
        /// "WxPayAndBalance|订单id,订单id|余额"：微信支付+余额支付，余额部分从用户余额中扣除并记台账
        /// 已不是待支付的订单（重复通知）不再处理
        /// </summary>
        private void SetOrderPaid(string attach, string openid)
        {
            // attach must have at least two parts, and three for WxPayAndBalance. A shorter
            // string, or a balance that is not a number, throws here, and ProcessNotify turns that
            // into a FAIL reply before anything is saved.
            string[] parts = attach.Split('|');
            bool withBalance = parts[0] == "WxPayAndBalance";
            decimal balance = withBalance ? Convert.ToDecimal(parts[2]) : 0;
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            syvitiaEntities db = new syvitiaEntities();
            // The user is looked up by the payer's openid. If none matches, the orders are still
            // marked paid, but no balance is deducted and no ledger rows are written.
            Sys_Users user = db.Sys_Users.FirstOrDefault(u => u.openId == openid);
            foreach (string orderId in parts[1].Split(','))
            {
                int id;
                if (!int.TryParse(orderId.Trim(), out id))
                {
                    continue;
                }
                Order_Order order = db.Order_Order.FirstOrDefault(o => o.id == id);
                if (order == null || order.orderState != (int)OrderStateEnum.待支付)
                {
                    continue;
                }
                order.orderState = (int)OrderStateEnum.已支付;
                order.payDateTime = now;
                // For a combined payment, every order gets the WxPayAndBalance path, even one the
                // remaining balance no longer reaches.
                order.payPath = withBalance ? (int)PayPathEnum.WxPayAndBalance : (int)PayPathEnum.WxPay;

                //余额部分：依次抵扣各订单金额
                if (withBalance && balance > 0 && user != null)
                {
                    // Example: a balance of 30 with orders of 20 and 25 deducts 20 from the first
                    // order (10 left), then 10 from the second (0 left), so a third order gets no
                    // ledger row.
                    decimal part = Math.Min(balance, Convert.ToDecimal(order.totalPrice));
                    balance -= part;
                    user.balance = user.balance - part;
                    //台账
                    Pay_InOutDetail inOut = new Pay_InOutDetail();
                    inOut.userId = user.id;
                    // The ledger row records the deduction as a negative amount of type 支出, paid
                    // by balance.
                    inOut.amount = -part;
                    inOut.tranType = (int)Configure.tradeType.支出;
                    inOut.tranDateTime = now;
                    inOut.payPath = (int)PayPathEnum.BalancePay;
                    inOut.description = "消费";
                    inOut.payOrderNO = order.payOrderNO;
                    db.Pay_InOutDetail.Add(inOut);
                }
            }
            // One SaveChanges writes all orders, the user's balance and the ledger rows together
            // in one EF transaction, so a failure saves none of them and the reply is FAIL.
            db.SaveChanges();
        }
    }
}
