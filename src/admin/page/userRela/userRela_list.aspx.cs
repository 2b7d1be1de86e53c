/*
 * Runs the role check with false and fills the type filter from the bannerType enum.
 */
using Common;
using Common.Define;
using Model;
using System;
namespace syvitia.admin.page.userRela
{
    /// <summary>
    /// Banner设置
    /// </summary>
    public partial class userRela_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(false);
            // There is no IsPostBack guard, so the dropdown is rebound on postbacks as well.
            Bind();
        }

        private void Bind()
        {
            try
            {
                ddlType.DataSource = ListTypeForEnum<Configure.bannerType>();
                // An empty string is passed as the choice-item argument instead of a ChooseItem
                // value.
                ddlBind(ddlType, "text", "value", "");

            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
