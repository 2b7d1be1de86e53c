/*
 * Admin user-list page that calls CheckRole(true) and binds the user-grade drop-down from
 * userGrade, passing the All choice.
 */
namespace syvitia.admin.page.users
{
    using Common;
    using Common.Define;
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class users_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // 检查是否登陆
            CheckRole(true);

            // This also runs on postbacks, so the drop-down is rebound on every request.
            Bind();
        }
        private void Bind()
        {
            try
            {
                ddlUserGrade.DataSource = ListTypeForEnum<Configure.userGrade>();
                ddlBind(ddlUserGrade, "text", "value", ((int)Configure.ChooseItem.All).ToString());

            }
            catch (Exception err)
            {
                LogHelper.ErrorLog(this.GetType(), err);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
