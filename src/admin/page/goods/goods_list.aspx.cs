/*
 * Builds the filter dropdowns for goods type and shelf status. It calls CheckRole(true) and has no
 * IsPostBack check, so the lists are rebuilt on every request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Model;
using Common.Define;

namespace syvitia.admin.page.goods
{
    public partial class goods_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(true);
            Bind();
        }

        private void Bind()
        {
            try
            {
                //加载商品类型
                this.ddlGoodsType.DataSource = BasePage.ListTypeForEnum<Common.Define.Configure.goodsType>();
                // Errors while filling the lists are logged, and an alert is shown, by the catch
                // below.
                BasePage.ddlBind(this.ddlGoodsType, "text", "value", Configure.ChooseItem.All.ToString());

                //加载上架状态
                this.ddlIsShelves.DataSource = BasePage.ListTypeForEnum<Common.Define.Configure.shelves>();
                BasePage.ddlBind(this.ddlIsShelves, "text", "value", Configure.ChooseItem.All.ToString());

            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
