/*
 * Lists user relations for the admin users area. For act=getList it reads paging plus user, type
 * and level filters and resolves the user id to its openId. It pages User_Rela rows joined to
 * Sys_Users newest id first, counts matches with the same WHERE text and parameters, and writes
 * {"total":n,"rows":[...]}. The openId filter is parameterized through a dictionary that
 * ToSqlParams turns into a fresh SqlParameter array for each query, while type and level go into
 * the SQL text. userRelaResult adds the nickname and readable type and level names to each row.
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
    /// userRela 的摘要说明
    /// </summary>
    public class userRela : BaseHandle
    {
        private bool isCheck = false;
        /// <summary>
        /// Filled from the level, type, openId and nickName columns only, so other inherited
        /// User_Rela properties keep their default values.
        /// </summary>
        public class userRelaResult : User_Rela
        {
            public string nickName { get; set; }

            /// <summary>
            /// Member name from Configure.bannerType for type, or null when type is unset or
            /// matches no member; the setter ignores assigned values.
            /// </summary>
            public string typeName
            {
                get
                {
                    String typeName = string.Empty;
                    if (type.HasValue)
                    {
                        typeName = Enum.GetName(typeof(Configure.bannerType), type);
                    }
                    else
                    {
                        typeName = null;
                    }
                    return typeName;
                }
                set { }
            }

            /// <summary>
            /// Same lookup for level against Configure.level.
            /// </summary>
            public string levelName
            {
                get
                {
                    String levelName = string.Empty;
                    if (level.HasValue)
                    {
                        levelName = Enum.GetName(typeof(Configure.level), level);
                    }
                    else
                    {
                        levelName = null;
                    }
                    return levelName;
                }
                set { }
            }
        }


        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<User_Rela> dao = new BaseDao<User_Rela>();
            BaseDao<Sys_Users> userDao = new BaseDao<Sys_Users>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            // Called before any action, with isCheck false for this handler.
            CheckRole(isCheck);
            switch (act)
            {
                case "getList":
                    try
                    {
                        // Missing values convert to 0: pageNumber 0 gives a negative offset and so
                        // the first page, and pageSize 0 gives TOP 0 and no rows.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);//当前是第几页
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);//一页多少行
                        //获得搜索参数
                        int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                        // A 0 from a missing value disables the type and level filters, so 0
                        // cannot be searched for.
                        int type = string.IsNullOrEmpty(context.Request.Params["type"]) ? 0 : Convert.ToInt32(context.Request.Params["type"]);
                        int level = string.IsNullOrEmpty(context.Request.Params["level"]) ? 0 : Convert.ToInt32(context.Request.Params["level"]);

                        //拼接查询语句
                        string order = " order by r.id desc";
                        string where = "";
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        // The filter matches r.pOpenId against this user's openId, listing the
                        // users this one referred; an unknown user (or none) matches no row.
                        Sys_Users user = userDao.GetById(userId);
                        // Only an openId of exactly "" skips the pOpenId filter below; null still
                        // adds it.
                        string openId = user == null ? null : user.openId;
                        if (openId != "")
                        {
                            where = where + " and r.pOpenId = @openId";
                            paras.Add("@openId", openId ?? "");
                        }

                        // Type and level are written into the SQL text as quoted values rather
                        // than as parameters.
                        if (type != 0)
                        {
                            where = where + " and r.type ='" + type + "'";
                        }

                        if (level != 0)
                        {
                            where = where + " and r.level ='" + level + "'";
                        }

                        // Page window as ROW_NUMBER over r.id descending, keeping TOP pageSize
                        // above pageSize * (pageNumber - 1); page 2 of 15 gives rows 16 to 30. The
                        // inner join leaves out relations whose openId has no Sys_Users row.
                        string sql = "SELECT TOP " + pageSize
                            + " * FROM (SELECT ROW_NUMBER() OVER ("
                            + order
                            + ") AS rownumber,r.level,r.type, r.openId ,u.nickName FROM [User_Rela] r " +
                            " inner join Sys_Users u  on r.openId  = u.openId where  1=1 "
                            + where + ") A where rownumber > " + (pageSize * (pageNumber - 1));

                        List<userRelaResult> list = db.Database.SqlQuery<userRelaResult>(sql, ToSqlParams(paras)).ToList();

                        // Same join and where for total; a new parameter array is needed because a
                        // SqlParameter can sit in only one parameter collection at a time.
                        string countSql = "SELECT COUNT(*) FROM [User_Rela] r " +
                            " inner join Sys_Users u  on r.openId  = u.openId where 1=1 " + where;
                        int total = db.Database.SqlQuery<int>(countSql, ToSqlParams(paras)).FirstOrDefault();

                        string json = JsonConvert.SerializeObject(list);

                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + json + "}");

                        // Logs the view under the referrer's last path segment with its query
                        // removed; with no referrer this throws after the response is written and
                        // ends in the catch.
                        SetLog.SetOperLog<User_Rela>(this.operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "用户关系页面", (int)Configure.OperatorType.View);  //记录日志
                    }
                    catch (Exception ex)
                    {
                        // Only logged and nothing is written, so a failure before the response
                        // leaves the body empty.
                        LogHelper.ErrorLog(GetType(), ex);
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps each dictionary entry to a SqlParameter, boxed as object[] for SqlQuery.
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
