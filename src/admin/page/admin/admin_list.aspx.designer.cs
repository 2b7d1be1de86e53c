namespace syvitia.admin.page.admin
{
    public partial class admin_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox txtAdminName;

        protected global::System.Web.UI.WebControls.DropDownList ddlRoleId;
    }
}
