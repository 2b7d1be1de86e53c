/*
 * Creates or edits one menu record from an admin form. Page_Load checks the role and reads editId
 * from the query string, where 0 means a new menu. On the first request, Bind fills the parent
 * dropdown with top-level menus and, when editing, copies the stored record into the controls.
 * btnSubmit_Click checks the insert or update right, copies the form into the entity through
 * SetValue, saves it, writes an operation log and redirects to the list. getCheckbox builds
 * checkbox HTML for each operator type, ticking those listed in the menu's comma-separated
 * buttonIds.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace syvitia.admin.page.menu
{
    /// <summary>
    /// 菜单编辑设置
    /// </summary>
    public partial class menu_edit : BasePage
    {
        #region 声明
        private BaseDao<Sys_Menu> baseDao = new BaseDao<Sys_Menu>();
        private int editId = 0;
        /// <summary>
        /// When true, CheckRole enforces the role and the save handler checks the current user's
        /// button rights; when false, the `!isCheck ||` guards let every save through.
        /// </summary>
        private bool isCheck = true;
        #endregion

        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            ////权限验证
            CheckRole(isCheck);

            // A missing or empty editId gives 0 (add mode); a non-numeric value makes
            // Convert.ToInt32 throw here, outside any try block.
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);

            // Binding only on the first request keeps the values the user typed, which ViewState
            // restores on postback, so btnSubmit_Click reads them instead of rebound defaults.
            if (!IsPostBack)
            {
                Bind();
                getCheckbox();
            }

        }

        #region 外部调用

        #endregion

        #region 内部私有方法

        /// <summary>
        /// 绑定
        /// </summary>
        void Bind()
        {
            try
            {
                // Only rows whose parentSn is null are offered, so this page can attach a menu
                // only under a top-level one.
                var nlist = baseDao.GetListBySql("select * from Sys_Menu where parentSn is null");
                ddlParentSn.DataSource = nlist;
                ddlBind(ddlParentSn, "menuName", "menuSn", Configure.ChooseItem.None.ToString());

                if (editId != 0)
                {
                    //菜单数据
                    Sys_Menu menu = baseDao.GetById(editId);
                    BindHelper.EntityBindingToControls(menu, this.Page.Controls);
                }
             }
            catch (Exception ex)
            {
                // Errors are logged and shown as an alert instead of rethrown, so the page still
                // renders with whatever was bound.
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        /// <summary>
        /// 保存按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Sys_Menu menu = null;
                bool isSuccess = true;

                if (editId == 0)
                {
                    //添加权限
                    if (!isCheck || permission.buttonIds.Contains(((int)Configure.OperatorType.插入).ToString()))
                    {
                        menu = new Sys_Menu();
                        SetValue(menu);
                        isSuccess = baseDao.Insert(menu);
                        if (isSuccess)
                        {
                            // The page name comes from the URL: for
                            // ".../menu/menu_edit.aspx?editId=5", the last '/' segment is
                            // "menu_edit.aspx?editId=5" and the text before '?' is
                            // "menu_edit.aspx".
                            SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "菜单编辑页面", (int)Configure.OperatorType.插入, menu, null, null);
                            string queryString = System.Web.HttpContext.Current.Request.Url.Query;
                            // The original query string is passed on to the list page. Passing
                            // false stops Redirect from aborting the thread, so no
                            // ThreadAbortException reaches the catch below.
                            Response.Redirect("menu_list.aspx" + queryString, false);
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "添加失败！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.NO_RIGHTS));
                    }
                }
                else
                {
                    //修改权限
                    if (!isCheck || permission.buttonIds.Contains(((int)Configure.OperatorType.修改).ToString()))
                    {
                        menu = baseDao.GetById(editId);
                        // If no menu has this id, nothing is saved and no message is shown.
                        if (menu != null)
                        {
                            // A copy is taken before SetValue changes the entity, so the log
                            // receives both the old and the new values.
                            Sys_Menu oldmenu = BindHelper.CloneV2<Sys_Menu, Sys_Menu>.Trans(menu);
                            SetValue(menu);
                            isSuccess = baseDao.Update(menu);
                            if (isSuccess)
                            {
                                SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "菜单编辑页面", (int)Configure.OperatorType.修改, menu, oldmenu, null);
                                string queryString = System.Web.HttpContext.Current.Request.Url.Query;
                                Response.Redirect("menu_list.aspx" + queryString, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.NO_RIGHTS));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="menu"></param>
        void SetValue(Sys_Menu menu)
        {
            // An existing menuSn is kept on update; only a new menu gets a fresh GUID. Permission
            // rows refer to menus by this key.
            menu.menuSn = menu.menuSn ?? Guid.NewGuid().ToString();
            menu.parentSn = ddlParentSn.SelectedValue == "0" ? null : ddlParentSn.SelectedValue;
            menu.menuName = txtMenuName.Text.Trim();
            menu.menuUrl = txtMenuUrl.Text.Trim();
            // An empty or non-numeric sort throws here, and the catch in btnSubmit_Click reports a
            // failed save.
            menu.sort = Convert.ToInt32(txtSort.Text.Trim());
            // hidButton is read straight from the posted form; an empty value is stored as null,
            // otherwise the string as posted.
            menu.buttonIds = Request["hidButton"].ToString() == "" ? null : Request["hidButton"].ToString();
        }
        #endregion

        #region 获取复选框
        public string getCheckbox()
        {
            string checkboxes = "";
            
            // Loads the menu being edited so its stored buttonIds decide which boxes start ticked.
            Sys_Menu menu = baseDao.GetById(editId);
            
            //遍历列表
            foreach (ListItem item in ListTypeForEnum<Configure.OperatorType>())
            {
                //选中项
                if (menu != null && menu.buttonIds != null && menu.buttonIds!=""  && menu.buttonIds.Split(',').Contains(item.Value))
                {
                    // The array Contains matches whole ids: for buttonIds "1,13", the item "1" is
                    // ticked but "3" is not.
                    checkboxes += "<input type=\"checkbox\" value=" + item.Value + " name=\"buttonId\" checked=\"true\">&nbsp;" + item.Text + "&nbsp;";
                }
                else
                {
                    checkboxes += "<input type=\"checkbox\" value=" + item.Value + " name=\"buttonId\">&nbsp;" + item.Text + "&nbsp;";
                }
            }
            return checkboxes;
        }
        #endregion
    }
}
