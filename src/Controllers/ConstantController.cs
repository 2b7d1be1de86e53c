/*
 * Returns fixed system constants, a technical provider name and a telephone, through two POST
 * endpoints that differ in shape. GetConstantList puts a hand-built JSON string into
 * ResultData.body. GetConstantList1 fills a typed ConstantResult. Neither touches the database.
 * Both follow the same pattern: the status starts as ACCESS, switches to ERROR with logging on an
 * exception, and is written in finally.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using syvitia.Models.QueryModel;
using syvitia.Models.ResultModel;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace syvitia.Controllers
{
    /// <summary>
    /// 系统常量
    /// </summary>
    public class ConstantController : ApiController
    {
        #region 查询系统常量

        /// <summary>
        /// 查询系统常量
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultData GetConstantList()
        {
            ResultData obj = new ResultData();
            int statusCode = (int)StatusCodeEnum.ACCESS;
            string info = StatusCodeEnum.ACCESS.GetEnumText();
            try
            {
                // The body is a literal JSON text, not an object. Telephone is unquoted here, so
                // it is a JSON number, while GetConstantList1 sends it as a string.
                obj.body = "{\"technical\":\"示例技术服务商\",\"telephone\":13000000000}";
               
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

        #region 查询系统常量
        /// <summary>
        /// 查询系统常量
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<ConstantResult> GetConstantList1()
        {
            ResultObj<ConstantResult> obj = new ResultObj<ConstantResult>();
            int statusCode = (int)StatusCodeEnum.ACCESS;
            string info = StatusCodeEnum.ACCESS.GetEnumText();
            try
            {
                //查询
                ConstantResult entity = new ConstantResult();
                entity.technical = "示例技术服务商";
                // Kept as a string, so callers of the two endpoints receive telephone in different
                // JSON types.
                entity.telephone = "13000000000";
                obj.body = entity;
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
