/*
 * Runs timed order-state changes chosen by act, each as one bulk UPDATE on Order_Order through a
 * new syvitiaEntities context. It writes success only when at least one row changed; otherwise the
 * body stays empty.
 */
using Model;
using System.Linq;
using System.Web;

namespace syvitia.admin.page.ashx.auto
{
    /// <summary>
    /// confirmReceipt 的中文描述
    /// </summary>
    public class confirmReceipt : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];

            //实体空间
            syvitiaEntities syvitia = new syvitiaEntities();
            // Orders in state 30 whose deliverDateTime is more than 10080 minutes (seven days) old
            // move to state 50. Their signDateTime is set to the current time as style-20 text,
            // yyyy-mm-dd hh:mi:ss. A null deliverDateTime never matches.
            if (act == "autoConfirmReceipt")
            {
                //将所有超时的待收货订单确认收货
                int count = syvitia.Database.ExecuteSqlCommand("update Order_Order set signDateTime=CONVERT(varchar(100), GETDATE(), 20),orderState=50 where id in(select id from Order_Order where orderState=30 and DateDiff(MINUTE,deliverDateTime,getdate())>10080)");
                if (count != 0)
                {
                    context.Response.Write("success");
                }
            }

            if (act == "autoCancelOrder")
            {
                // Orders still in state 10 that were created 30 or more minutes ago move to state
                // 40.
                int count = syvitia.Database.ExecuteSqlCommand("update Order_Order set orderState=40 where id in(select id from Order_Order where orderState=10 and insDateTime <= dateadd(mi,-30,getdate()))");
                if (count != 0)
                {
                    context.Response.Write("success");
                }
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
