/*
 * Serves the admin-account list page's AJAX calls and picks a branch by the act parameter: paged
 * listing, single delete, batch delete, edit or logout. CheckRole(isCheck) runs before any branch.
 * When isCheck is true, the delete and edit branches also need the matching button id in the
 * inherited permission.buttonIds. Listing uses raw SQL on the inherited db context, while deletes
 * and updates go through BaseDao<Sys_Admin>. Each data branch that succeeds writes an operation
 * log named after the referring page, and the changing branches reply with a serialized ResultData
 * whose statusCode and info are set in a finally block.
 */
using Common;
using Common.API;
using Common.Define;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using Model;
using Newtonsoft.Json;

namespace syvitia.admin.page.ashx.admin
{
    /// <summary>
    /// admin 的摘要说明
    /// </summary>
    public class admin : BaseHandle
    {
        //是否要进行权限检查
        private bool isCheck = true;

        /// <summary>
        /// 回发处理
        /// </summary>
        /// <param name="context"></param>
        public override void AjaxProcess(HttpContext context)
        {
            //dao
            BaseDao<Sys_Admin> Dao = new BaseDao<Sys_Admin>();
            //生成响应类型
            context.Response.ContentType = "text/plain";
            //获取请求类型
            string act = context.Request.Params["act"];

            //检查当前用户是否有权限
            CheckRole(isCheck);

            //根据不同请求类型处理
            //获取列表
            if (act == "getList")
            {
                // Any exception in the listing is only logged. A failure before the Write leaves
                // the response body empty, for example when the adminName parameter is absent and
                // Trim throws, or when a paging value is not numeric.
                try
                {
                    //页
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    //一页有几行记录
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    //排序字段
                    string sortName = context.Request.Params["sortName"];
                    //asc或dsc
                    string sortOrder = context.Request.Params["sortOrder"];
                    //排序字段只允许字段名，排序方式只允许asc或desc
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
                    {
                        // A sort name that is not a plain identifier is dropped, and the ORDER BY
                        // falls back to s.Id. Dotted names such as s.adminName pass the pattern.
                        sortName = null;
                    }
                    // The inline (?i) makes the direction check ignore case, so ASC and Desc are
                    // accepted too.
                    if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, "^(?i)(asc|desc)$"))
                    {
                        // An unknown direction becomes empty, and ROW_NUMBER then orders ascending
                        // by default.
                        sortOrder = "";
                    }
                    //查询条件
                    string adminName = context.Request.Params["adminName"].Trim();
                    //角色id
                    int roleId = string.IsNullOrEmpty(context.Request.Params["roleId"]) ? 0 : Convert.ToInt32(context.Request.Params["roleId"]);
                    //查询sql语句
                    string sql = "";
                    // Paging window: rows are numbered inside Sys_Admin, then TOP pageSize keeps
                    // the rows after the skipped pages. For pageNumber 3 and pageSize 10 the outer
                    // filter is rownumber > 20, which gives rows 21 to 30.
                    sql += "SELECT TOP " + pageSize + " * FROM ( ";
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "s.Id" : sortName) + " " + sortOrder + " ) AS rownumber,s.*";
                    //主表
                    sql += " from [Sys_Admin] s where 1=1 ";
                    if (!string.IsNullOrEmpty(adminName))
                    {
                        // The search text is bound as @adminName instead of being written into the
                        // SQL. It matches anywhere within adminName.
                        sql += " and s.adminName like '%' + @adminName + '%'";
                    }
                    if (roleId != 0)
                    {
                        // roleId has already been parsed to an int, so only digits reach the SQL
                        // text. A roleId of 0 or an absent roleId means no role filter.
                        sql += " and s.roleId ='" + roleId + "'";
                    }
                    // The role join runs on rows that are already numbered and adds the Sys_Role
                    // columns to each row. An admin whose roleId has no Sys_Role row does not
                    // appear on the page.
                    sql += ")A inner join Sys_Role B on B.id=A.roleId)";
                    sql += "where rownumber > " + pageSize * (pageNumber - 1);

