/*
 * Serves the admin income and expense list. For act=getList it reads paging, user, trade type, pay
 * path and date range from the request and builds a WHERE clause over Pay_InOutDetail. It fetches
 * one page ordered by tranDateTime newest first, counts all matches with the same clause, then
 * writes {"total":n,"rows":[...]}. Date bounds go in as named parameters collected in a
 * dictionary, which ToSqlParams turns into a new SqlParameter array for each query; numeric
 * filters are written into the SQL text. inOutDetailResult adds readable names for tranType and
 * payPath to each row.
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
    /// 收支明细 的摘要说明
    /// </summary>
    public class userInOutDetail : BaseHandle
    {
        /// <summary>
        /// Result row; the query selects every Pay_InOutDetail column but no nickName, so nickName
        /// stays null in every row.
        /// </summary>
        public class inOutDetailResult : Pay_InOutDetail
        {
            public string nickName { get; set; }

            /// <summary>
            /// Name of the Configure.tradeType member matching tranType, or null when tranType is
            /// unset or matches none; the setter discards values so the name always follows
            /// tranType.
            /// </summary>
            public string tranTypeName
            {
                get
                {
                    String tranTypeName = string.Empty;
                    if (tranType.HasValue)
                    {
                        tranTypeName = Enum.GetName(typeof(Configure.tradeType), tranType);
                    }
                    else
                    {
                        tranTypeName = null;
                    }
                    return tranTypeName;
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


        /// <summary>
        /// Passed to CheckRole on each request; false for this handler.
        /// </summary>
        private bool isCheck = false;

        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Pay_InOutDetail> dao = new BaseDao<Pay_InOutDetail>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole(isCheck);
            switch (act)
            {
                case "getList":
                    try
                    {
                        // A missing page number converts to 0, which makes the offset negative and
                        // returns the first page; a missing pageSize gives TOP 0 and an empty
                        // page, while total still counts all matches.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);//当前是第几页
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);//一页多少行
                        //获得搜索参数
                        int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                        // 0 means no filter for userId, tranType and payPath, so the value 0
                        // itself can't be searched for.
                        int tranType = string.IsNullOrEmpty(context.Request.Params["tranType"]) ? 0 : Convert.ToInt32(context.Request.Params["tranType"]);
                        int payPath = string.IsNullOrEmpty(context.Request.Params["payPath"]) ? 0 : Convert.ToInt32(context.Request.Params["payPath"]);
                        string start = context.Request.Params["start"];
                        string end = context.Request.Params["end"];

                        //拼接查询语句
                        string where = " 1=1 ";
                        // Only the date filters use parameters; every name in this dictionary must
                        // match an @ name written into where.
                        Dictionary<string, object> paras = new Dictionary<string, object>();


                        if (userId != 0)
                        {
                            where = where + " and userId ='" + userId + "'";
                        }

                        if (tranType != 0)
                        {
                            where = where + " and  tranType ='" + tranType + "'";
                        }
                        if (payPath != 0)
                        {
                            where = where + " and  payPath ='" + payPath + "'";
                        }

                        // A missing start arrives as null, which is not "", so its filter is still
                        // added with "" as its value; a missing end adds no filter.
                        if (start != "")
                        {
                            where = where + " and tranDateTime >= @start";
                            paras.Add("@start", start ?? "");
                        }

                        // end is taken as a date and widened to 23:59:59 of that day, so records
                        // on the last day are included.
                        if (!string.IsNullOrEmpty(end))
                        {
                            where = where + " and tranDateTime <= @end";
                            paras.Add("@end", end + " 23:59:59");
                        }

                        // Page window: rownumber > pageSize * (pageNumber - 1), then TOP pageSize;
                        // page 2 of size 20 keeps rows 21 to 40.
                        string sql = "";
                        sql = sql + "SELECT TOP " + pageSize + " * FROM "; // 查出某一页的数据

                        sql = sql + "(SELECT ROW_NUMBER() OVER ( ORDER BY tranDateTime desc ) AS rownumber, *  ";
                        sql = sql + " FROM Pay_InOutDetail ";
                        sql = sql + " where " + where + ")A where rownumber > " + (pageSize * (pageNumber - 1));

                        List<inOutDetailResult> list = db.Database.SqlQuery<inOutDetailResult>(sql, ToSqlParams(paras)).ToList();

                        // Uses the same where text and a fresh parameter array, since one
                        // SqlParameter can sit in only one parameter collection at a time.
                        string countSql = "SELECT COUNT(*) FROM  Pay_InOutDetail  where   " + where;
                        int total = db.Database.SqlQuery<int>(countSql, ToSqlParams(paras)).FirstOrDefault();

                        string json = JsonConvert.SerializeObject(list);

                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + json + "}");

                        // Logs a view using the referrer's last path segment without its query
                        // string as the page name; a missing referrer throws here, after the rows
                        // are written.
                        SetLog.SetOperLog<Pay_InOutDetail>(this.operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "收支明细页面", (int)Configure.OperatorType.View);  //记录日志
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged only and nothing is written from here, so an error
                        // before the write leaves the body empty.
                        LogHelper.ErrorLog(GetType(), ex);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds one SqlParameter per dictionary entry, as the object[] that SqlQuery takes.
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
