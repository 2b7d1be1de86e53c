/*
 * Serves the admin member list. For act getList it reads paging plus optional state and userId
 * filters and runs a paged ROW_NUMBER query over Sys_Users. A COUNT query with the same filter
 * text gives the total, and both are written as JSON before a view is logged. isCheck is false, so
 * CheckRole receives false for this handler. usersResult adds a display name for the state code.
 */
using System;
using System.Linq;
using System.Web;
using Common;
using Newtonsoft.Json;
using Common.Define;
using Model;
using System.Data.SqlClient;

namespace syvitia.admin.page.ashx.order
{
    /// <summary>
    /// user 的摘要说明
    /// </summary>
    public class user : BaseHandle
    {
        /// <summary>
        /// 是否校验权限，true校验权限 false不校验权限
        /// </summary>
        private bool isCheck = false;

        /// <summary>
        /// Only getList is handled; any other act writes nothing beyond the content type.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            var baseDao = new BaseDao<Sys_Users>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            //进行权限校验
            CheckRole(isCheck);

            //获取会员信息列表
            if (act == "getList")
            {
                try
                {
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    // As in the order list, an empty or absent filter becomes 0, and 0 means the
                    // filter is skipped.
                    int Where_state = string.IsNullOrEmpty(context.Request.Params["state"]) ? 0 : Convert.ToInt32(context.Request.Params["state"]);
                    int Where_userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                    // Rows are numbered newest id first, so page 1 holds the highest ids.
                    string OrderBy = " order by id desc";
                    string sql_where = "";
                    if (Where_userId != 0)
                    {
                        // The id has already gone through int conversion, so only a number is
                        // placed inside the quotes, and SQL Server converts the quoted literal for
                        // the comparison.
                        sql_where += " and id ='" + Where_userId + "'";
                    }
                    if (Where_state != 0)
                    {
                        sql_where += " and state ='" + Where_state + "'";
                    }
                    var sql_select = "SELECT TOP " + pageSize + " * FROM ";
                    // With pageNumber 2 and pageSize 20, rows with rownumber 21 to 40 are
                    // returned.
                    sql_select += " (SELECT ROW_NUMBER() OVER (" + OrderBy + ") AS rownumber,* FROM [Sys_Users] where 1=1" + sql_where + ") A where rownumber > " + pageSize * (pageNumber - 1);
                    // No SqlParameter objects are passed, since all filter values are already
                    // inside the SQL text.
                    var data = db.Database.SqlQuery<usersResult>(sql_select).ToList();

                    // The count reuses sql_where, so total reflects the same filters as the rows.
                    var sql_count = "SELECT COUNT(*) FROM [Sys_Users] where 1=1 " + sql_where;
                    var total = db.Database.SqlQuery<int>(sql_count).FirstOrDefault();
                    string json = JsonConvert.SerializeObject(data);
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + json + "}");

                    // The page name for the log is the referrer's last path segment without its
                    // query string; a missing referrer throws into the catch after the JSON was
                    // written.
                    SetLog.SetOperLog<Sys_Users>(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                      "用户页面", (int)Configure.OperatorType.View, null, null, null);
                }
                catch (Exception ex)
                {
                    // Failures are only logged, and the client gets an empty reply.
                    LogHelper.ErrorLog(this.GetType(), ex);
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
        /// 会员 扩展类
        /// </summary>
        public class usersResult : Sys_Users
        {
            /// <summary>
            /// 会员状态
            /// </summary>
            public string stateName
            {
                get
                {
                    string _state = string.Empty;
                    if (this.state != null)
                    {
                        // Enum.GetName gives null for a state code that Configure.userState does
                        // not define.
                        _state = Enum.GetName(typeof(Configure.userState), this.state);
                    }
                    else
                    {
                        _state = null;
                    }
                    return _state;
                }
                set { }
            }
        }
    }
}
