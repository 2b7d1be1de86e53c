/*
 * Code-behind for the page that adds or edits a Sys_Admin record. Page_Load runs the inherited
 * permission check and reads editId from the query string, where 0 means add. On first load Bind
 * fills the role drop-down and, when editing, binds the stored record to the page's controls. On
 * submit the name is checked for duplicates and the operation against permission.buttonIds. The
 * record is then written through BaseDao, the change is logged with operLog, and the browser
 * returns to admin_list.aspx with the same query string.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Linq;
using System.Web;
using static Common.Define.Configure;

namespace syvitia.admin.page.admin
{
    public partial class admin_edit : BasePage
    {
        BaseDao<Sys_Admin> baseDao = new BaseDao<Sys_Admin>();
        BaseDao<Sys_Role> roleBaseDao = new BaseDao<Sys_Role>();
        int editId = 0;
        /// <summary>
        /// Passed to CheckRole; when false every operation is granted and the right checks in
        /// btnSubmit_Click pass.
        /// </summary>
        bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(isCheck);
            // Parsed on every request, postbacks included, because btnSubmit_Click runs after
            // Page_Load and needs it; a non-numeric editId makes Convert.ToInt32 throw here.
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            if (!IsPostBack)
            {
                Bind();
            }
        }

        private void Bind()
        {
            try
            {
                var list = roleBaseDao.GetListBySql("select * from Sys_Role");
                ddlRoleId.DataSource = list;
                // DataSource is set just above because ddlBind calls DataBind; the list gets
                // "--请选择--" with value "0" at the top.
                BasePage.ddlBind(ddlRoleId, "roleName", "id", ChooseItem.请选择.ToString());
                // editId 0 means a new admin, so no stored record is loaded.
                if (editId != 0)
                {
                    var model = baseDao.GetById(editId);
                    BindHelper.EntityBindingToControls(model, this.Page.Controls);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Sys_Admin c_model = new Sys_Admin();
                c_model.adminName = txtAdminName.Text.Trim();
                // A non-null admin is treated below as "the submitted name is already taken".
                var admin = baseDao.GetEntityByQuery(c_model);
                Sys_Admin model = null;
                bool flag = false;
                if (editId == 0)
                {
                    // Adding needs the Add right unless checking is off, and the name must be
                    // unused.
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.Add).ToString()))
                    {
                        if (admin == null)
                        {
                            model = new Sys_Admin();
                            SetValue(model);
                            flag = baseDao.Insert(model);
                            if (flag)
                            {
                                SetLog.SetOperLog<Sys_Admin>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "管理员编辑页面", (int)OperatorType.Add, model);
                                string urlParam = HttpContext.Current.Request.Url.Query;
                                // Passing false keeps Redirect from ending the response, so no
                                // abort exception is raised inside this try and reported as a save
                                // failure; the query string goes back to the list page.
                                Response.Redirect("admin_list.aspx" + urlParam, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "名称已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.暂无权限.GetEnumText());
                    }
                }
                else
                {
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.Edit).ToString()))
                    {
                        model = baseDao.GetById(editId);
                        // When editing, a taken name is allowed only if it is the record's own
                        // current name, so keeping the name passes while taking another admin's
                        // name is refused.
                        if (admin == null || (admin != null && model.adminName == txtAdminName.Text.Trim()))
                        {
                            // The copy is taken before SetValue changes model, so the log receives
                            // both the old and the new values.
                            var oldModel = BindHelper.CloneV2<Sys_Admin, Sys_Admin>.Trans(model);
                            SetValue(model);
                            flag = baseDao.Update(model);
                            if (flag)
                            {
                                SetLog.SetOperLog<Sys_Admin>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "管理员编辑页面", (int)OperatorType.Edit, model, oldModel);
                                string urlParam = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("admin_list.aspx" + urlParam, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "名称已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.暂无权限.GetEnumText());
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        private void SetValue(Sys_Admin admin)
        {
            //修改时密码不回显，留空即保留原密码
            string password = admin.password;
            // The stored password was read just above because binding from the controls overwrites
            // the entity.
            BindHelper.EntityGetFromControls(admin, this.Page.Controls);
            // On edit a blank box keeps the stored value; on add the stored value is null, so the
            // box text is encrypted even when it is blank.
            admin.password = password != null && txtPassword.Text.Trim() == "" ? password : EncryPassword.Encrypt(txtPassword.Text.Trim());
        }
    }
}
