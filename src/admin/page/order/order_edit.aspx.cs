/*
 * Shows one order on an admin page. Page_Load checks the role with isCheck false and reads editId.
 * On the first request, Bind fills the state, type and payment dropdowns from enums. When editId
 * is non-zero, it copies the order into the controls and adds the goods title and the delivery
 * address, name and phone looked up by the order's keys.
 */
using Common;
using Common.Define;
using Model;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace syvitia.admin.page.order
{
    /// <summary>
    /// 设置订单编辑页面
    /// </summary>
    public partial class order_edit : BasePage
    {
        #region 声明
        private BaseDao<Order_Order> baseDao = new BaseDao<Order_Order>();
        private BaseDao<Goods_Goods> GoodsDaseDao = new BaseDao<Goods_Goods>();
        private BaseDao<User_DeliveryAddress> aAddressDaseDao = new BaseDao<User_DeliveryAddress>();
        private int editId = 0;
        /// <summary>
        /// Passed to CheckRole as false for this page.
        /// </summary>
        private bool isCheck = false;
        #endregion

        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            ////权限验证
            CheckRole(isCheck);

            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);

            if (!IsPostBack)
            {
                Bind();
            }
        }

        #region 外部调用

        #endregion

        #region 内部私有方法

        /// <summary>
        /// 绑定
        /// </summary>
        void Bind()
        {
            try
            {
                // The dropdowns are filled before the entity is bound, so the order's values can
                // select items that already exist.
                ddlOrderState.DataSource = ListTypeForEnum<Configure.orderState>();
                ddlBind(ddlOrderState, "text", "value", Configure.ChooseItem.None.ToString());

                ddlOrderType.DataSource = ListTypeForEnum<Configure.orderType>();
                ddlBind(ddlOrderType, "text", "value", Configure.ChooseItem.None.ToString());

                ddlPayPath.DataSource = ListTypeForEnum<Configure.PayType>();
                ddlBind(ddlPayPath, "text", "value", Configure.ChooseItem.None.ToString());

                if (editId != 0)
                {
                    //订单数据
                    Order_Order order = baseDao.GetById(editId);                   
                    BindHelper.EntityBindingToControls(order, this.Page.Controls);
                    txtExpressCompany.Text = order.expressCompany;
                    txtExpressNumber.Text = order.expressNumber;
                    // The goods title is looked up by order.goodsId; if no goods match, the title
                    // box is left empty.
                    var goods = db.Goods_Goods.FirstOrDefault(g => g.id == order.goodsId);
                    txtTitle.Text = goods == null ? "" : goods.title;
                    var addr = db.User_DeliveryAddress.FirstOrDefault(a => a.id == order.deliveryAddressId);
                    if (addr != null)
                    {
                        // The parts are joined without separators, giving province, city, area and
                        // street as one string.
                        txtAddress.Text = addr.prov + addr.city + addr.area + addr.address;
                        txtName.Text = addr.name;
                        txtPhone.Text = addr.phone;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error, including a lookup failure, is logged and shown as an alert instead
                // of stopping the page.
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        #endregion
    }
}
