/*
 * Serves a paged, filtered list of income and expense records for an admin grid. The getList
 * action reads paging and filter values from the request and builds one WHERE clause. That clause
 * runs twice: inside a ROW_NUMBER query that returns one page joined to the user's nickname, and
 * in a COUNT query for the total. The result is written as a JSON object with total and rows, and
 * an operation log entry is then recorded. Rows map into inOutDetailResult, whose computed
 * properties turn the numeric trade type and pay path into enum names when the list is serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Data.SqlClient;
using Common;
using Model;
using Newtonsoft.Json;
using Common.Define;


namespace syvitia.admin.page.ashx.inOutDetail
{
    /// <summary>
    /// inOutDetail 的摘要说明
    /// </summary>
    public class inOutDetail : BaseHandle
    {
        /// <summary>
        /// Passed to CheckRole before any action runs; here it is false, while the menu handler
        /// sets its own copy to true.
        /// </summary>
        private bool isCheck = false;     //是否验证权限,即验证该操作是否需要判断账户权限

        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Pay_InOutDetail> dao_InOutDetail = new BaseDao<Pay_InOutDetail>();

            //设置内容类型
            context.Response.ContentType = "text/plain";

            // Only the value getList produces output; any other act leaves the response body
            // empty.
            string act = context.Request.Params["act"];

            CheckRole(isCheck);

            #region 获取充值列表

            if (act == "getList")
            {
                try
                {
                    //获得页面参数
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);   // 页数
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);       // 行数

                    // A missing or empty filter becomes 0, which the WHERE building below treats
                    // as no filter; a non-numeric value throws, is caught at the end, and nothing
                    // is written.
                    int tranType = string.IsNullOrEmpty (context.Request.Params["tranType"])?0:Convert.ToInt32(context.Request.Params["tranType"]);
                    int payPath = string.IsNullOrEmpty(context.Request.Params["payPath"]) ? 0 : Convert.ToInt32(context.Request.Params["payPath"]);
                    string nickName = context.Request.Params["nickName"].Trim();
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];

                    //1.构建where条件语句
                    string where = " 1=1 ";
                    if (nickName != "")
                    {
                        where += " and u.nickName like @nickName";
                    }
                    if (tranType != 0)
                    {
                        where += " and  p.tranType ='" + tranType + "'";
                    }
                    if (payPath != 0)
                    {
                        where += " and  p.payPath ='" + payPath + "'";
                    }
                    if (start != "")
                    {
                        where += " and p.tranDateTime >= @start";
                    }
                    if (!string.IsNullOrEmpty(end))
                    {
                        where += " and p.tranDateTime <= @end";
                    }
                    // A factory rather than a single array, because a SqlParameter cannot belong
                    // to two commands at once and the page query and the count query each need
                    // fresh instances. All three parameters are always sent, even when the WHERE
                    // text does not use them. The end value gets 23:59:59 appended so that the <=
                    // test covers the whole end day.
                    Func<object[]> whereParams = () => new object[]
                    {
                        new SqlParameter("@nickName", "%" + nickName + "%"),
                        new SqlParameter("@start", start ?? ""),
                        new SqlParameter("@end", end + " 23:59:59")
                    };


                    //2.构建查询列表的sql 根据rownumber进行分页
                    string sql = "";
                    // Paging example: with pageSize 20 and pageNumber 3, the inner query numbers
                    // every matching row newest first, the outer filter keeps rownumber > 40, and
                    // TOP 20 yields rows 41 to 60.
                    sql += "SELECT TOP " + pageSize + " * FROM ";  //根据页面列表大小 进行分页
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY p.tranDateTime desc ) AS rownumber,p.* , u.nickName ";
                    sql += " FROM Pay_InOutDetail p inner join Sys_Users u  on p.userId  = u.id ";
                    sql += " where " + where;
                    sql += ")A where rownumber > " + pageSize * (pageNumber - 1);
                    // Columns are matched to inOutDetailResult properties by name, which is how
                    // the joined u.nickName reaches the nickName property.
                    List<inOutDetailResult> dataList = db.Database.SqlQuery<inOutDetailResult>(sql, whereParams()).ToList();

                    //3.构建统计总数的sql
                    string sqlTotal = "SELECT COUNT(*) FROM  Pay_InOutDetail  p inner join Sys_Users u  on p.userId  = u.id  where   " + where;
                    // Uses the same WHERE text without paging, so total counts every matching row
                    // and not just the page.
                    int dataTotal = db.Database.SqlQuery<int>(sqlTotal, whereParams()).FirstOrDefault();

                    //4.序列化json数据
                    string dataResult = JsonConvert.SerializeObject(dataList);

                    //5.返回给前台页面数据
                    context.Response.Write("{\"total\":" + dataTotal + ",\"rows\":" + dataResult + "}");

                    //设置操作日志参数
                    SetLog.SetOperLog<Pay_InOutDetail>(operLog,
                        context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                        "收支明细页面",
                        (int)Configure.OperatorType.varied,
                        null,
                        null,
                        null
                        );
                }
                catch (Exception ex)
                {
                    // Errors are only logged; if the failure happens before the Write, the client
                    // receives an empty body.
                    LogHelper.ErrorLog(GetType(), ex);
                }
            }
            #endregion

        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// SqlQuery字段映射类
        /// </summary>
        public class inOutDetailResult : Pay_InOutDetail
        {
            public string nickName { get; set; }
            /// <summary>
            /// Computed from tranType at serialization time; Enum.GetName returns null for a value
            /// with no Configure.tradeType member, and the empty setter lets mapping or
            /// deserialization assign to it without effect.
            /// </summary>
            public string tranTypeName {
                get {
                    string tranTypeName = string.Empty;
                    if (tranType != null)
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
            /// Same pattern as tranTypeName, resolving payPath against Configure.PayType, with null
            /// when the value is null or has no matching member.
            /// </summary>
            public string payPathName
            {
                get
                {
                    string payPathName = string.Empty;
                    if (payPath != null)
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

       
        

    }
}
