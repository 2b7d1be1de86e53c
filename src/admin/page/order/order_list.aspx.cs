/*
 * Fills the order state, order type and payment path filters of the order list from their enums,
 * each with the ChooseItem.All option. This happens on the first GET only, after the role check.
 */
using Common;
using Common.Define;
using Model;
using System;

namespace syvitia.admin.page.order
{
    /// <summary>
    /// 商品订单列表
    /// </summary>
    public partial class order_list : BasePage
    {
        BaseDao<Order_Order> baseDao = new BaseDao<Order_Order>();
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(true);
            // Skipped on postbacks so that rebinding does not reset the filter values the user
            // selected.
            if (!IsPostBack)
            {
                Bind();
            }
        }

        void Bind()
        {
            try
            {
                ddlOrderState.DataSource = ListTypeForEnum<Configure.orderState>();
                ddlBind(ddlOrderState, "text", "value", Configure.ChooseItem.All.ToString());

                ddlOrderType.DataSource = ListTypeForEnum<Configure.orderType>();
                ddlBind(ddlOrderType, "text", "value", Configure.ChooseItem.All.ToString());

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
