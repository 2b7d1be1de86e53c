namespace syvitia.admin.page.banner
{
    public partial class banner_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm customerForm;
        protected global::System.Web.UI.WebControls.DropDownList ddlType;
        protected global::System.Web.UI.WebControls.DropDownList ddlOid;
        protected global::System.Web.UI.WebControls.TextBox txtTitle;
        protected global::System.Web.UI.WebControls.TextBox txtSort;
        protected global::System.Web.UI.WebControls.Repeater rpPic;
        protected global::System.Web.UI.WebControls.HiddenField hfPic;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
