namespace syvitia.admin.page.users {
    public partial class userOrder_edit {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm cardForm;
        protected global::System.Web.UI.WebControls.TextBox txtGoodsOrderNO;
        protected global::System.Web.UI.WebControls.TextBox txtTotalPrice;
        protected global::System.Web.UI.WebControls.TextBox txtTitle;
        protected global::System.Web.UI.WebControls.TextBox txtGoodsNum;
        protected global::System.Web.UI.WebControls.TextBox txtName;
        protected global::System.Web.UI.WebControls.DropDownList ddlOrderState;
        protected global::System.Web.UI.WebControls.TextBox txtPhone;
        protected global::System.Web.UI.WebControls.DropDownList ddlOrderType;
        protected global::System.Web.UI.WebControls.DropDownList ddlPayPath;
        protected global::System.Web.UI.WebControls.TextBox txtPostage;
        protected global::System.Web.UI.WebControls.TextBox txtAddress;
        protected global::System.Web.UI.WebControls.TextBox txtExpressCompany;
        protected global::System.Web.UI.WebControls.TextBox txtInsDateTime;
        protected global::System.Web.UI.WebControls.TextBox txtExpressNumber;
        protected global::System.Web.UI.WebControls.TextBox txtSignDateTime;
        protected global::System.Web.UI.WebControls.TextBox txtDeliverDateTime;
        protected global::System.Web.UI.WebControls.TextBox txtPayDateTime;
    }
}
