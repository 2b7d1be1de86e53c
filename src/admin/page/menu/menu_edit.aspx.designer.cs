namespace syvitia.admin.page.menu
{
    public partial class menu_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm menuForm;
        protected global::System.Web.UI.WebControls.DropDownList ddlParentSn;
        protected global::System.Web.UI.WebControls.TextBox txtMenuName;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidButton;
        protected global::System.Web.UI.WebControls.TextBox txtMenuUrl;
        protected global::System.Web.UI.WebControls.TextBox txtSort;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
