/*
 * Base class for Ajax handlers. ProcessRequest loads the logged-in admin into sessionModel from
 * the session id, prepares operLog and then calls the virtual AjaxProcess, which derived handlers
 * override. Derived handlers call CheckRole either to fill permission or to end the request
 * through Deny with a JSON no-permission reply. IRequiresSessionState gives access to Session, and
 * because IsReusable returns false each request gets its own instance with its own fields.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using static Common.Define.Configure;

namespace syvitia.admin.page.ashx
{
    /// <summary>
    /// Ajax请求处理基类
    /// </summary>
    public class BaseHandle : IHttpHandler, IRequiresSessionState
    {
        protected syvitiaEntities db = new syvitiaEntities();
        protected Model.Models.SessionModel.SessionModel sessionModel = null;
        public Sys_Permission permission = null;
        protected Sys_OperLog operLog = null;
        /// <summary>
        /// ajax请求处理
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // Without a session id, sessionModel and operLog stay null and the case is only
            // logged; a later CheckRole call denies the request.
            if (context.Session["id"] != null)
            {
                int id = Convert.ToInt32(context.Session["id"]);
                string sqlStr = " select a.id ,a.adminName,a.roleId from Sys_Admin a";
                sqlStr += " inner join Sys_Role r on a.roleId=r.id";
                sqlStr += " where a.id = @p0";
                sessionModel = db.Database.SqlQuery<Model.Models.SessionModel.SessionModel>(sqlStr, id).FirstOrDefault();
                this.operLog = new Model.Sys_OperLog();
                // A missing admin gives operatorId 0 instead of throwing.
                this.operLog.operatorId = sessionModel == null ? 0 : sessionModel.id;
            }
            else
            {
                LogHelper.LogInfo(this.GetType(), "BaseHandle Session 为空！");
            }
            AjaxProcess(context);
        }
        public void CheckRole(bool flag = true)
        {

            string pageId;
            Sys_Menu menu;
            //未登录（或会话中的管理员已不存在）
            if (sessionModel == null)
            {
                // Deny ends the response, so the permission lookup below never runs with a null
                // sessionModel.
                Deny();
            }
            if (flag)
            {
                pageId = HttpContext.Current.Request.Url.ToString().Split('/').Last().Split('?').First();
                // Handlers map by the text before the first dot: "admin.ashx" gives
                // "admin/admin_list.aspx", the same menu key the admin pages use.
                string menuUrl = pageId.Split('.').First() + "/" + pageId.Split('.').First() + "_list.aspx";
                menu = db.Sys_Menu.FirstOrDefault(m => m.menuUrl == menuUrl);
                string menuSn = menu == null ? "" : menu.menuSn;
                permission = db.Sys_Permission.FirstOrDefault(p => p.roleId == sessionModel.roleId && p.menuSn == menuSn);
                if (permission != null)
                {
                    // Any Ajax call to a module needs only the View right.
                    if (!permission.buttonIds.Contains(((int)OperatorType.View).ToString()))
                    {
                        Deny();
                    }
                }
                else
                {
                    Deny();
                }
            }
            else
            {
                // Unchecked mode grants every OperatorType value, as in the page base class.
                permission = new Sys_Permission();
                string ids = "";
                foreach (var item in Enum.GetValues(typeof(OperatorType)))
                {
                    ids = ids + (int)item + ",";
                }
                ids = ids == "" ? "" : ids.Substring(0, ids.Length - 1);
                permission.buttonIds = ids;
            }
        }
        /// <summary>
        /// 无权限：答复“暂无权限”并结束请求
        /// </summary>
        private void Deny()
        {
            ResultData result = new ResultData();
            result.statusCode = (int)StatusCodeEnum.NoPermission;
            result.info = StatusCodeEnum.NoPermission.GetEnumText();
            HttpContext.Current.Response.Write(JsonConvert.SerializeObject(result));
            // Response.End stops the request, so code after a Deny call in the caller does not
            // run.
            HttpContext.Current.Response.End();
        }
        public virtual void AjaxProcess(HttpContext context)
        {

        }


        public bool IsReusable
        {
            get { return false; }
        }
    }
}
