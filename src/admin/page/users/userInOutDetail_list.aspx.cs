/*
 * Fills the trade type and payment path filters from their enums, each with the ChooseItem.All
 * option, after a role check with false.
 */
using Common;
using Common.Define;
using Model;
using System;

namespace syvitia.admin.page.users
{
    /// <summary>
    /// 个人账户收支明细列表
    /// </summary>
    public partial class userInOutDetail_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(false);
            // Called on every request, postbacks included, so both lists are rebuilt each time the
            // page loads.
            Bind();
        }

        private void Bind()
        {
            try
            {
                ddlTranType.DataSource = ListTypeForEnum<Configure.tradeType>();
                ddlBind(ddlTranType, "text", "value", Configure.ChooseItem.All.ToString());

                ddlPayPath.DataSource = ListTypeForEnum<Configure.PayType>();
                ddlBind(ddlPayPath, "text", "value", Configure.ChooseItem.All.ToString());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
