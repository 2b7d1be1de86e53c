/*
 * Admin order-list page. On the first request only, it fills the order-state, order-type and
 * payment-method drop-downs from their enums, passing ChooseItem.All to ddlBind. Failures are
 * logged and shown as an alert.
 */
namespace syvitia.admin.page.users
{
    using Common;
    using Common.Define;
    using Model;
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class userOrder_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // 检查是否登陆
            CheckRole(false);
            // Binding only on the first request keeps the user's filter choices across postbacks.
            if (!IsPostBack)
            {
                Bind();
            }
        }
        private void Bind()
        {
            try
            {
                ddlOrderState.DataSource = ListTypeForEnum<Configure.orderState>();
                ddlBind(ddlOrderState, "text", "value", ((int)Configure.ChooseItem.All).ToString());

                ddlOrderType.DataSource = ListTypeForEnum<Configure.orderType>();
                ddlBind(ddlOrderType, "text", "value", ((int)Configure.ChooseItem.All).ToString());

                ddlPayPath.DataSource = ListTypeForEnum<Configure.PayType>();
                ddlBind(ddlPayPath, "text", "value", ((int)Configure.ChooseItem.All).ToString());

            }
            catch (Exception err)
            {
                LogHelper.ErrorLog(this.GetType(), err);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