                    // SqlQuery maps result columns to AdminResult properties by name. The
                    // @adminName parameter is always supplied, even when the SQL text has no
                    // placeholder for it.
                    List<AdminResult> list = db.Database.SqlQuery<AdminResult>(sql, new SqlParameter("@adminName", adminName)).ToList();
                    string result = JsonConvert.SerializeObject(list);
                    //总数sql
                    string totleSql = "SELECT COUNT(*) FROM Sys_Admin where 1=1 ";
                    //主表
                    if (!string.IsNullOrEmpty(adminName))
                    {
                        totleSql += " and adminName like '%' + @adminName + '%'";
                    }
                    if (roleId != 0)
                    {
                        totleSql += " and roleId ='" + roleId + "'";
                    }
                    // The count repeats the page query's filters without paging or the role join,
                    // so the client gets the total number of matches for its page links.
                    int count = db.Database.SqlQuery<int>(totleSql, new SqlParameter("@adminName", adminName)).FirstOrDefault();
                    //最后给出结果
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + result + "}");

                    //日志
                    SetLog.SetOperLog(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "客户列表页面", (int)OperLogTypeEnum.InquiryData);
                }
                catch (Exception e)
                {
                    // This is also reached when the log call fails after the body was written, for
                    // instance when the request has no Referer header. The page data has then
                    // already been sent.
                    LogHelper.ErrorLog(this.GetType(), e);
                }
            }
            //删除
            if (act == "del")
            {
                // Each changing branch starts from OK and overwrites statusCode and info only on
                // denial or failure. A request that gets through unchanged therefore reports
                // success.
                ResultData retMsg = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();

                try
                {
                    // Single delete needs the Delete button id unless isCheck is false. The row is
                    // fetched before Delete so the operation log can record its values.
                    if (!isCheck || permission.buttonIds.Contains(((int)ButtonEnum.Delete).ToString()))
                    {
                        //获取客户端数据
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        //查询原有记录
                        Sys_Admin entity = Dao.GetById(id);
                        //删除数据
                        Dao.Delete(entity);


                        //日志
                        SetLog.SetOperLog(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "管理员列表页面", (int)OperLogTypeEnum.DataDelete, entity);

                    }
                    else
                    {
                        // Without the permission nothing is deleted and the client receives
                        // AuthorityLimit.
                        statusCode = (int)StatusCodeEnum.AuthorityLimit;
                        info = StatusCodeEnum.AuthorityLimit.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    // A non-numeric id, a failed delete and a failed log call all end here.
                    // Because the log runs after the delete, a log failure reports
                    // ProcessingException after the row has already been removed.
                    statusCode = (int)StatusCodeEnum.ProcessingException;
                    info = StatusCodeEnum.ProcessingException.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), e);
                }
                finally
                {
                    // Set in finally so the response always carries whichever status was chosen
                    // above.
                    retMsg.statusCode = statusCode;
                    retMsg.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(retMsg));
            }
            //批量删除
            if (act == "delRange")
            {
                ResultData retMsg = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();

                try
                {
                    // Batch delete has its own BatchDelete button id, separate from single delete.
                    if (!isCheck || permission.buttonIds.Contains(((int)ButtonEnum.BatchDelete).ToString()))
                    {
                        //要删除的ids
                        string dataStr = context.Request.Form["data"];
                        // An empty data field skips the delete but still answers OK, and an absent
                        // field throws on Split. Each comma-separated entry is trimmed and parsed,
                        // so "3, 7,12" becomes "3,7,12". A non-numeric or empty entry, as in
                        // "3,,7", throws before any row is read or deleted. The rows are read
                        // before DeleteRange so the log can store them.
                        if (dataStr != "")
                        {
                            //只保留数字id
                            dataStr = string.Join(",", dataStr.Split(',').Select(x => Convert.ToInt32(x.Trim())));
                            //要删除的sql
                            string sqlStr = "select * from  Sys_Admin where Id in (" + dataStr + ")";
                            //获取要删除的数据
                            List<Sys_Admin> liEntitys = db.Database.SqlQuery<Sys_Admin>(sqlStr).ToList();

                            //删除数据
                            Dao.DeleteRange(dataStr);

                            //日志
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "管理员列表页面", (int)OperLogTypeEnum.DataBatchDelete, liEntity: liEntitys);

                        }
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.AuthorityLimit;
                        info = StatusCodeEnum.AuthorityLimit.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    statusCode = (int)StatusCodeEnum.ProcessingException;
                    info = StatusCodeEnum.ProcessingException.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), e);

                }
                finally
                {
                    retMsg.statusCode = statusCode;
                    retMsg.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(retMsg));
            }
            //编辑
            if (act == "edit")
            {
                ResultData retMsg = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();

                try
                {
                    // Edit needs the Edit button id. The stored row is cloned before the property
                    // loop so the log receives the old values next to the new ones; cloning later
                    // would record the edited state twice.
                    if (!isCheck || permission.buttonIds.Contains(((int)ButtonEnum.Edit).ToString()))
                    {
                        //检查输入框里的值是否重复
                        var input = new { adminName = context.Request.Form["adminName"].Trim() };
                        //获取客户端数据
                        int id = Convert.ToInt32(context.Request.Form["id"].Trim());

                        //查询原有记录
                        Sys_Admin entity = Dao.GetById(id);
                        //拷贝实体
                        Sys_Admin backupEntity = BindHelper.CloneV2<Sys_Admin, Sys_Admin>.Trans(entity);
                        //检查是否有重复
                        Sys_Admin result = db.Sys_Admin.Where(g => g.adminName == input.adminName).FirstOrDefault();
                        // The new name passes when no admin has it or when it equals this admin's
                        // current name. Example: renaming admin 5 from ops to audit returns
                        // AlreadyExists if another admin is already audit. Resubmitting ops for
                        // admin 5 passes, even though the lookup finds admin 5 itself.
                        if (result == null || entity.adminName == input.adminName)
                        {
                            //遍历实体属性
                            Type model = typeof(Sys_Admin);
                            // Every public property of Sys_Admin is a candidate, so any posted
                            // form field named like a property overwrites it, including fields
                            // that are not on the edit form. A field that is blank or absent keeps
                            // the stored value, so the form cannot set a property to empty.
                            PropertyInfo[] pros = model.GetProperties();
                            foreach (PropertyInfo pro in pros)
                            {
                                string name = pro.Name;
                                object value = context.Request.Form[name];
                                //如果为null或空说明前台没有传该属性的值过来，属性保持原值
                                if (value != null && value.ToString() != "")
                                {
                                    //赋值，要判断类型，类型不一样不能赋值
                                    if (pro.PropertyType == typeof(int) || pro.PropertyType == typeof(int?))
                                    {
                                        // Form values arrive as strings and are converted to the
                                        // property type. Text that does not parse throws
                                        // FormatException, and the edit stops before Update runs.
                                        pro.SetValue(entity, Convert.ToInt32(value));
                                    }
                                    else if (pro.PropertyType == typeof(decimal) || pro.PropertyType == typeof(decimal?))
                                    {
                                        pro.SetValue(entity, Convert.ToDecimal(value));
                                    }
                                    else
                                    {
                                        // Other properties receive the raw, untrimmed string. This
                                        // suits string properties; for any other type not handled
                                        // above, SetValue throws and the edit ends in
                                        // ProcessingException.
                                        pro.SetValue(entity, value);
                                    }
                                }
                            }
                            //修改实体
                            Dao.Update(entity);

                            //日志
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "管理员列表页面", (int)OperLogTypeEnum.DataModify, entity, backupEntity);

                        }
                        else
                        {
                            // A name clash leaves the row untouched and returns a fixed message
                            // instead of the enum text.
                            statusCode = (int)StatusCodeEnum.AlreadyExists;
                            info = "名称已存在";
                        }
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.AuthorityLimit;
                        info = StatusCodeEnum.AuthorityLimit.GetEnumText();

                    }
                }
                catch (Exception e)
                {
                    statusCode = (int)StatusCodeEnum.ProcessingException;
                    info = StatusCodeEnum.ProcessingException.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), e);

                }
                finally
                {
                    retMsg.statusCode = statusCode;
                    retMsg.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(retMsg));
            }
            //退出
            if (act == "loginOut")
            {
                // Clear removes the session values at once, and Abandon ends the session when the
                // request completes, so the next request starts with a new, empty session. The
                // client receives the plain text success.
                try
                {
                    //清除session
                    context.Session.Clear();
                    context.Session.Abandon();
                    context.Response.Write("success");
                }
                catch (Exception e)
                {
                    // A failure here is only logged, and no body is written.
                    LogHelper.ErrorLog(this.GetType(), e);
                }
            }

        }

        /// <summary>
        /// 管理员查询结果内部类
        /// </summary>
        public class AdminResult : Sys_Admin
        {
            /// <summary>
            /// Filled only when the query returns a column named roleName, which here can come from
            /// the joined Sys_Role columns. Otherwise it stays null.
            /// </summary>
            public string roleName { get; set; }
        }
        public bool IsReusable
        {
            get
            {
                // Returns false, so instances are not marked for reuse between requests.
                return false;
            }
        }
    }
}
