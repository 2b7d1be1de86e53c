/*
 * Shows the banner list page: after a role check, the first load fills the banner-type filter from
 * the bannerType enum, with 全部 as the leading item.
 */
using Common.Define;
using System;

namespace syvitia.admin.page.banner
{
    public partial class banner_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(true);
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 对页面上的控件绑定数据
        /// </summary>
        private void Bind()
        {
            try
            {
                ddlBannerType.DataSource = ListTypeForEnum<Configure.bannerType>();
                ddlBind(ddlBannerType, "text", "value", Configure.ChooseItem.全部.ToString());
            }
            catch (Exception ex)
            {
                // A binding failure is logged and shown as an alert, not thrown.
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
