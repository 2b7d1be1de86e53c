/*
 * Base class for admin pages. Its constructor opens a syvitiaEntities context. During page Init it
 * loads the logged-in admin's id, name and role into sessionModel, and sends the browser to the
 * login page when no matching admin is found. Derived pages then call CheckRole, which uses
 * sessionModel.roleId and the requested URL to fill permission; pages test its comma-separated
 * buttonIds before adding or editing. operLog is created with the admin's id for later operation
 * logging, and two static helpers turn enums and data sources into drop-down items.
 */
using Common.Define;
using Model;
using Model.Models.SessionModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using static Common.Define.Configure;

namespace syvitia.admin
{
    /// <summary>
    /// 页面基类
    /// </summary>
    public class BasePage : Page
    {
        /// <summary>
        /// One data context per page instance, created in the constructor and used by the Init
        /// query and by CheckRole.
        /// </summary>
        protected syvitiaEntities db = null;
        protected SessionModel sessionModel = null;
        /// <summary>
        /// Stays null until CheckRole runs, so derived pages must call CheckRole before reading
        /// buttonIds.
        /// </summary>
        public Sys_Permission permission = null;
        /// <summary>
        /// Created at the end of PageBase_Init with operatorId set; derived pages pass it to the
        /// logging helper.
        /// </summary>
        protected Sys_OperLog operLog = null;

