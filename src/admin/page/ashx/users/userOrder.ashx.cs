/*
 * Serves the admin order page with two actions. getList reads paging plus state, type, pay path,
 * user, order number, goods title and date filters, and builds one WHERE clause over Order_Order
 * joined to Goods_Goods. It fetches a ROW_NUMBER page newest id first with the goods title, counts
 * matches with the same clause and writes {"total":n,"rows":[...]}. expressCompany loads one order
 * by posted id, stores the courier name and tracking number, marks it shipped with the current
 * time, and writes "success" when the update is saved. orderResult adds the goods title and names
 * for the three coded order fields to each row.
 */
using System;
using System.Web;
using Common;
using System.Data.SqlClient;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace syvitia.admin.page.ashx.users
{
    /// <summary>
    /// userOrder 的摘要说明
    /// </summary>
    public class userOrder : BaseHandle
    {
        private bool isCheck = false;
        /// <summary>
        /// Row shape for getList; the query selects o.* and g.title, so every order column and the
        /// goods title are filled.
        /// </summary>
        public class orderResult : Order_Order
        {
            public string title { get; set; }

            /// <summary>
            /// Name of the Configure.orderState member matching orderState, or null when orderState
            /// is unset or unmatched; the empty setter keeps the name tied to orderState.
            /// </summary>
            public string orderStateName
            {
                get
                {
                    String orderStateName = string.Empty;
                    if (orderState.HasValue)
                    {
                        orderStateName = Enum.GetName(typeof(Configure.orderState), orderState);
                    }
                    else
                    {
                        orderStateName = null;
                    }
                    return orderStateName;
                }
                set { }
            }

            /// <summary>
            /// Same lookup for orderType against Configure.orderType.
            /// </summary>
            public string orderTypeName
            {
                get
                {
                    String orderTypeName = string.Empty;
                    if (orderType.HasValue)
                    {
                        orderTypeName = Enum.GetName(typeof(Configure.orderType), orderType);
                    }
                    else
                    {
                        orderTypeName = null;
                    }
                    return orderTypeName;
                }
                set { }
            }

            /// <summary>
            /// Same lookup for payPath against Configure.PayType.
            /// </summary>
            public string payPathName
            {
                get
                {
                    String payPathName = string.Empty;
                    if (payPath.HasValue)
                    {
                        payPathName = Enum.GetName(typeof(Configure.PayType), payPath);
                    }
                    else
                    {
                        payPathName = null;
                    }
                    return payPathName;
                }
                set { }
            }
        }

        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Order_Order> dao = new BaseDao<Order_Order>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            // Runs before either action, with isCheck false.
            CheckRole(isCheck);
            switch (act)
            {
                case "getList":
                    try
                    {
                        // Missing paging values convert to 0: pageNumber 0 falls back to the first
                        // page through a negative offset, and pageSize 0 returns no rows.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);//当前是第几页
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);//一页多少行
                        //获得搜索参数
                        int orderState = string.IsNullOrEmpty(context.Request.Params["orderState"]) ? 0 : Convert.ToInt32(context.Request.Params["orderState"]);
                        // For the numeric filters 0 means not filtered, so 0 itself cannot be
                        // selected.
                        int orderType = string.IsNullOrEmpty(context.Request.Params["orderType"]) ? 0 : Convert.ToInt32(context.Request.Params["orderType"]);
                        int payPath = string.IsNullOrEmpty(context.Request.Params["payPath"]) ? 0 : Convert.ToInt32(context.Request.Params["payPath"]);
                        int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                        // The four text parameters are trimmed without a null check, so each must
                        // be sent, possibly empty; a missing one throws, and the catch leaves the
                        // response empty.
                        string goodsOrderNO = context.Request.Params["goodsOrderNO"].Trim();
                        string title = context.Request.Params["title"].Trim();
                        string start = context.Request.Params["start"].Trim();
                        string end = context.Request.Params["end"].Trim();

                        //拼接查询语句
                        string where = "1=1";
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        // Numeric filters are written straight into the SQL text; text and date
                        // filters go through the paras dictionary as named parameters.
                        if (userId != 0)
                        {
                            where = where + " and o.usersId ='" + userId + "'";
                        }
                        // Title and order number are matched as substrings: a title of milk
                        // becomes %milk% and also finds soy milk.
                        if (title != "")
                        {
                            where = where + " and g.title like @title";
                            paras.Add("@title", "%" + title + "%");
                        }
                        if (goodsOrderNO != "")
                        {
                            where = where + " and o.goodsOrderNO like @goodsOrderNO";
                            paras.Add("@goodsOrderNO", "%" + goodsOrderNO + "%");
                        }
                        if (orderState != 0)
                        {
                            where = where + " and o.orderState =" + orderState;
                        }
                        if (orderType != 0)
                        {
                            where = where + " and o.orderType =" + orderType;
                        }
                        if (payPath != 0)
                        {
                            where = where + " and o.payPath =" + payPath;
                        }

                        // start is compared as given, while end gets 23:59:59 appended so a
                        // date-only end includes orders from that whole day.
                        if (start != "")
                        {
                            where = where + " and o.insDateTime >= @start";
                            paras.Add("@start", start);
                        }

                        if (end != "")
                        {
                            where = where + " and o.insDateTime <= @end";
                            paras.Add("@end", end + " 23:59:59");
                        }

                        // Page window: ROW_NUMBER over o.Id descending, then rows above pageSize *
                        // (pageNumber - 1), limited to TOP pageSize; page 3 of 10 returns rows 21
                        // to 30.
                        string sql = "";
                        sql = sql + "SELECT TOP " + pageSize + " * FROM "; // 查出某一页的数据

                        sql = sql + "(SELECT ROW_NUMBER() OVER ( ORDER BY o.Id desc ) AS rownumber, o.*, g.title ";
                        sql = sql + " FROM Order_Order o ";
                        // The inner join drops orders whose goodsId has no Goods_Goods row, and
                        // the count uses the same join so total agrees with the pages.
                        sql = sql + " inner join Goods_Goods g on o.goodsId  = g.id  where " + where + ")A where rownumber > " + (pageSize * (pageNumber - 1));

                        List<orderResult> list = db.Database.SqlQuery<orderResult>(sql, ToSqlParams(paras)).ToList();

                        string countSql = "SELECT COUNT(*) FROM [Order_Order] o  ";
                        countSql = countSql + " inner join Goods_Goods g on o.goodsId  = g.id  where  " + where;
                        // A new parameter array is built for the count, since a SqlParameter
                        // already used by the page query cannot join a second parameter
                        // collection.
                        int total = db.Database.SqlQuery<int>(countSql, ToSqlParams(paras)).FirstOrDefault();

                        string json = JsonConvert.SerializeObject(list);

                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + json + "}");

                        // The logged page name is the referrer's last path segment minus its
                        // query; without a referrer this throws after the response is written and
                        // is only logged.
                        SetLog.SetOperLog<Order_Order>(this.operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "订单页面", (int)Configure.OperatorType.View);  //记录日志
                    }
                    catch (Exception ex)
                    {
                        // Errors in getList are logged without writing anything, unlike
                        // expressCompany, which answers "error".
                        LogHelper.ErrorLog(GetType(), ex);
                    }
                    break;

                // Shipping action; values are read from the posted form, not the query string.
                case "expressCompany":
                    try
                    {
                        // A missing id becomes 0 through Convert.ToInt32 before the lookup.
                        int id = Convert.ToInt32(context.Request.Form["id"]);//id
                        Order_Order model = dao.GetById(id);
                        // When no order has this id, or when Update returns false, nothing is
                        // written, so the caller sees an empty body rather than "success" or
                        // "error".
                        if (model != null)
                        {
                            string expressCompany = context.Request.Form["expressCompany"];// 快递公司
                            string expressNumber = context.Request.Form["expressNumber"];// 快递单号

                            model.expressCompany = expressCompany;
                            model.expressNumber = expressNumber;
                            // Shipping sets the state to 已发货 together with the courier fields and
                            // the deliver time, saved in one update.
                            model.orderState = (int)Configure.orderState.已发货;
                            // The delivery time comes from the server's local clock and is stored
                            // as text, not as a DateTime.
                            model.deliverDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                            // This action changes data, and unlike getList it writes no operation
                            // log.
                            Boolean isUpdate = dao.Update(model);
                            if (isUpdate)
                            {
                                context.Response.Write("success");
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LogHelper.ErrorLog(GetType(), ex);
                        // Any exception, including a non-numeric id, is logged and answered with
                        // "error".
                        context.Response.Write("error");
                    }
                    break;
            }
        }

        /// <summary>
        /// One SqlParameter per dictionary entry, returned as the object[] that SqlQuery accepts.
        /// </summary>
        private static object[] ToSqlParams(Dictionary<string, object> paras)
        {
            return paras.Select(p => (object)new SqlParameter(p.Key, p.Value)).ToArray();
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
