/*
 * Serves the admin user list. For act=getList it reads paging plus nickname, grade and date
 * filters and builds a parameterized WHERE over Sys_Users. It fetches one ROW_NUMBER page newest
 * id first, counts all matches with the same clause, then writes {"total":n,"rows":[...]}. Every
 * filter value goes through a dictionary of named parameters, which ToSqlParams turns into a new
 * SqlParameter array per query. usersResult adds a readable state name to each user row.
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
    /// users 的摘要说明
    /// </summary>
    public class users : BaseHandle
    {
        /// <summary>
        /// Passed to CheckRole on every request; this handler passes true, while the other list
        /// handlers here pass false.
        /// </summary>
        private bool isCheck = true;
        /// <summary>
        /// The query selects every Sys_Users column, so all base properties are filled.
        /// </summary>
        public class usersResult : Sys_Users
        {
            /// <summary>
            /// Name of the Configure.userState member matching state, or null when state is unset
            /// or matches none; the setter discards values.
            /// </summary>
            public string stateName
            {
                get
                {
                    String stateName = string.Empty;
                    if (state.HasValue)
                    {
                        stateName = Enum.GetName(typeof(Configure.userState), state);
                    }
                    else
                    {
                        stateName = null;
                    }
                    return stateName;
                }
                set { }
            }
        }





        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_Users> dao = new BaseDao<Sys_Users>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole(isCheck);
            switch (act)
            {
                case "getList":
                    try
                    {
                        // Missing paging values become 0: pageNumber 0 yields the first page
                        // through a negative offset, and pageSize 0 yields TOP 0 and no rows.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);//当前是第几页
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);//一页多少行
                        //获得搜索参数
                        string userGrade = context.Request.Params["userGrade"].Trim();
                        // All four text parameters are trimmed without a null check, so each must
                        // be sent, possibly empty; a missing one throws, and the catch writes
                        // nothing.
                        string nickName = context.Request.Params["nickName"].Trim();
                        string start = context.Request.Params["start"].Trim();
                        string end = context.Request.Params["end"].Trim();

                        //拼接查询语句
                        string order = " order by id desc";
                        string where = "";
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        // Nickname and grade are substring matches: a nickName of an becomes %an%
                        // and finds any nickname containing it.
                        if (nickName != "")
                        {
                            where = where + " and nickName like @nickName";
                            paras.Add("@nickName", "%" + nickName + "%");
                        }
                        if (userGrade != "")
                        {
                            where = where + " and userGrade like @userGrade";
                            paras.Add("@userGrade", "%" + userGrade + "%");
                        }
                        if (start != "")
                        {
                            where = where + " and insDateTime >= @start";
                            paras.Add("@start", start);
                        }

                        // end gets 23:59:59 appended, so a date-only end includes rows inserted
                        // during that day.
                        if (end != "")
                        {
                            where = where + " and insDateTime <= @end";
                            paras.Add("@end", end + " 23:59:59");
                        }

                        // Page window: rownumber > pageSize * (pageNumber - 1), then TOP pageSize;
                        // page 4 of 25 returns rows 76 to 100.
                        string sql = "SELECT TOP " + pageSize
                            + " * FROM (SELECT ROW_NUMBER() OVER ("
                            + order
                            + ") AS rownumber,* FROM [Sys_Users] where 1=1"
                            + where + ") A where rownumber > " + (pageSize * (pageNumber - 1));

                        List<usersResult> list = db.Database.SqlQuery<usersResult>(sql, ToSqlParams(paras)).ToList();

                        // The count reuses the where text with a fresh parameter array, since a
                        // SqlParameter can sit in only one parameter collection at a time.
                        string countSql = "SELECT COUNT(*) FROM [Sys_Users] where 1=1 " + where;
                        int total = db.Database.SqlQuery<int>(countSql, ToSqlParams(paras)).FirstOrDefault();

                        string json = JsonConvert.SerializeObject(list);

                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + json + "}");

                        // The logged page name is the referrer's last path segment without its
                        // query; a request without a referrer throws here after the rows are
                        // written.
                        SetLog.SetOperLog<Sys_Users>(this.operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "用户页面", (int)Configure.OperatorType.View);  //记录日志
                    }
                    catch (Exception ex)
                    {
                        // Failures are only logged, and no error text reaches the client.
                        LogHelper.ErrorLog(GetType(), ex);
                    }
                    break;
            }
        }

        private static object[] ToSqlParams(Dictionary<string, object> paras)
        {
            // One SqlParameter per entry, as the object[] that SqlQuery takes.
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
