/*
 * Creates or edits a role and replaces its menu permissions. Bind fills the name and description
 * on the first request when editId is set. btnSubmit_Click runs everything inside one
 * TransactionScope. It rejects a name already used by another role, checks the insert or update
 * right, saves the role and then calls SaveSetRolePermission. That method deletes the role's
 * permission rows and rebuilds them from JSON posted in the hidden field hf, in the MenuP and Menu
 * shapes. The transaction commits only when every step succeeds, and the redirect to the list
 * happens after the scope closes.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace syvitia.admin.page.role
{
    /// <summary>
    /// 角色编辑设置
    /// </summary>
    public partial class role_edit : BasePage
    {
        #region 声明
        private BaseDao<Sys_Role> baseDao = new BaseDao<Sys_Role>();
        private BaseDao<Sys_Permission> permissionBaseDao = new BaseDao<Sys_Permission>();
        private int editId = 0;
        /// <summary>
        /// When true, CheckRole and the per-button checks in btnSubmit_Click apply.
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
            //权限验证
            CheckRole(isCheck);

            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);

            if (!IsPostBack)
            {
                Bind();
            }
        }

        #region 内部方法

        /// <summary>
        /// 绑定
        /// </summary>
        void Bind()
        {
            try
            {
                if (editId != 0)
                {
                    //权限数据
                    Sys_Role model = baseDao.GetById(editId);
                    txtRoleName.Text = model.roleName;
                    txaDescription.Value = model.description;                    
                }
            }
            catch (Exception ex)
            {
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
                bool isSuccess = true;
                // The role save and the permission delete and inserts share this scope; unless
                // Complete is called, disposing it rolls all of them back.
                using (TransactionScope ts = new TransactionScope())
                {
                    Sys_Role model = new Sys_Role();
                    model.roleName = txtRoleName.Text;
                    // Looks up a stored role with the entered name, which is used below to reject
                    // duplicate names.
                    Sys_Role dataModel = baseDao.GetEntityByQuery(model);

                    Sys_Role role = null;
                    if (editId == 0)
                    {
                        //添加权限
                        if (!isCheck || permission.buttonIds.Contains(((int)Configure.OperatorType.插入).ToString()))
                        {
                            if (dataModel == null)
                            {
                                role = new Sys_Role();
                                SetValue(role);
                                // &= keeps isSuccess false once any step fails, so a failed insert
                                // also blocks the commit.
                                isSuccess &= baseDao.Insert(role);
                                // Runs after Insert because the permission rows take their roleId
                                // from role.id.
                                isSuccess &= SaveSetRolePermission(role);
                                if (isSuccess)
                                {
                                    SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "权限编辑页面", (int)Configure.OperatorType.插入, role, null, null);
                                }
                                else
                                {
                                    PageHelper.Alert("提示！", "添加失败！");
                                }
                            }
                            else
                            {
                                // Setting false here skips both Complete and the redirect, so the
                                // form stays open with the alert.
                                isSuccess = false;
                                PageHelper.Alert("提示！", "权限名称已存在！");
                            }
                        }
                        else
                        {
                            isSuccess = false;
                            PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.NO_RIGHTS));
                        }
                    }
                    else
                    {
                        //修改权限
                        if (!isCheck || permission.buttonIds.Contains(((int)Configure.OperatorType.修改).ToString()))
                        {
                            role = baseDao.GetById(editId);

                            // A save is allowed when no role has the name, or when the edited role
                            // already has this name. Keeping "admin" on the "admin" role passes;
                            // renaming a role to another role's existing name is rejected.
                            if (dataModel == null || (dataModel != null && role.roleName == txtRoleName.Text))
                            {
                                // A copy is taken before SetValue, so the log records both the old
                                // and the new role values.
                                Sys_Role oldrole = BindHelper.CloneV2<Sys_Role, Sys_Role>.Trans(role);
                                SetValue(role);
                                isSuccess &= baseDao.Update(role);
                                isSuccess &= SaveSetRolePermission(role);
                                if (isSuccess)
                                {
                                    SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "权限编辑页面", (int)Configure.OperatorType.修改, role, oldrole, null);
                                }
                                else
                                {
                                    PageHelper.Alert("提示！", "修改失败！");
                                }
                            }
                            else
                            {
                                isSuccess = false;
                                PageHelper.Alert("提示！", "权限名称已存在！");
                            }
                        }
                        else
                        {
                            isSuccess = false;
                            PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.NO_RIGHTS));
                        }
                    }
                    if (isSuccess)
                    {
                        ts.Complete();
                    }
                }
                // This runs after the using block, so a successful transaction has already
                // committed before the redirect.
                if (isSuccess)
                {
                    string queryString = System.Web.HttpContext.Current.Request.Url.Query;
                    Response.Redirect("role_list.aspx" + queryString, false);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        /// <summary>
        /// 保存权限
        /// </summary>
        /// <param name="role"></param>
        bool SaveSetRolePermission(Sys_Role role)
        {
            bool flag = true;
            // hf holds a JSON array of top-level menus, each with its child menus and their chosen
            // buttonIds.
            var menuPlist = JsonHelper.Deserialize<List<MenuP>>(hf.Value);
            // Deleting all of the role's rows first makes the save a full replacement, so menus
            // unticked in the form lose their permission.
            if (role.id != 0)
            {
                string sql = "delete from Sys_Permission where roleId=" + role.id;
                permissionBaseDao.DeleteRangeSql(sql);
            }
            foreach (var menuP in menuPlist)
            {
                Sys_Permission permission = new Sys_Permission();
                // The top-level row copies url, name and sort from Sys_Menu and takes no parentSn
                // or buttonIds; an unknown menuSn is skipped with its children.
                Sys_Menu menuparent = db.Sys_Menu.FirstOrDefault(m => m.menuSn == menuP.menuSn);
                if (menuparent != null)
                {
                    permission.roleId = role.id;
                    permission.menuSn = menuP.menuSn;
                    permission.menuUrl = menuparent.menuUrl;
                    permission.menuName = menuparent.menuName;
                    permission.sort = menuparent.sort;
                    flag &= permissionBaseDao.Insert(permission);

                    // Child rows also copy parentSn from the menu, and take buttonIds from the
                    // posted JSON rather than from the menu record.
                    foreach (var menu in menuP.menuList)
                    {
                        Sys_Menu menusub = db.Sys_Menu.FirstOrDefault(m => m.menuSn == menu.menuSn);
                        if (menusub != null)
                        {
                            Sys_Permission permissionsub = new Sys_Permission();
                            permissionsub.roleId = role.id;
                            permissionsub.menuSn = menu.menuSn;
                            permissionsub.menuUrl = menusub.menuUrl;
                            permissionsub.menuName = menusub.menuName;
                            permissionsub.sort = menusub.sort;
                            permissionsub.parentSn = menusub.parentSn;
                            permissionsub.buttonIds = menu.buttonIds;
                            flag &= permissionBaseDao.Insert(permissionsub);
                        }

                    }
                }
            }
            // Returns false if any single insert reported failure; the caller then leaves the
            // transaction uncommitted.
            return flag;
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="role"></param>
        void SetValue(Sys_Role role)
        {
            // Copies the form control values into the role entity, so the same call fills both new
            // and loaded roles.
            BindHelper.EntityGetFromControls(role, this.Page.Controls);

        }
        #endregion

        #region 内部类
        /// <summary>
        /// Shape of one top-level entry in hf's JSON: the menu key plus its selected child menus.
        /// </summary>
        public class MenuP
        {
            private string _menuSn;
            private List<Menu> _menuList;

            public string menuSn
            {
                get { return _menuSn; }
                set { _menuSn = value; }
            }

            public List<Menu> menuList
            {
                get { return _menuList; }
                set { _menuList = value; }
            }
        }

        /// <summary>
        /// Shape of one child entry: the menu key and the comma-separated button ids granted for
        /// it.
        /// </summary>
        public class Menu
        {
            private string _menuSn;
            private string _buttonIds;

            public string menuSn
            {
                get { return _menuSn; }
                set { _menuSn = value; }
            }

            public string buttonIds
            {
                get { return _buttonIds; }
                set { _buttonIds = value; }
            }
        }
        #endregion
    }
}
