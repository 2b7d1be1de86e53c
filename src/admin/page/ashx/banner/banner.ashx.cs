/*
 * Serves the banner list page's AJAX calls and, after CheckRole(isCheck), dispatches by act to
 * paged listing, single delete, batch delete or edit. Listing builds one WHERE clause that is
 * shared by a paged ROW_NUMBER query and a count query. Both queries join each banner to its
 * Goods_Goods row through oId, so the goods title comes back as goodName. Delete, batch delete and
 * edit go through BaseDao<Sys_Banner> and need a button id in the inherited permission when
 * isCheck is true. They log the change against the referring page and reply with a ResultData
 * status.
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


namespace syvitia.admin.page.ashx.banner
{
    /// <summary>
    /// banner 的摘要说明
    /// </summary>
    public class banner : BaseHandle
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
            BaseDao<Sys_Banner> Dao = new BaseDao<Sys_Banner>();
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
                // Listing failures are only logged. If a failure happens before the Write, the
                // client receives an empty body, for instance when the title parameter is absent
                // and Trim throws.
                try
                {
                    //页
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    //一页有几行记录
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    //类型
                    int bannerType = string.IsNullOrEmpty(context.Request.Params["type"]) ? 0 : Convert.ToInt32(context.Request.Params["type"]);
                    //查询条件
                    string title = context.Request.Params["title"].Trim();
                    //排序字段
                    string sortName = context.Request.Params["sortName"];
                    //asc或dsc
                    string sortOrder = context.Request.Params["sortOrder"];
                    //排序字段只允许字段名，排序方式只允许asc或desc
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, "^[A-Za-z_][A-Za-z0-9_]*$"))
                    {
                        // Only bare column names are accepted because the name gets the prefix b.
                        // below. A dotted or otherwise invalid name falls back to ordering by
                        // b.Id.
                        sortName = null;
                    }
                    if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, "^(?i)(asc|desc)$"))
                    {
                        // The direction is limited to asc or desc in any letter case. Anything
                        // else becomes empty, so the numbering sorts ascending.
                        sortOrder = "";
                    }
                    //whereStr
                    string strWhere = "1=1";
                    // strWhere is used by both the page query and the count query, so the total
                    // reflects the same filters as the rows.
                    if (title != "")
                    {
                        // The title search is passed as the @title parameter and matches anywhere
                        // in the banner title.
                        strWhere += " and b.title like '%' + @title + '%'";
                    }
                    // A type of 0, or no type parameter, turns the type filter off. Otherwise the
                    // parsed int is written into the SQL text.
                    if (bannerType != 0)
                    {
                        strWhere += " and b.type =" + bannerType;
                    }
                    //查询sql语句
                    string sql = "";
                    // Example: with pageNumber 2 and pageSize 5, all matching banners are
                    // numbered, and the query then keeps the first five rows whose rownumber is
                    // above 5, which are rows 6 to 10.
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    // Only the listed banner columns plus the goods title are selected. The other
                    // Sys_Banner properties of bannerResult keep their default values.
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "b.Id" : "b." + sortName) + " " + sortOrder + " ) AS rownumber, b.id,b.pic,b.title,b.type,b.sort,b.oId,g.title as goodName";
                    //主表
                    sql += " FROM Sys_Banner b inner join Goods_Goods g on b.oId  = g.id";
                    sql += " where " + strWhere;
                    sql += ")A where rownumber > " + pageSize * (pageNumber - 1);

                    // Columns are mapped to bannerResult by name, so the alias goodName fills
                    // goodName, and bannerType is derived from type when it is read.
                    List<bannerResult> list = db.Database.SqlQuery<bannerResult>(sql, new SqlParameter("@title", title)).ToList();
                    //总数sql
                    string totleSql = "SELECT COUNT(*) FROM " + " Sys_Banner  b inner join Goods_Goods g on b.oId  = g.id where  " + strWhere;
                    // Both queries use the inner join, so a banner whose oId has no Goods_Goods
                    // row is left out of the rows and the total alike.
                    int count = db.Database.SqlQuery<int>(totleSql, new SqlParameter("@title", title)).FirstOrDefault();
                    //最后给出结果
                    string result = JsonConvert.SerializeObject(list);
                    // The reply is an object holding the total match count and the current page of
                    // rows.
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + result + "}");
                    //日志
                    SetLog.SetOperLog(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "轮播图页面", (int)OperLogTypeEnum.InquiryData);

                }
                catch (Exception e)
                {
                    // This is also reached when logging fails after the Write, for example when
                    // the Referer header is missing.
                    LogHelper.ErrorLog(this.GetType(), e);
                }
            }
            //删除
            if (act == "del")
            {
                // The status starts as OK and is replaced only on denial or exception. The finally
                // block copies the final pair into retMsg.
                ResultData retMsg = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();

                try
                {
                    // The banner is loaded before it is removed so the operation log can store
                    // what was deleted.
                    if (!isCheck || permission.buttonIds.Contains(((int)ButtonEnum.Delete).ToString()))
                    {
                        //获取客户端数据
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        //查询原有记录
                        Sys_Banner entity = Dao.GetById(id);
                        //删除数据
                        Dao.Delete(entity);


                        //日志
                        SetLog.SetOperLog(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "轮播图列表页面", (int)OperLogTypeEnum.DataDelete, entity);

                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.AuthorityLimit;
                        info = StatusCodeEnum.AuthorityLimit.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    // Errors from parsing id, deleting or logging land here. A logging error after
                    // Delete still reports ProcessingException, although the banner is already
                    // gone.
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
            //批量删除
            if (act == "delRange")
            {
                ResultData retMsg = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();

                try
                {
                    // Batch delete is gated by the same Delete button id as single delete.
                    if (!isCheck || permission.buttonIds.Contains(((int)ButtonEnum.Delete).ToString()))
                    {
                        //要删除的ids
                        string dataStr = context.Request.Form["data"];
                        // An empty data field skips everything and still reports OK, while an
                        // absent field throws on Split. Entries are trimmed and parsed again as
                        // ints, so " 4 ,9" becomes "4,9". Any entry that is not a number throws
                        // before the lookup or the delete runs.
                        if (dataStr != "")
                        {
                            //只保留数字id
                            dataStr = string.Join(",", dataStr.Split(',').Select(x => Convert.ToInt32(x.Trim())));
                            //要删除的sql
                            string sqlStr = "select * from Sys_Banner where id in (" + dataStr + ")";
                            //获取要删除的数据
                            List<Sys_Banner> liEntitys = db.Database.SqlQuery<Sys_Banner>(sqlStr).ToList();

                            //删除数据
                            Dao.DeleteRange(dataStr);

                            //日志
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "轮播图列表页面", (int)OperLogTypeEnum.DataBatchDelete, liEntity: liEntitys);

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
                    // Edit needs the Edit button id. The title is trimmed for the uniqueness
                    // check, but the property loop below writes the posted values untrimmed.
                    if (!isCheck || permission.buttonIds.Contains(((int)ButtonEnum.Edit).ToString()))
                    {
                        //检查输入框里的值是否重复
                        var input = new { title = context.Request.Form["title"].Trim() };
                        //获取客户端数据
                        int id = Convert.ToInt32(context.Request.Form["id"]);

                        //查询原有记录
                        Sys_Banner entity = Dao.GetById(id);
                        //拷贝实体
                        Sys_Banner backupEntity = BindHelper.CloneV2<Sys_Banner, Sys_Banner>.Trans(entity);
                        //检查是否有重复
                        Sys_Banner result = db.Sys_Banner.Where(b => b.title == input.title).FirstOrDefault();
                        // The title is accepted when no banner has it or when it is this banner's
                        // current title. Example: banner 4 titled Spring may resubmit Spring, but
                        // changing it to a title held by banner 9 returns AlreadyExists and saves
                        // nothing.
                        if (result == null || entity.title == input.title)
                        {
                            //遍历实体属性
                            Type model = typeof(Sys_Banner);
                            // Reflection walks all public Sys_Banner properties and copies every
                            // form field that has the same name and a non-empty value. Fields left
                            // blank keep the stored value, so the form cannot set a property to
                            // empty.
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
                                        // int and int? properties are parsed with Convert.ToInt32.
                                        // Text that does not parse throws, and the edit stops
                                        // before Update.
                                        pro.SetValue(entity, Convert.ToInt32(value));
                                    }
                                    else if (pro.PropertyType == typeof(decimal) || pro.PropertyType == typeof(decimal?))
                                    {
                                        pro.SetValue(entity, Convert.ToDecimal(value));
                                    }
                                    else
                                    {
                                        // Remaining properties get the posted string as it is,
                                        // which only suits string properties. Any other unhandled
                                        // type makes SetValue throw.
                                        pro.SetValue(entity, value);
                                    }
                                }
                            }
                            //修改实体
                            Dao.Update(entity);

                            //日志
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "轮播图列表页面", (int)OperLogTypeEnum.DataModify, entity, backupEntity);

                        }
                        else
                        {
                            // A duplicate title stops the edit and reports AlreadyExists with a
                            // fixed message.
                            statusCode = (int)StatusCodeEnum.AlreadyExists;
                            info = "标题已存在";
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
        }

        /// <summary>
        /// 轮播图查询结果内部类
        /// </summary>
        public class bannerResult : Sys_Banner
        {
            /// <summary>
            /// Filled from the goods title alias in the listing query.
            /// </summary>
            public string goodName { get; set; }
            public string bannerType
            {
                get
                {
                    string str = string.Empty;
                    // Returns the name of the Configure.bannerType member whose value equals type.
                    // The result is null when type is null or when no member has that value.
                    if (base.type != null)
                    {
                        str = Enum.GetName(typeof(Configure.bannerType), base.type);
                    }
                    else
                    {
                        str = null;
                    }
                    return str;
                }
                // The setter discards any assignment, so the value is always derived from type.
                set { }
            }
        }
        public bool IsReusable
        {
            get
            {
                // Returns false, so no instance is marked for reuse between requests.
                return false;
            }
        }
    }
}
