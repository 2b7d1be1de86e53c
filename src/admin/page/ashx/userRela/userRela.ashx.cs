/*
 * Serves the admin relation list. For act=getList it reads paging and filter values from the
 * request and builds a ROW_NUMBER-paged query over User_Rela joined to Sys_Users. It runs that
 * query and a matching count with the same WHERE text and parameters, then writes
 * {"total":n,"rows":[...]} as text. userRelaResult carries each row plus the nickname and names
 * derived from type and level. ToSqlParams turns the collected parameter dictionary into a fresh
 * SqlParameter array for each of the two queries. Any other act value writes nothing.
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

namespace syvitia.admin.page.ashx.userRela
{
    /// <summary>
    /// userRela 的摘要说明
    /// </summary>
    public class userRela : BaseHandle
    {
        private bool isCheck = false;
        /// <summary>
        /// Row shape for the list query; only the selected columns level, type, openId and nickName
        /// are filled, so other inherited User_Rela properties keep their default values.
        /// </summary>
        public class userRelaResult : User_Rela
        {
            public string nickName { get; set; }

            /// <summary>
            /// Name of the Configure.bannerType member whose value equals type, or null when type
            /// is unset or matches no member; the empty setter discards assigned values so the name
            /// always follows type.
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
            /// Same lookup as typeName, but resolved against Configure.level.
            /// </summary>
            public string levelName
            {
                get
                {
                    String levellName = string.Empty;
                    if (level.HasValue)
                    {
                        levellName = Enum.GetName(typeof(Configure.level), level);
                    }
                    else
                    {
                        levellName = null;
                    }
                    return levellName;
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
            // Called before any action with this handler's isCheck, which is false here.
            CheckRole(isCheck);
            switch (act)
            {
                case "getList":
                    try
                    {
                        // Convert.ToInt32 turns a missing value into 0: pageNumber 0 makes the
                        // offset negative and yields the first page, and pageSize 0 makes TOP 0
                        // return no rows; non-numeric text throws and ends in the catch below.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);//当前是第几页
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);//一页多少行
                        //获得搜索参数
                        int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                        // A missing or empty value becomes 0, which means no filter, so type or
                        // level 0 itself cannot be filtered for.
                        int type = string.IsNullOrEmpty(context.Request.Params["type"]) ? 0 : Convert.ToInt32(context.Request.Params["type"]);
                        int level = string.IsNullOrEmpty(context.Request.Params["level"]) ? 0 : Convert.ToInt32(context.Request.Params["level"]);

                        //拼接查询语句
                        string order = " order by r.id desc";
                        string where = "";
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        // When no user has this id (including id 0), openId becomes "" and no
                        // pOpenId filter is added, so relations of all users are listed.
                        Sys_Users user = userDao.GetById(userId);
                        string openId = user == null ? "" : user.openId;
                        if (openId != "")
                        {
                            where = where + " and r.pOpenId = @openId";
                            paras.Add("@openId", openId ?? "");
                        }

                        if (type != 0)
                        {
                            where = where + " and r.type ='" + type + "'";
                        }

                        if (level != 0)
                        {
                            where = where + " and r.level ='" + level + "'";
                        }

                        // ROW_NUMBER numbers the filtered rows newest id first and the outer query
                        // keeps TOP pageSize above the offset; pageNumber 3 with pageSize 10 gives
                        // rownumber > 20, that is rows 21 to 30. The inner join drops relations
                        // whose openId has no Sys_Users row, and the count below joins the same
                        // way so total matches the pages.
                        string sql = "SELECT TOP " + pageSize
                            + " * FROM (SELECT ROW_NUMBER() OVER ("
                            + order
                            + ") AS rownumber,r.level,r.type, r.openId ,u.nickName FROM [User_Rela] r " +
                            " inner join Sys_Users u  on r.openId  = u.openId where  1=1 "
                            + where + ") A where rownumber > " + (pageSize * (pageNumber - 1));

                        List<userRelaResult> list = db.Database.SqlQuery<userRelaResult>(sql, ToSqlParams(paras)).ToList();

                        // Counts with the same where text; a new parameter array is built because
                        // a SqlParameter can sit in only one parameter collection at a time.
                        string countSql = "SELECT COUNT(*) FROM [User_Rela] r " +
                            " inner join Sys_Users u  on r.openId  = u.openId where 1=1 " + where;
                        int total = db.Database.SqlQuery<int>(countSql, ToSqlParams(paras)).FirstOrDefault();

                        string json = JsonConvert.SerializeObject(list);

                        // The JSON envelope is assembled by hand around the serialized rows.
                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + json + "}");

                        // The logged page name is the last referrer path segment without its
                        // query, so page/userRela.html?id=1 logs userRela.html; a request without
                        // a referrer throws here after the response is already written.
                        SetLog.SetOperLog<User_Rela>(this.operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "用户关系页面", (int)Configure.OperatorType.View);  //记录日志
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged and nothing is written here, so a failure before
                        // the write leaves the response empty.
                        LogHelper.ErrorLog(GetType(), ex);
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts each name/value pair to a SqlParameter, returned as object[] to match the
        /// parameter argument of SqlQuery.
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
