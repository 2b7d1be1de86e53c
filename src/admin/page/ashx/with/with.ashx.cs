/*
 * Handles the admin screen for Pay_With requests, with the act parameter choosing a paged list, an
 * approval or a rejection. The list path builds one WHERE clause from state and a date range. It
 * runs that clause through a ROW_NUMBER page query and a COUNT query and writes both out as JSON.
 * Approval and rejection load the request, its Sys_Users row and the Pay_InOutDetail row that
 * shares its payOrderNO. They act only while the state is withState.审核中 and then update all three
 * rows through BaseDao. A rejection also credits the amount back to the user's balance.
 */
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace syvitia.admin.page.ashx.@with
{
    public class @with : BaseHandle
    {
        /// <summary>
        /// Row shape for the list query: the Pay_With columns plus name, which is filled from the
        /// u.name column of the Sys_Users join.
        /// </summary>
        public class withResult : Pay_With
        {
            public string name { get; set; }
            /// <summary>
            /// Derived for the JSON output as the withState member name for the stored number, or
            /// null when state is null; a number with no matching member also gives null. The empty
            /// setter drops any value written to it.
            /// </summary>
            public string stateName
            {
                get
                {
                    string retStr = string.Empty;
                    if (state.HasValue)
                    {
                        retStr = Enum.GetName(typeof(Common.Define.Configure.withState), state);
                    }
                    else
                    {
                        retStr = null;
                    }
                    return retStr;
                }
                set
                {
                }
            }
        }

        /// <summary>
        /// Each act is tested by its own if, so an act that matches none of them writes no response
        /// body.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            Common.BaseDao<Pay_With> baseDao = new Common.BaseDao<Pay_With>();
            Common.BaseDao<Sys_Users> baseDao_Users = new Common.BaseDao<Sys_Users>();
            Common.BaseDao<Pay_InOutDetail> baseDao_InOut = new Common.BaseDao<Pay_InOutDetail>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            Pay_With with = null;

            #region 检验权限
            // Runs before the act is read, so all three acts go through the role check first.
            CheckRole(true);
            #endregion

            #region 菜单-列表页面
            if (act == "getList")
            {
                try
                {
                    #region 
                    // pageNumber counts from 1, and a missing value converts to 0. With pageSize
                    // 10 and pageNumber 3, the outer query keeps rows whose rownumber is above 20,
                    // and TOP 10 keeps rows 21 to 30.
                    int pageNum = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    // A missing or empty state becomes 0, which adds no state condition.
                    int state = string.IsNullOrEmpty(context.Request.Params["state"]) ? 0 : Convert.ToInt32(context.Request.Params["state"]);
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];
                    string strWhere = "1=1";
                    if (state != 0)
                    {
                        strWhere += " and p.state ='" + state + "'";
                    }
                    // Only an empty string skips the start filter, an empty or missing end skips the
                    // end filter. The checks must stay the same as in DateParams, so each
                    // @start/@end named in the SQL has a matching parameter.
                    if (start != "")
                    {
                        strWhere += " and p.withDateTime >= @start";
                    }
                    if (!string.IsNullOrEmpty(end))
                    {
                        strWhere += " and p.withDateTime <= @end";
                    }

                    // The inner query numbers the filtered rows newest id first, and the outer TOP
                    // cuts one page after the offset.
                    string sql = "";
                    //SELECT TOP 页大小 * FROM (SELECT ROW_NUMBER() OVER (ORDER BY id) AS rownumber, * FROM tablename WHERE (id &gt; 页大小*页数)) temp_row    
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY p.Id desc ) AS rownumber, p.id,p.userId,u.name,p.amt,p.withDateTime,p.state,p.checkDateTime,p.checkUserId,p.remark ";
                    sql += " FROM Pay_With p inner join Sys_Users u on p.userId  = u.id";
                    sql += " where " + strWhere;
                    sql += ")A where rownumber > " + pageSize * (pageNum - 1);

                    // A fresh parameter array is built for each query, because ADO.NET throws when
                    // SqlParameter objects already attached to one command are added to another.
                    List<withResult> withs = db.Database.SqlQuery<withResult>(sql, DateParams(start, end)).ToList();
                    // Uses the same join and strWhere as the page query, so total counts all
                    // filtered rows and not just one page.
                    string sqlCount = "SELECT COUNT(*) FROM  Pay_With p inner join Sys_Users u on p.userId  = u.id   where  " + strWhere;

                    int count = db.Database.SqlQuery<int>(sqlCount, DateParams(start, end)).FirstOrDefault();
                    string jsonCate = JsonConvert.SerializeObject(withs);
                    // The reply is assembled by hand as an object with total and rows.
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + jsonCate + "}");
                    // The page name logged is the referrer's last path segment with the query cut
                    // off, so a/b/list.aspx?p=1 gives list.aspx. With no Referer header,
                    // UrlReferrer is null and the exception goes to the catch after the rows are
                    // already written.
                    SetLog.SetOperLog<Pay_With>(this.operLog, context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                    "提现列表页面", (int)OperNameEnum.page_search, null, null, null);
                    #endregion
                }
                catch (Exception ex)
                {
                    // List errors are only logged, and nothing further is written to the client.
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
            }
            #endregion

            #region 菜单-成功
            // The request is read twice: once through db for userId and payOrderNO, and once
            // through baseDao for the copy that is saved.
            if (act == "success")
            {
                try
                {
                    int id = Convert.ToInt32(context.Request.Form["id"]);
                    var withs = db.Pay_With.FirstOrDefault(b => b.id == id);
                    // For an unknown id withs is null, so this throws before the state check and
                    // the catch writes error.
                    int userId = Convert.ToInt32(withs.userId);
                    var withUser = db.Sys_Users.FirstOrDefault(c => c.id == userId);
                    var admin = db.Sys_Admin.FirstOrDefault(a => a.id == sessionModel.id);

                    // The ledger row matched by payOrderNO is rewritten in place, so that row
                    // carries the request's outcome.
                    var inoutModel = db.Pay_InOutDetail.FirstOrDefault(n => n.payOrderNO == withs.payOrderNO);

                    string checkUser = admin.adminName;
                    with = baseDao.GetById(id);
                    // Only a request still under review is decided.
                    if (with != null && with.state == (int)Common.Define.Configure.withState.审核中)
                    {
                        // One timestamp string goes into both the request and the ledger row, so
                        // both record the same decision time.
                        string checkDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        with.state = (int)Common.Define.Configure.withState.提现成功;
                        with.checkDateTime = checkDateTime;
                        with.checkUserId = checkUser;

                        inoutModel.userId = userId;
                        inoutModel.description = "提现成功";
                        inoutModel.payPath = (int)Pay_InOutDetail.PayPath.免费;
                        inoutModel.tranType = (int)Pay_InOutDetail.TranType.提现;
                        // The negative amount is made by putting a minus sign in front of amt's
                        // text, so 50.00 becomes -50.00. This relies on amt being non-negative.
                        inoutModel.amount = Convert.ToDecimal("-" + withs.amt);
                        inoutModel.tranDateTime = checkDateTime;

                        bool blUpdateWith = baseDao.Update(with);
                        bool blUpdateUser = baseDao_Users.Update(withUser);
                        bool blAddInOut = baseDao_InOut.Update(inoutModel);

                        // Only the ledger update's result decides the reply, and the other two
                        // results go unchecked. When it returns false, or the state was not 审核中,
                        // the response stays empty.
                        if (blAddInOut)
                        {
                            context.Response.Write("success");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);
                    context.Response.Write("error");
                }
            }
            #endregion

            #region 菜单-驳回
            // Rejection follows the same steps as approval, but refunds amt to the user and stores
            // a positive ledger amount.
            if (act == "finish")
            {
                try
                {
                    string checkDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    int id = Convert.ToInt32(context.Request.Form["id"]);
                    var admin = db.Sys_Admin.FirstOrDefault(a => a.id == sessionModel.id);
                    string checkUser = admin.adminName;
                    with = baseDao.GetById(id);
                    // with is used here before the null check below, so an unknown id throws and
                    // the catch writes error.
                    int userId = Convert.ToInt32(with.userId);
                    var withUser = db.Sys_Users.FirstOrDefault(c => c.id == userId);

                    var InOutUpdate = db.Pay_InOutDetail.FirstOrDefault(n => n.payOrderNO == with.payOrderNO);

                    // Only a request still under review is decided, so the amount goes back once.
                    if (with != null && with.state == (int)Common.Define.Configure.withState.审核中)
                    {
                        with.state = (int)Common.Define.Configure.withState.驳回申请;
                        with.checkDateTime = checkDateTime;
                        with.checkUserId = checkUser;
                        // The refund is the only change made to the user row, and
                        // baseDao_Users.Update saves it below.
                        withUser.balance = withUser.balance + with.amt;

                        InOutUpdate.userId = userId;
                        InOutUpdate.description = "提现驳回";
                        InOutUpdate.payPath = (int)Pay_InOutDetail.PayPath.免费;
                        InOutUpdate.tranType = (int)Pay_InOutDetail.TranType.提现;
                        // Stored positive here, unlike the negated amount written on approval.
                        InOutUpdate.amount = with.amt;
                        InOutUpdate.tranDateTime = checkDateTime;

                        bool blUpdateWith = baseDao.Update(with);
                        bool blUpdateUser = baseDao_Users.Update(withUser);
                        bool blUpdateInOut = baseDao_InOut.Update(InOutUpdate);
                        if (blUpdateInOut)
                        {
                            context.Response.Write("success");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);
                    context.Response.Write("error");
                }
            }
            #endregion
        }

        /// <summary>
        /// 日期条件参数
        /// </summary>
        private static object[] DateParams(string start, string end)
        {
            // Builds values for the @start and @end placeholders that getList adds. Its conditions
            // mirror getList exactly, so each placeholder gets exactly one parameter. A null start
            // passes the check and is sent as an empty string.
            List<object> sqlParams = new List<object>();
            if (start != "")
            {
                sqlParams.Add(new SqlParameter("@start", start ?? ""));
            }
            if (!string.IsNullOrEmpty(end))
            {
                // end is widened to the last second of that day, so d becomes "d 23:59:59" and
                // rows from the whole end day are included.
                sqlParams.Add(new SqlParameter("@end", end + " 23:59:59"));
            }
            return sqlParams.ToArray();
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
