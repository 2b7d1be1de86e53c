/*
 * Serves the goods admin page's AJAX calls, choosing an action from the act parameter after
 * CheckRole is called with isCheck. getList builds a paged ROW_NUMBER query over Goods_Goods with
 * optional title, goodsType and isShelves filters, and returns the total plus the rows as JSON.
 * del, delRange and edit change records through BaseDao only when permission lists the matching
 * button id, or when isCheck is false, and they always answer with a serialized ResultData.
 * Operation logs go through SetLog, naming the page by the referrer's file name. goodsResult adds
 * enum-name properties to the rows that getList returns.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;

namespace syvitia.admin.page.ashx.goods
{
    /// <summary>
    /// goods 的摘要说明
    /// </summary>
    public class goods : BaseHandle
    {

        /// <summary>
        /// 添加操作命名规则<==>act+表名+字段名
        /// 比如:ListModel:goodsList
        ///    : 添加modelName==>elecanncheckerror
        ///    : 增modelNameAdd,删modelNameDel,改modelNameEdit,查modelNameList
        /// </summary>
        /// <param name="context"></param>
        private bool isCheck = true;
        /// <summary>
        /// act is compared against distinct literals, so one request runs at most one branch; an
        /// unknown act writes nothing.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            // Deletes and updates go through this DAO, while the list queries, the row read in
            // delRange and the title lookup in edit use db directly.
            BaseDao<Goods_Goods> modelDao = new BaseDao<Goods_Goods>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            this.CheckRole(isCheck);

            if (act == "getList")
            {
                try
                {
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string sortName = context.Request.Params["sortName"];  //取前台传过来的值
                    string sortOrder = context.Request.Params["sortOrder"];  //取前台传过来的值
                    // Trim throws when title is absent, which falls into the catch and leaves the
                    // response empty. Callers must send title even when it is blank.
                    string title = context.Request.Params["title"].Trim();
                    // An empty or missing filter becomes 0, and 0 means the filter is not applied
                    // below.
                    int goodsType = string.IsNullOrEmpty(context.Request.Params["goodsType"]) ? 0 : Convert.ToInt32(context.Request.Params["goodsType"]);
                    int isShelves = string.IsNullOrEmpty(context.Request.Params["isShelves"]) ? 0 : Convert.ToInt32(context.Request.Params["isShelves"]);

                    // sortName and sortOrder are pasted into the SQL text. sortName is therefore
                    // limited to word characters, falling back to Id, and sortOrder to asc or desc
                    // in any case, falling back to empty, which SQL treats as ascending.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^\w+$"))
                    {
                        sortName = "Id";
                    }
                    if (sortOrder == null || (!sortOrder.Equals("asc", StringComparison.OrdinalIgnoreCase) && !sortOrder.Equals("desc", StringComparison.OrdinalIgnoreCase)))
                    {
                        sortOrder = "";
                    }

                    var sqlWhere = "";
                    //拼接查询条件参数

                    if (title != "")
                    {
                        // Title is the only value bound as a parameter; goodsType and isShelves
                        // are already ints, so concatenating them adds only an integer.
                        sqlWhere += " and title like @title";
                    }
                    if (goodsType != 0)
                    {
                        sqlWhere += " and goodsType =" + goodsType;
                    }
                    if (isShelves != 0)
                    {
                        sqlWhere += " and isShelves =" + isShelves;
                    }
                    // pageNumber 3 with pageSize 10 keeps rows with rownumber > 10*(3-1) = 20 and
                    // takes TOP 10, which is rows 21 to 30 of the sorted set. A missing pageNumber
                    // becomes 0, giving rownumber > -10 and so the first page.
                    var sql = "SELECT TOP " + pageSize + @" * FROM (SELECT ROW_NUMBER() " +
                          "OVER (ORDER BY " + (string.IsNullOrEmpty(sortName) ? "Id" : sortName) + " " + sortOrder + ") AS rownumber,* FROM [Goods_Goods] where 1=1" +
                          sqlWhere + ") A where rownumber > " + (pageSize * (pageNumber - 1));
                    // @title is passed even when its clause was not added; the value wraps the
                    // text in % for a contains match.
                    List<goodsResult> resultList = db.Database.SqlQuery<goodsResult>(sql, new SqlParameter("@title", "%" + title + "%")).ToList();//数据库查询结果

                    // The count uses the same filters without paging, so total covers the matching
                    // rows across all pages.
                    var sqlCount = "SELECT COUNT(*) FROM  Goods_Goods  where  1=1 " + sqlWhere + "";
                    // A new SqlParameter is built for this query, because one instance cannot be
                    // attached to two commands.
                    int count = db.Database.SqlQuery<int>(sqlCount, new SqlParameter("@title", "%" + title + "%")).FirstOrDefault();
                    string resultJson = JsonConvert.SerializeObject(resultList);
                    // The {total, rows} object is assembled by hand around the serialized list.
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + resultJson + "}");
                    // The page is named by the last segment of the referrer path with its query
                    // cut off, so .../goodsList.aspx?x=1 gives goodsList.aspx.
                    SetLog.SetOperLog<Goods_Goods>(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "商品页面", (int)LogsEnum.search, null, null);//写入日志

                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(GetType(), ex);//写入日志
                }
            }


            if (act == "del")
            //自己表的删除
            //添加多表删除直接往下加即可
            {
                ResultData resultData = new ResultData();
                resultData.statusCode = (int)StatusCodeEnum.Success;
                resultData.info = (StatusCodeEnum.Success).GetEnumText();
                try
                {

                    // With isCheck on, the delete button id must appear in permission.buttonIds;
                    // with isCheck off, every caller passes.
                    if ((isCheck && permission != null && permission.buttonIds.Contains(((int)operwebEnum.delete).ToString())) || !isCheck)
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);        //获取要保存的值
                        var oldModel = modelDao.GetById(id);
                        // The loaded entity is deleted and also passed to the log as the old
                        // value.
                        modelDao.Delete(oldModel);  //删除实体
                        SetLog.SetOperLog<Goods_Goods>(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "商品列表页面", (int)LogsEnum.delete, oldModel, null);//写入日志
                    }
                    else
                    {
                        resultData.statusCode = (int)StatusCodeEnum.NoPermission;
                        resultData.info = ((StatusCodeEnum.NoPermission).GetEnumText());
                    }
                }
                catch (Exception ex)
                {
                    resultData.statusCode = (int)StatusCodeEnum.ERROR;
                    resultData.info = ((StatusCodeEnum.ERROR).GetEnumText());
                    LogHelper.ErrorLog(GetType(), ex);//写入日志
                }
                finally
                {
                    // finally writes the reply in every case, so the client always gets a
                    // ResultData, which starts as Success.
                    context.Response.Write(JsonConvert.SerializeObject(resultData));
                }
            }

            if (act == "delRange")
            //批量删除
            {
                ResultData resultData = new ResultData();
                resultData.statusCode = (int)StatusCodeEnum.Success;
                resultData.info = (StatusCodeEnum.Success).GetEnumText();
                try
                {
                    if ((isCheck && permission != null && permission.buttonIds.Contains(((int)operwebEnum.delete).ToString())) || !isCheck)
                    {
                        string ids = context.Request.Form["data"];        //获取要保存的值
                        // An empty data value deletes nothing and still reports Success. A missing
                        // one is null, fails at Split and reports ERROR.
                        if (ids != "")
                        {
                            // Every part must parse as an int, or the request reports ERROR before
                            // anything is deleted. Re-joining the parsed numbers leaves only
                            // integers and commas for the IN list, so "3, 5" becomes "3,5".
                            ids = string.Join(",", ids.Split(',').Select(part => int.Parse(part)));
                            var query = "select * from Goods_Goods where id in (" + ids + ")";
                            // Rows are read before DeleteRange so that the log can record what was
                            // removed.
                            List<Goods_Goods> oldJson = db.Database.SqlQuery<Goods_Goods>(query).ToList();
                            modelDao.DeleteRange(ids);
                            SetLog.SetOperLog<Goods_Goods>(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "商品列表页面", (int)LogsEnum.deleteRange, null, null, oldJson);//写入日志
                        }
                    }
                    else
                    {
                        resultData.statusCode = (int)StatusCodeEnum.NoPermission;
                        resultData.info = ((StatusCodeEnum.NoPermission).GetEnumText());
                    }
                }
                catch (Exception ex)
                {
                    resultData.statusCode = (int)StatusCodeEnum.ERROR;
                    resultData.info = ((StatusCodeEnum.ERROR).GetEnumText());
                    LogHelper.ErrorLog(GetType(), ex);//写入日志
                }
                finally
                {
                    context.Response.Write(JsonConvert.SerializeObject(resultData));
                }
            }

            if (act == "edit")
            //修改接口
            {
                ResultData resultData = new ResultData();
                resultData.statusCode = (int)StatusCodeEnum.Success;
                resultData.info = (StatusCodeEnum.Success).GetEnumText();
                try
                {
                    if ((isCheck && permission != null && permission.buttonIds.Contains(((int)operwebEnum.update).ToString())) || !isCheck)
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);        //获取要保存的值
                        // title is required for edit; its trimmed value drives the duplicate
                        // check.
                        string newTitle = context.Request.Form["title"].Trim();//标题查重
                        var oldModel = modelDao.GetById(id);

                        // A snapshot taken before the form values are applied, so the log gets
                        // both the before and after copies.
                        var oldJson = BindHelper.CloneV2<Goods_Goods, Goods_Goods>.Trans(oldModel);//复制出一个源data
                        var sameTitleGoods = db.Goods_Goods.FirstOrDefault(g => g.title == newTitle);//查询当前数据库里要编辑的title是否存在

                        // The title is accepted if no goods item has it or the edited record
                        // already has it. Example: record 7 is titled A and record 9 is titled B.
                        // Renaming 7 to B finds record 9 and fails with AlreadyExists, while
                        // keeping 7 as A passes.
                        if ((sameTitleGoods == null) || ((oldModel.title == newTitle)))//不存在或相同
                        {

                            Type model = typeof(Goods_Goods);
                            PropertyInfo[] pros = model.GetProperties();
                            // Each public property whose name appears in the form with a non-empty
                            // value is overwritten. Empty or absent fields keep their old value,
                            // so a field cannot be cleared to empty this way.
                            foreach (PropertyInfo item in pros)
                            {
                                string name = item.Name;
                                var value = context.Request.Form[name];        //获取要保存的值
                                if (value != null && value.ToString() != "")
                                {
                                    // int and decimal values, nullable or not, are converted. Any
                                    // other property receives the raw string, so SetValue succeeds
                                    // only where a string is accepted and otherwise throws into
                                    // the ERROR reply.
                                    if (item.PropertyType == typeof(int) || item.PropertyType == typeof(int?))
                                    {
                                        item.SetValue(oldModel, Convert.ToInt32(value));
                                    }
                                    else if (item.PropertyType == typeof(decimal) || item.PropertyType == typeof(decimal?))
                                    {
                                        item.SetValue(oldModel, Convert.ToDecimal(value));
                                    }
                                    else
                                    {
                                        item.SetValue(oldModel, value);
                                    }
                                }

                            }
                          
                            // oldModel is saved with the form values applied.
                            modelDao.Update(oldModel);
                            SetLog.SetOperLog<Goods_Goods>(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "商品列表页面", (int)LogsEnum.update, oldModel, oldJson, null);//写入日志
                        }
                        else
                        {
                            resultData.statusCode = (int)StatusCodeEnum.AlreadyExists;
                            resultData.info = ("商品已存在");
                        }
                    }
                    else
                    {
                        resultData.statusCode = (int)StatusCodeEnum.NoPermission;
                        resultData.info = ((StatusCodeEnum.NoPermission).GetEnumText());
                    }

                }
                catch (Exception ex)
                {
                    resultData.statusCode = (int)StatusCodeEnum.ERROR;
                    resultData.info = ((StatusCodeEnum.ERROR).GetEnumText());
                    LogHelper.ErrorLog(GetType(), ex);//写入日志
                }
                finally
                {
                    context.Response.Write(JsonConvert.SerializeObject(resultData));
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
        /// 扩展列表model字段,可与当前表字段同名，重载比如：public new debrisJoin.debrisCodeResult  a ;
        /// 复写一些最重要的接口
        /// 1增加到数据库结果集debrisResult
        /// 
        /// 1展示（列表）
        /// 2保存接口
        /// 3编辑接口
        /// 
        /// 会影响的功能：Excel导出
        /// </summary>
        public class goodsResult : Model.Goods_Goods
        {
            /// <summary>
            /// goodsTypeName
            /// </summary>
            [JsonProperty(PropertyName = "goodsTypeName")]
            public string goodsTypeName
            {
                // Enum.GetName gives the name of the Configure.goodsType member with this value,
                // or null when none matches; a null goodsType also gives null.
                get
                {
                    string name = string.Empty;
                    if (this.goodsType != null)
                    {
                        name = Enum.GetName(typeof(Configure.goodsType), this.goodsType);
                    }
                    else
                    {
                        name = null;
                    }
                    return name;
                }
                // The empty setter discards any assigned value, so the name always comes from
                // goodsType.
                set { }
            }
            /// <summary>
            /// isShelvesName-1
            /// </summary>
            [JsonProperty(PropertyName = "isShelvesName")]
            public string isShelvesName
            {
                get
                {
                    string name = string.Empty;
                    if (this.isShelves != null)
                    {
                        // Uses the same rule as goodsTypeName, here against Configure.shelves for
                        // isShelves.
                        name = Enum.GetName(typeof(Configure.shelves), this.isShelves);
                    }
                    else
                    {
                        name = null;
                    }
                    return name;
                }
                set { }
            }
            /// <summary>
            /// saleTypeName
            /// </summary>
            [JsonProperty(PropertyName = "saleTypeName")]
            public string saleTypeName
            {
                get
                {
                    string name = string.Empty;
                    if (this.saleType != null)
                    {
                        // Uses the same rule against Configure.saleType for saleType.
                        name = Enum.GetName(typeof(Configure.saleType), this.saleType);
                    }
                    else
                    {
                        name = null;
                    }
                    return name;
                }
                set { }
            }
        }
    }
}