        public BasePage()
        {
            db = new syvitiaEntities();
        }
        protected override void OnInit(EventArgs e)
        {
            // The handler is attached before base.OnInit(e) because base.OnInit raises Init, so it
            // runs in this same phase, before derived Page_Load code uses sessionModel.
            this.Init += new EventHandler(this.PageBase_Init);
            base.OnInit(e);
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void PageBase_Init(object sender, EventArgs e)
        {
            sessionModel = new SessionModel();
            if (Session["id"] == null)
            {
                HttpCookie cookie = HttpContext.Current.Request.Cookies["id"];
                cookie = new HttpCookie("id");
                cookie["id"] = sessionModel.id.ToString();
                Response.Cookies.Add(cookie);
                if (cookie != null)
                {
                    int id = Convert.ToInt32(cookie["id"]);
                    string sqlStr = " select a.id ,a.adminName,a.roleId from Sys_Admin a";
                    sqlStr += " inner join Sys_Role r on a.roleId=r.id";
                    sqlStr += " where a.id = @p0";
                    // The id fills @p0; because of the inner join, an admin whose roleId has no
                    // Sys_Role row is not found and goes to login.
                    sessionModel = db.Database.SqlQuery<SessionModel>(sqlStr, id).FirstOrDefault();
                    if (sessionModel != null)
                    {
                        // Only this branch stores the loaded model in the session under
                        // "sessionModel".
                        Session["sessionModel"] = sessionModel;
                    }
                    else
                    {
                        Response.Redirect("/admin/page/login.aspx");
                    }
                }
                else
                {
                    Response.Redirect("/admin/page/login.aspx");
                }
            }
            else
            {
                // The session holds the admin id, and the admin is reloaded on every request, so a
                // deleted admin or a removed role goes to login.
                int id = Convert.ToInt32(Session["id"]);
                string sqlStr = " select a.id ,a.adminName,a.roleId from Sys_Admin a";
                sqlStr += " inner join Sys_Role r on a.roleId=r.id";
                sqlStr += " where a.id = @p0";
                sessionModel = db.Database.SqlQuery<SessionModel>(sqlStr, id).FirstOrDefault();
                if (sessionModel == null)
                {
                    Response.Redirect("/admin/page/login.aspx");
                }
            }
            operLog = new Sys_OperLog();
            // Response.Redirect with one argument ends the request, so this line is reached only
            // with a loaded sessionModel.
            operLog.operatorId = sessionModel.id;
        }

        /// <summary>
        /// 验证子页面权限
        /// </summary>
        public void CheckRole(bool flag = true)
        {
            // With flag true the permission row for the current page's module is looked up; with
            // false every operation is granted.
            if (flag)
            {
                // Takes the last URL segment without its query string, e.g.
                // ".../admin_edit.aspx?editId=3" gives "admin_edit.aspx".
                string pageId = HttpContext.Current.Request.Url.ToString().Split('/').Last().Split('?').First();
                // Maps any page of a module to that module's list page, which is the key stored in
                // Sys_Menu: "admin_edit.aspx" gives "admin/admin_list.aspx".
                string menuUrl = pageId.Split('_').First() + "/" + pageId.Split('_').First() + "_list.aspx";
                Sys_Menu menu = db.Sys_Menu.FirstOrDefault(m => m.menuUrl == menuUrl);
                // With no menu row menuSn is empty, so the lookup below matches only a permission
                // row with an empty menuSn.
                string menuSn = menu == null ? "" : menu.menuSn;
                permission = db.Sys_Permission.FirstOrDefault(p => p.roleId == sessionModel.roleId && p.menuSn == menuSn);
                if (permission != null)
                {
                    //编辑页面修改或添加权限控制  OperatorType.Edit
                    if (pageId.Split('_').Last() == "edit.aspx")
                    {
                        // An edit page serves both adding and editing, so either right is enough
                        // to open it; the submit handler then checks the specific right.
                        if (!permission.buttonIds.Contains(((int)OperatorType.Add).ToString()) && !permission.buttonIds.Contains(((int)OperatorType.Edit).ToString()))
                        {
                            Response.Redirect("/admin/page/login.aspx");
                        }
                    }
                    //列表页面访问权限控制  OperatorType.View
                    if (pageId.Split('_').Last() == "list.aspx")
                    {
                        // A list page needs the View right to be opened.
                        if (!permission.buttonIds.Contains(((int)OperatorType.View).ToString()))
                        {
                            Response.Redirect("/admin/page/login.aspx");
                        }
                    }
                }
                else
                {
                    //当前管理员没有该页面管理权限
                    Response.Redirect("/admin/page/login.aspx");
                }
            }
            else
            {
                // Unchecked mode builds a permission whose buttonIds lists every OperatorType
                // value, so later Contains tests on it pass.
                permission = new Sys_Permission();
                string ids = "";
                foreach (var item in Enum.GetValues(typeof(OperatorType)))
                {
                    ids = ids + (int)item + ",";
                }
                // Drops the trailing comma: for values 1, 2 and 3 the loop yields "1,2,3," and
                // this gives "1,2,3"; an enum with no members leaves an empty string.
                ids = ids == "" ? "" : ids.Substring(0, ids.Length - 1);
                permission.buttonIds = ids;
            }
        }

        /// <summary>
        /// 绑定枚举为下拉列表
        /// </summary>
        /// <param name="ddl"></param>
        /// <param name="dataTextField"></param>
        /// <param name="dataValueField"></param>
        /// <param name="chooseItem"></param>
        public static void ddlBind(DropDownList ddl, string dataTextField, string dataValueField, string chooseItem)
        {
            ddl.DataTextField = dataTextField;
            ddl.DataValueField = dataValueField;
            // The caller must set ddl.DataSource first; the placeholder is inserted after DataBind
            // so the bound items do not replace it.
            ddl.DataBind();
            if (chooseItem != "")
            {
                if (chooseItem.Equals(ChooseItem.请选择))
                {
                    chooseItem = "请选择";
                }
                if (chooseItem.Equals(ChooseItem.不限))
                {
                    chooseItem = "不限";
                }
                // Any non-empty text is wrapped, e.g. "请选择" becomes "--请选择--", and is added as the
                // first item with value "0"; an empty chooseItem adds nothing.
                chooseItem = "--" + chooseItem + "--";
                ListItem item = new ListItem(chooseItem, "0");
                ddl.Items.Insert(0, item);
            }
        }

        /// <summary>
        /// 枚举绑定Ilist
        /// </summary>
        /// <returns></returns>
        public static IList ListTypeForEnum<T>()
        {
            ArrayList list = new ArrayList();
            //遍历枚举的所有成员，以名称和整数值生成列表项
            foreach (int item in Enum.GetValues(typeof(T)))
            {
                ListItem _item = new ListItem(Enum.GetName(typeof(T), item), item.ToString());
                list.Add(_item);
            }
            return list;
        }
    }
}
