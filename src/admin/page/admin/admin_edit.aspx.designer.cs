namespace syvitia.admin.page.admin
{
    public partial class admin_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm adminForm;

        protected global::System.Web.UI.WebControls.TextBox txtAdminName;

        protected global::System.Web.UI.WebControls.DropDownList ddlRoleId;

        protected global::System.Web.UI.WebControls.TextBox txtPassword;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
