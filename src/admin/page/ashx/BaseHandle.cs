/*
 * Base for Ajax handlers. ProcessRequest looks up the admin for the session id, prepares operLog
 * with that id, then hands the request to AjaxProcess, which derived handlers override. CheckRole,
 * when a handler calls it, sets the permission field that its code then tests.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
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
            // Without a session id nothing is looked up, so AjaxProcess still runs but with
            // sessionModel and operLog left null.
            if (context.Session["id"] != null)
            {
                int id = Convert.ToInt32(context.Session["id"]);
                string sqlStr = " select a.id ,a.adminName,a.roleId from Sys_Admin a";
                sqlStr += " inner join Sys_Role r on a.roleId=r.id";
                sqlStr += " where a.id = @p0";
                sessionModel = db.Database.SqlQuery<Model.Models.SessionModel.SessionModel>(sqlStr, id).FirstOrDefault();
                this.operLog = new Model.Sys_OperLog();
                this.operLog.operatorId = sessionModel.id;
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
            if (flag)
            {
                pageId = HttpContext.Current.Request.Url.ToString().Split('/').Last().Split('?').First();
                // The handler file name gives the menu: "admin.ashx" maps to
                // "admin/admin_list.aspx".
                string menuUrl = pageId.Split('.').First() + "/" + pageId.Split('.').First() + "_list.aspx";
                menu = db.Sys_Menu.FirstOrDefault(m => m.menuUrl == menuUrl);
                string menuSn = menu == null ? "" : menu.menuSn;
                permission = db.Sys_Permission.FirstOrDefault(p => p.roleId == sessionModel.roleId && p.menuSn == menuSn);
                if (permission != null)
                {
                    // Both early returns only stop the method; the outcome reaches the caller
                    // through permission, which stays null when no row was found.
                    if (!permission.buttonIds.Contains(((int)OperatorType.View).ToString()))
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                // With checking off, permission lists every OperatorType value joined by commas,
                // as in BasePage.CheckRole.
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
        public virtual void AjaxProcess(HttpContext context)
        {

        }


        /// <summary>
        /// False makes ASP.NET create a new handler for each request, so instance fields such as
        /// sessionModel are not shared between requests.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
