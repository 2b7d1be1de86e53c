/*
 * Builds the filter dropdowns for trade type and pay type on every request, after
 * CheckRole(false), with no IsPostBack check.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Model;
using Common.Define;
namespace syvitia.admin.page.inOutDetail
{
    public partial class inOutDetail_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(false);
            Bind();
        }

        private void Bind()
        {
            try
            {
                //加载交易类型
                this.ddlTranType.DataSource = BasePage.ListTypeForEnum<Common.Define.Configure.tradeType>();
                // An enum read or bind failure is logged by the catch below, which also shows the
                // initialisation alert.
                BasePage.ddlBind(this.ddlTranType, "text", "value", Configure.ChooseItem.All.ToString());


                //加载支付类型
                this.ddlPayPath.DataSource = BasePage.ListTypeForEnum<Common.Define.Configure.PayType>();
                BasePage.ddlBind(this.ddlPayPath, "text", "value", Configure.ChooseItem.All.ToString());

            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
