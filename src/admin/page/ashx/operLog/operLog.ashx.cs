/*
 * Lists operation log entries for an admin grid. The getList action reads paging and filter values
 * and builds one WHERE clause over the log joined to the admin table. That clause is shared by a
 * page query and a COUNT query, and the handler writes the results as total and rows JSON. The
 * signed-in user's id also shapes the filter: everyone except user 1 is kept from seeing entries
 * by operator 1. Rows map to OperLogResult, which adds the admin name and an operator type name,
 * and each listing is itself recorded as a queryData operation.
 */
using Common;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace syvitia.admin.page.ashx.operLog
{
    /// <summary>
    /// operLog 的摘要说明
    /// </summary>
    public class operLog : BaseHandle
    {
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_OperLog> dao_operLog = new BaseDao<Sys_OperLog>();
            context.Response.ContentType = "text/plain";    //设置内容类型

            string act = context.Request.Params["act"];

            CheckRole(true);

            #region 获得操作日志列表

            if (act == "getList")
            {
                try
                {
                    //获得页面参数
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);   // 页数
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);       // 行数

                    // A missing or empty type or operatorId becomes 0, meaning no filter; a
                    // non-numeric value throws and is caught at the end, so nothing is written.
                    int type = string.IsNullOrEmpty(context.Request.Params["type"]) ? 0 : Convert.ToInt32(context.Request.Params["type"]);                 
                    int operatorId = string.IsNullOrEmpty(context.Request.Params["operatorId"]) ? 0 : Convert.ToInt32(context.Request.Params["operatorId"]);

                    string pageName = context.Request.Params["pageName"];
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];

                    int UserId = sessionModel.id;

                    string where = "1=1";

                    if (operatorId != 0)
                    {
                        where += " and s.operatorId ='" + operatorId + "'";
                    }
                    // When the session user is not id 1, rows whose operatorId is 1 are excluded;
                    // with no wildcard in the pattern, "not like '1'" acts as an inequality test.
                    if (UserId != 1)
                    {
                        where += " and s.operatorId not like '1' ";
                    }
                    // A missing pageName is null, which is not equal to "", so the LIKE is still
                    // added; "%" + null + "%" becomes "%%", which matches every non-null pageName.
                    if (pageName != "")
                    {
                        where += " and s.pageName like @pageName";
                    }
                    if (type != 0)
                    {
                        where += " and s.type ='" + type + "'";
                    }
                    if (start != "")
                    {
                        where += " and s.operatorDateTime >= @start";
                    }
                    if (!string.IsNullOrEmpty(end))
                    {
                        where += " and s.operatorDateTime <= @end";
                    }
                    // Built fresh for each query because one SqlParameter cannot be attached to
                    // two commands; all three are always sent, whether or not the WHERE text uses
                    // them.
                    Func<object[]> whereParams = () => new object[]
                    {
                        new SqlParameter("@pageName", "%" + pageName + "%"),
                        new SqlParameter("@start", start ?? ""),
                        new SqlParameter("@end", end + " 23:59:59")
                    };

                    string sql = "";
                    sql += "SELECT TOP " + pageSize + " * FROM ";  //根据页面列表大小 进行分页
                    // Rows are numbered by s.Id descending, so the newest ids come first; with
                    // pageSize 15 and pageNumber 2, rows 16 to 30 are returned.
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY s.Id desc ) AS rownumber, s.id,s.operatorId,a.adminName,s.page,s.tableName,s.pageName,s.operatorDateTime,s.type ";
                    sql += " FROM Sys_OperLog s inner join Sys_Admin a  on s.operatorId  = a.id ";
                    sql += " where " + where ;
                    sql += ")A where rownumber > " + pageSize * (pageNumber - 1);
                    List<OperLogResult> dataList = db.Database.SqlQuery<OperLogResult>(sql, whereParams()).ToList();
           
                    
                    string sqlTotal = "SELECT COUNT(*) FROM  Sys_OperLog s inner join Sys_Admin a  on s.operatorId  = a.id where  " + where;
                    // Counts with the same filter and join as the page query, so the total matches
                    // the pages the grid can reach.
                    int dataTotal = db.Database.SqlQuery<int>(sqlTotal, whereParams()).FirstOrDefault();
                  
                    string dataResult = JsonConvert.SerializeObject(dataList);
            
                    // The listing is logged as a queryData operation only after the response has
                    // been written.
                    context.Response.Write("{\"total\":"+ dataTotal + ",\"rows\":"+ dataResult + "}");

                    //设置操作日志参数  
                    SetLog.SetOperLog<Sys_OperLog>(operLog,
                        context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                        "操作日志列表页面",
                        (int)Configure.OperatorType.queryData,
                        null,
                        null,
                        null
                        );
                }
                catch (Exception ex)
                {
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
        public class OperLogResult : Sys_OperLog
        {
            public string adminName { get; set; }
            /// <summary>
            /// Resolves the numeric type against Configure.OperatorType at serialization time,
            /// giving null when type is null or has no member; the empty setter absorbs any
            /// assignment.
            /// </summary>
            public string operatorTypeName
            {
                get
                {
                    string operatorTypeName = string.Empty;
                    if (type != null)
                    {
                        operatorTypeName = Enum.GetName(typeof(Configure.OperatorType), type);
                    }
                    else
                    {
                        operatorTypeName = null;
                    }

                    return operatorTypeName;
                }
                set { }
            }
        }
    }
}
