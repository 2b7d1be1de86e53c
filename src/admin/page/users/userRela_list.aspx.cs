/*
 * Admin list page that binds the type drop-down from bannerType on every load, postbacks included.
 * It passes an empty string where the other list pages pass ChooseItem.All.
 */
namespace syvitia.admin.page.users
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Common;
    using Common.Define;

    public partial class userRela_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // 检查是否登陆
            CheckRole(false);

            // There is no IsPostBack check, so the list is rebound on each request.
            Bind();
        }
        private void Bind()
        {
            try
            {
                ddlType.DataSource = ListTypeForEnum<Configure.bannerType>();
                ddlBind(ddlType, "text", "value", "");
            }
            catch (Exception err)
            {
                LogHelper.ErrorLog(this.GetType(), err);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
