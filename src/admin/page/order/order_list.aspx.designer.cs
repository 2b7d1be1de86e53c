namespace syvitia.admin.page.order
{
    public partial class order_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox txtTitle;
        protected global::System.Web.UI.WebControls.DropDownList ddlOrderState;
        protected global::System.Web.UI.WebControls.TextBox txtGoodsOrderNO;
        protected global::System.Web.UI.WebControls.DropDownList ddlOrderType;
        protected global::System.Web.UI.WebControls.DropDownList ddlPayPath;
    }
}
