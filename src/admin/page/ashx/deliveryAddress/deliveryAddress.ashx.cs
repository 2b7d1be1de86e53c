/*
 * Serves a paged list of delivery addresses as JSON for an admin grid, optionally filtered by
 * user. AjaxProcess calls CheckRole with isCheck set to false, then for act "getList" runs a
 * ROW_NUMBER paging query ordered by isDefault and a count query with the same filter. It writes
 * {"total":…,"rows":…}, where deliveryAddressResult adds a readable isDefault name to each row.
 * Errors are logged, and in that case nothing is written to the response.
 */
using Common;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace syvitia.admin.page.ashx.deliveryAddress
{
    /// <summary>
    /// deliveryAddress 的摘要说明
    /// </summary>
    public class deliveryAddress : BaseHandle
    {
        /// <summary>
        /// 添加操作命名规则<==>act+表名+字段名
        /// 比如:ListModel:goodsList
        ///    : 添加modelName==>elecanncheckerror
        ///    : 增modelNameAdd,删modelNameDel,改modelNameEdit,查modelNameList
        /// </summary>
        /// <param name="context"></param>
        private bool isCheck = false;
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<User_DeliveryAddress> modelDao = new BaseDao<User_DeliveryAddress>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            this.CheckRole(isCheck);

            if (act == "getList")
            {
                try
                {
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    // A missing or empty userId becomes 0, which means no user filter.
                    int userId =string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);

                    var sqlOrder = " order by isDefault ";
                     //拼接查询条件参数

                    var sqlWhere = "";
                    if (userId != 0)
                    {
                        // userId is an int, so only digits reach the SQL text.
                        sqlWhere += " and userId =" + "'" + userId + "'";
                    }

                    // Paging trace: pageNumber 3 and pageSize 10 give rownumber > 20 and TOP 10,
                    // which is rows 21–30; a missing pageNumber converts to 0, giving rownumber >
                    // -10, so the first page is returned.
                    var sql = "SELECT TOP " + pageSize + @" * FROM (SELECT ROW_NUMBER() " +
                          "OVER (" + sqlOrder + ") AS rownumber,* FROM [User_DeliveryAddress] where 1=1" +
                          sqlWhere + ") A where rownumber > " + pageSize * (pageNumber - 1) + "";
                    List<deliveryAddressResult> resultList = db.Database.SqlQuery<deliveryAddressResult>(sql).ToList();//数据库查询结果

                    var sqlCount = "SELECT COUNT(*) FROM  User_DeliveryAddress  where 1=1  " + sqlWhere + "";
                    // The count reuses the same filter, so total matches the rows the grid can
                    // page through.
                    int count = db.Database.SqlQuery<int>(sqlCount).FirstOrDefault();
                    string resultJson = JsonConvert.SerializeObject(resultList);
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + resultJson + "}");

                    // The logged page name is the last segment of the referrer without its query,
                    // so ".../addr.aspx?x=1" gives "addr.aspx"; a request without a Referer header
                    // throws here after the reply has already been written.
                    SetLog.SetOperLog<User_DeliveryAddress>(operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(), "收货地址页面", (int)LogsEnum.search, null, null);//写入日志

                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(GetType(), ex);//写入日志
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
        public class deliveryAddressResult : User_DeliveryAddress
        {
            /// <summary>
            /// isDefaultName
            /// </summary>
            [JsonProperty(PropertyName = "isDefaultName")]
            public string isDefaultName
            {
                get
                {
                    string name = string.Empty;
                    if (this.isDefault != null)
                    {
                        // Enum.GetName returns null when the stored value matches no member, so
                        // unknown codes serialize as null.
                        name = Enum.GetName(typeof(Configure.isDefault), this.isDefault);
                    }
                    else
                    {
                        name =null;
                    }
                    return name;
                }
                // The empty setter discards any assigned value, so the name is always worked out
                // from isDefault.
                set { }
            }
        }
    }
}
