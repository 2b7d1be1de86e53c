/*
 * Lets the logged-in admin change their own password: the entered old password is encrypted and
 * compared with the stored value before the new one is saved.
 */
using Common;
using Common.Define;
using Model;
using System;

namespace syvitia.admin.page.admin
{
    public partial class modify_password : BasePage
    {
        BaseDao<Sys_Admin> baseDao = new BaseDao<Sys_Admin>();
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                var model = baseDao.GetById(sessionModel.id);
                // This page makes no CheckRole call, only BasePage's login lookup, and the entered
                // old password is compared untrimmed.
                if (model.password == EncryPassword.Encrypt(txtPassword.Text))
                {
                    SetValue(model);
                    var flag = baseDao.Update(model);
                    if (flag)
                    {
                        // On success the top window, not just this frame, is sent to the login
                        // page.
                        PageHelper.StartScript("top.location.href='/admin/page/login.aspx'");
                    }
                    else
                    {
                        PageHelper.Alert("提示！", "修改失败！");
                    }
                }
                else
                {
                    PageHelper.Alert("提示！", "旧密码错误！！");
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
            // The new password is taken from the confirmation box and encrypted without trimming.
            admin.password = EncryPassword.Encrypt(txtNewPasswordConfirm.Text);
        }
    }
}
