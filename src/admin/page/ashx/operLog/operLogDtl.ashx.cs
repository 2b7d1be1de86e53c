/*
 * Returns the detail rows of operation logs for an admin grid as a JSON object with total and
 * rows, optionally limited to one parent log by operLogId. A page query and a COUNT query share
 * the same filter text, and the listing is recorded through SetLog after the response is written.
 * Rows are loaded through the Sys_OperLogDtl set itself, with no extra computed columns.
 */
using Common;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace syvitia.admin.page.ashx.operLog
{
    /// <summary>
    /// operLogDtl 的摘要说明
    /// </summary>
    public class operLogDtl : BaseHandle
    {
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_OperLogDtl> dao_operLogDtl = new BaseDao<Sys_OperLogDtl>();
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
                    // A missing, empty or zero operLogId means no filter, so detail rows of every
                    // log are listed.
                    int operLogId = string.IsNullOrEmpty(context.Request.Params["operLogId"]) ? 0 : Convert.ToInt32(context.Request.Params["operLogId"]);

                    string orderBy = " order by id desc";
                    
                    //1.构建where条件语句
                    string where = "";
                    // The filter starts with " and" because both queries below already contain
                    // "where 1=1"; no SQL parameters are needed, since the only value is an int
                    // formatted into the text.
                    if (operLogId != 0)
                    {
                        where += " and operLogId ='" + operLogId + "'";
                    }

                    //2.构建查询列表的sql 根据rownumber进行分页
                    string sql = "";
                    // Paging example: with pageSize 10 and pageNumber 2, rows are numbered by id
                    // descending, rownumber > 10 skips the first 10, and TOP 10 returns rows 11 to
                    // 20.
                    sql += "SELECT TOP " + pageSize + " * FROM (SELECT ROW_NUMBER() OVER ("+ orderBy + ") AS rownumber,* FROM [Sys_OperLogDtl] where 1=1" + where;
                    sql += ") A where rownumber > " + pageSize * (pageNumber - 1);
                    // Goes through the entity set's SqlQuery, so the results come back as
                    // Sys_OperLogDtl entities rather than a separate result class.
                    List<Sys_OperLogDtl> dataList = db.Sys_OperLogDtl.SqlQuery(sql).ToList();

                    //3.构建统计总数的sql
                    string sqlTotal = "SELECT COUNT(*) FROM [Sys_OperLogDtl] where 1=1 " + where ;
                    // Counts with the same filter but no paging, so total reflects every matching
                    // detail row.
                    int dataTotal = db.Database.SqlQuery<int>(sqlTotal).FirstOrDefault();

                    //4.序列化json数据
                    string dataResult = JsonConvert.SerializeObject(dataList);

                    //5.返回给前台页面数据
                    context.Response.Write("{\"total\":" + dataTotal + ",\"rows\":" + dataResult + "}");

                    //设置操作日志参数  
                    SetLog.SetOperLog<Sys_OperLogDtl>(operLog,
                        context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                        "操作日志详情页面",
                        (int)Configure.OperatorType.varied,
                        null,
                        null,
                        null
                        );
                }
                catch (Exception ex)
                {
                    // Errors are only logged; if the failure comes before the Write, the grid gets
                    // an empty response.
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
    }
}
