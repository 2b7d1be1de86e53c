/*
 * Admin page that shows an existing order for editing: on first load it fills the order-state,
 * order-type and payment dropdowns from enums, then, if an editId is given, copies the order onto
 * same-named controls and adds the goods title and delivery address looked up by the order's ids.
 */
namespace syvitia.admin.page.users
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Common;
    using Common.Define;
    using Model;

    public partial class userOrder_edit : BasePage
    {
        // 初始化BLL
        BaseDao<Order_Order> baseDao = new BaseDao<Order_Order>();
        BaseDao<Goods_Goods> GoodsDaseDao = new BaseDao<Goods_Goods>();
        BaseDao<User_DeliveryAddress> aAddressDaseDao = new BaseDao<User_DeliveryAddress>();

        int editId = 0;
        /// <summary>
        /// Passed to CheckRole on every load.
        /// </summary>
        bool isCheck = false; // 是否验证登录权限

        protected void Page_Load(object sender, EventArgs e)
        {
            // 检查是否登陆
            CheckRole(isCheck);
            // 获取要显示的ID
            editId = (string.IsNullOrEmpty(Request.QueryString["editId"])) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);

            // Binding only on the first request keeps values the user changed across postbacks.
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
                // Each list binds text and value with the Choose item preselected.
                ddlBind(ddlOrderState, "text", "value", ((int)Configure.ChooseItem.Choose).ToString());

                ddlOrderType.DataSource = ListTypeForEnum<Configure.orderType>();
                ddlBind(ddlOrderType, "text", "value", ((int)Configure.ChooseItem.Choose).ToString());

                ddlPayPath.DataSource = ListTypeForEnum<Configure.PayType>();
                ddlBind(ddlPayPath, "text", "value", ((int)Configure.ChooseItem.Choose).ToString());

                if (editId != 0)
                {
                    // A missing order makes the lines below throw, which the catch turns into a
                    // logged error and an alert.
                    Order_Order order = baseDao.GetById(editId);

                    // EntityBindingToControls自动将该实体的数据填充到对应相同id名的控件上
                    BindHelper.EntityBindingToControls(order, this.Page.Controls);
                    txtExpressCompany.Text = order.expressCompany;
                    txtExpressNumber.Text = order.expressNumber;

                    var goods = db.Goods_Goods.FirstOrDefault(g => g.id == order.goodsId);
                    txtTitle.Text = goods == null ? "" : goods.title;

                    // 获取地址
                    var adres = db.User_DeliveryAddress.FirstOrDefault(a => a.id == order.deliveryAddressId);
                    if (adres != null)
                    {
                        // Parts are concatenated without separators.
                        txtAddress.Text = adres.prov + adres.city + adres.area + adres.address;
                        txtName.Text = adres.name;
                        txtPhone.Text = adres.phone;
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.ErrorLog(this.GetType(), err);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
