/*
 * Serves the admin order page's AJAX calls, choosing work by the act request parameter after
 * calling CheckRole with the isCheck flag. For getList it reads paging and filter parameters and
 * builds one WHERE clause that feeds both a paged ROW_NUMBER query and a COUNT query. It writes a
 * JSON object with total and rows, then records a view in the operation log. For expressCompany it
 * loads one order by the posted id, stores the courier name and tracking number, marks the order
 * shipped with the current time and writes success once the update succeeds. The nested
 * orderResult type carries the joined nickname and title, and turns numeric codes into enum names
 * for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Common;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
namespace syvitia.admin.page.ashx.order
{
    /// <summary>
    /// 订单管理
    /// </summary>
    public class order : BaseHandle
    {
        /// <summary>
        /// 是否校验权限
        /// </summary>
        private bool isCheck = true;
        /// <summary>
        /// The two act branches are separate if statements, so an act that matches neither leaves a
        /// response with only the content type set.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            // The DAO is used only by the expressCompany branch; getList queries through db
            // directly.
            var baseDao = new BaseDao<Order_Order>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            //进行权限校验
            CheckRole(isCheck);
            //获取订单信息列表
            if (act == "getList")
            {
                try
                {
                    // Convert.ToInt32 turns a missing (null) parameter into 0, so a request with
                    // no pageSize asks for TOP 0 and gets an empty rows array; a non-numeric value
                    // throws into the catch below.
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    // An empty or absent filter becomes 0, and 0 means "no filter" further down,
                    // so an order code of 0 itself can never be searched for.
                    int Where_orderState = string.IsNullOrEmpty(context.Request.Params["orderState"]) ? 0 : Convert.ToInt32(context.Request.Params["orderState"]);
                    int Where_orderType = string.IsNullOrEmpty(context.Request.Params["orderType"]) ? 0 : Convert.ToInt32(context.Request.Params["orderType"]);
                    int Where_payPath = string.IsNullOrEmpty(context.Request.Params["payPath"]) ? 0 : Convert.ToInt32(context.Request.Params["payPath"]);
                    // Trim is called directly on these four parameters, so each must be sent, even
                    // if empty; a missing one throws NullReferenceException into the catch, and
                    // nothing is written.
                    string Where_goodsOrderNO = context.Request.Params["goodsOrderNO"].Trim();
                    string Where_title = context.Request.Params["title"].Trim();
                    string startTime = context.Request.Params["start"].Trim();
                    string endTime = context.Request.Params["end"].Trim();

                    // Starting from the always-true 1=1 lets every filter be appended with a
                    // leading "and"; the same text and parameter list feed both the page query and
                    // the count query, so total matches the filtered rows.
                    string where = "1=1";
                    var sqlParams = new List<KeyValuePair<string, object>>();

                    //产品标题 模糊匹配
                    if (Where_title != "")
                    {
                        where += " and g.title like @title";
                        // The wildcards go into the parameter value, not the SQL text, so a title
                        // filter of abc becomes %abc% and matches abc anywhere in g.title.
                        sqlParams.Add(new KeyValuePair<string, object>("@title", "%" + Where_title + "%"));
                    }
                    //订单编号 模糊匹配
                    if (Where_goodsOrderNO != "")
                    {
                        where += " and o.goodsOrderNO like @goodsOrderNO";
                        sqlParams.Add(new KeyValuePair<string, object>("@goodsOrderNO", "%" + Where_goodsOrderNO + "%"));
                    }
                    //订单状态 精准匹配
                    if (Where_orderState != 0)
                    {
                        where += " and o.orderState =" + Where_orderState;
                    }
                    //产品类型 精准匹配
                    if (Where_orderType != 0)
                    {
                        where += " and o.orderType =" + Where_orderType;
                    }
                    //付款方式 精准匹配
                    if (Where_payPath != 0)
                    {
                        where += " and o.payPath =" + Where_payPath;
                    }
                    //下单起始时间 >=
                    if (startTime != "")
                    {
                        where += " and o.insDateTime >= @start";
                        // The start value is passed as the raw string, and SQL Server converts it
                        // when comparing with insDateTime.
                        sqlParams.Add(new KeyValuePair<string, object>("@start", startTime));
                    }
                    //下单结束时间 <=
                    if (endTime != "")
                    {
                        where += " and o.insDateTime <= @end";
                        // Appending 23:59:59 makes the end bound inclusive, so an end given as a
                        // plain date covers that whole day up to its last second.
                        sqlParams.Add(new KeyValuePair<string, object>("@end", endTime + " 23:59:59"));
                    }

                    //sql查询语句
                    string sql_select = "";
                    // Paging example: with pageNumber 3 and pageSize 10, the inner query numbers
                    // the filtered rows by descending order Id, the outer filter keeps rownumber >
                    // 20, and TOP 10 returns rows 21 to 30.
                    sql_select += "SELECT TOP " + pageSize + " * FROM ";
                    // The joined g.title and u.nickName columns fill the matching properties of
                    // orderResult alongside the Order_Order columns.
                    sql_select += "(SELECT ROW_NUMBER() OVER ( ORDER BY o.Id desc ) AS rownumber, o.*, g.title,u.nickName ";
                    sql_select += " FROM Order_Order o ";
                    // Because both joins are inner joins, an order whose user or goods row is
                    // missing is left out of both rows and total.
                    sql_select += " inner join Sys_Users u  on o.usersId  = u.id ";
                    sql_select += " inner join Goods_Goods g on o.goodsId  = g.id  where " + where + ")A where rownumber > " + pageSize * (pageNumber - 1);
                    // Each query builds its own SqlParameter instances from the shared key/value
                    // list instead of passing one array to both.
                    var data = db.Database.SqlQuery<orderResult>(sql_select, sqlParams.Select(p => new SqlParameter(p.Key, p.Value)).ToArray<object>()).ToList();

                    string sql_count = "SELECT COUNT(*) FROM [Order_Order] o  ";
                    sql_count += " inner join Goods_Goods g on o.goodsId  = g.id  inner join Sys_Users u  on o.usersId  = u.id  where " + where;
                    // FirstOrDefault yields 0 if the count query returns no row.
                    int total = db.Database.SqlQuery<int>(sql_count, sqlParams.Select(p => new SqlParameter(p.Key, p.Value)).ToArray<object>()).FirstOrDefault();

                    string json = JsonConvert.SerializeObject(data);
                    // The response is built by hand as {"total":n,"rows":[...]}, with rows holding
                    // the serialized orderResult list.
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + json + "}");

                    // The logged page name is the last path segment of the referrer with its query
                    // string removed, so a referrer ending in /orderList.aspx?x=1 logs
                    // orderList.aspx; with no Referer header, UrlReferrer is null and the throw
                    // reaches the catch after the JSON was already written.
                    SetLog.SetOperLog<Order_Order>(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                      "订单页面", (int)Configure.OperatorType.View, null, null, null);
                }
                catch (Exception ex)
                {
                    // Errors are only logged here, so the client receives whatever was written
                    // before the failure, often nothing.
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
            }
            if (act == "expressCompany")
            {
                try
                {
                    // This branch reads Request.Form, so id and the courier fields must come in a
                    // posted form body, not the query string.
                    int orderId = Convert.ToInt32(context.Request.Form["id"]);
                    var model = baseDao.GetById(orderId);
                    // An unknown id writes nothing at all, neither success nor error.
                    if (model != null)
                    {
                        string expressCompany = context.Request.Form["expressCompany"];
                        string expressNumber = context.Request.Form["expressNumber"];
                        model.expressCompany = expressCompany;
                        model.expressNumber = expressNumber;
                        // The shipped state is set whatever the order's current state is.
                        model.orderState = (int)Configure.orderState.已发货;
                        // The ship time is stored as a formatted string on a 24-hour clock, not as
                        // a DateTime.
                        model.deliverDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        var flag = baseDao.Update(model);
                        // A failed update (false) writes nothing, while an exception writes error,
                        // so the client must treat an empty reply as failure as well.
                        if (flag)
                        {
                            context.Response.Write("success");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);
                    context.Response.Write("error");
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

        /// <summary>
        /// 订单查询 扩展类
        /// </summary>
        public class orderResult : Order_Order
        {
            /// <summary>
            /// 下单人昵称
            /// </summary>
            /// <value>The name of the nick.</value>
            public string nickName { get; set; }

            /// <summary>
            /// 产品标题
            /// </summary>
            /// <value>The title.</value>
            public string title { get; set; }


            /// <summary>
            /// 订单状态
            /// </summary>
            public string orderStateName
            {
                // Enum.GetName returns null for a code that no Configure.orderState member
                // defines, so an unknown code shows as null just like a missing one.
                get
                {
                    string _orderState = string.Empty;
                    if (this.orderState != null)
                    {
                        _orderState = Enum.GetName(typeof(Configure.orderState), this.orderState);
                    }
                    else
                    {
                        _orderState = null;
                    }
                    return _orderState;
                }
                // The empty setter discards any assigned value, so the name always comes from
                // orderState.
                set { }
            }

            /// <summary>
            /// 订单类型
            /// </summary>
            public string orderTypeName
            {
                get
                {
                    string orderType = string.Empty;
                    if (this.orderType != null)
                    {
                        // Same mapping as orderStateName, but against Configure.orderType.
                        orderType = Enum.GetName(typeof(Configure.orderType), this.orderType);
                    }
                    else
                    {
                        orderType = null;
                    }
                    return orderType;
                }
                set { }
            }

            /// <summary>
            /// 支付方式
            /// </summary>
            public string payPathName
            {
                get
                {
                    string payPath = string.Empty;
                    if (this.payPath != null)
                    {
                        // Payment codes map onto Configure.PayType, whose name differs from the
                        // payPath column.
                        payPath = Enum.GetName(typeof(Configure.PayType), this.payPath);
                    }
                    else
                    {
                        payPath = null;
                    }
                    return payPath;
                }
                set { }
            }


        }
    }
}
