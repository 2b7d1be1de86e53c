/*
 * Returns a user's payment detail records from Pay_InOutDetail, filtered by the posted transaction
 * type and sorted newest first. After checking that the user exists in Sys_Users, it builds raw
 * SQL. For the recharge incoming and disbursement types it reads the table alone. For any other
 * type it also left-joins Pay_With on payOrderNO to add that record's state. Status and info start
 * at OK, become CheckUserFail or Error, and are copied into the result in a finally block.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Model;
using Common;
using Common.API;
using Common.Define;
using syvitia.Models.ResultModel;
using syvitia.Models.QueryModel;
using syvitia.Models;

namespace syvitia.Controllers
{
    /// <summary>
    /// 充值明细模块
    /// </summary>
    public class PayInOutDetailController : ApiController
    {
        private BaseDao<Pay_InOutDetail> baseDao = null;
        private syvitiaEntities db = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public PayInOutDetailController()
        {
            this.baseDao = new BaseDao<Pay_InOutDetail>();
            this.db = new syvitiaEntities();
        }

        #region 收支明细或充值明细
        /// <summary>
        /// 收支明细或充值明细
        /// </summary>
        [HttpPost]
        public ResultList<PayInOutDetailResult> GetPayInOutDetailList(PayInOutDetailQuery entity)
        {
            ResultList<PayInOutDetailResult> result = new ResultList<PayInOutDetailResult>();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();

            try
            {
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    string wherestr = "";
                    // The first two branches build the same query. Only the remaining types need
                    // the join.
                    if (entity.tranType == (int)PayTypeEnum.rechargeIncoming)
                    {
                        wherestr = "select * from Pay_InOutDetail";
                        wherestr += " where tranType = " + entity.tranType + " and userId=" + entity.userId;
                    }
                    else if (entity.tranType == (int)PayTypeEnum.rechargeDisbursement)
                    {
                        wherestr = "select * from Pay_InOutDetail";
                        wherestr += " where tranType = " + entity.tranType + " and userId=" + entity.userId;
                    }
                    else {
                        // The left join keeps detail rows that have no matching Pay_With record,
                        // and their state comes back null.
                        wherestr = "select p.*,b.state from Pay_InOutDetail p ";
                        wherestr += " left join Pay_With B on B.payOrderNO=p.payOrderNO ";
                        wherestr += " where tranType = " + entity.tranType + " and p.userId =" + entity.userId;
                    }

                    // This is appended after every branch, so all three queries sort by
                    // tranDateTime descending.
                    wherestr += " order by tranDateTime desc";

                    // Rows are mapped onto PayInOutDetailResult by column name, and state is
                    // filled only by the joined query.
                    var retList = db.Database.SqlQuery<PayInOutDetailResult>(wherestr).ToList();

                    result.body = retList;
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.CheckUserFail;
                    info = StatusCodeEnum.CheckUserFail.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.Error;
                info = StatusCodeEnum.Error.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                result.statusCode = statusCode;
                result.info = info;
            }

            return result;
        }
        #endregion
    }
}
