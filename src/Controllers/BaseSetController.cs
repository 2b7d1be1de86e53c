/*
 * Serves the single base-settings row to clients through one POST endpoint, wrapped in a ResultObj
 * with a status code and info text. Each controller instance builds its own data-access object and
 * entity context. GetBaseSetList reads through the context with raw SQL. Any exception switches
 * the status to ERROR and is logged, and the finally block copies the status into the response on
 * both paths.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using syvitia.Models.QueryModel;
using syvitia.Models.ResultModel;
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace syvitia.Controllers
{
    /// <summary>
    /// 基础设置
    /// </summary>
    public class BaseSetController : ApiController
    {
        /// <summary>
        /// 业务表（数据操作类）
        /// </summary>
        BaseDao<Sys_BaseSet> baseDao = null;
        syvitiaEntities db = null;
        public BaseSetController()
        {
            baseDao = new BaseDao<Sys_BaseSet>();
            db = new syvitiaEntities();
        }


        #region 查询基础设置
        /// <summary>
        /// 查询基础设置
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<Sys_BaseSet> GetBaseSetList()
        {
            ResultObj<Sys_BaseSet> obj = new ResultObj<Sys_BaseSet>();
            int statusCode = (int)StatusCodeEnum.ACCESS;
            string info = StatusCodeEnum.ACCESS.GetEnumText();
            try
            {
                //查询
                string sql = "select top 1 * from Sys_BaseSet";
                // The query has "top 1" without ORDER BY, so the database picks the row if the
                // table holds several; FirstOrDefault yields null on an empty table.
                Sys_BaseSet entity = db.Database.SqlQuery<Sys_BaseSet>(sql).FirstOrDefault();
                // An empty table leaves body as constructed while the status stays ACCESS, so
                // callers see success with no settings.
                if (entity != null)
                {
                    obj.body = entity;
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.ERROR;
                info = StatusCodeEnum.ERROR.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                obj.statusCode = statusCode;
                obj.info = info;
            }
            return obj;
        }
        #endregion
    }
}
