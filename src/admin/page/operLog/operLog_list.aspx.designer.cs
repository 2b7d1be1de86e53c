namespace syvitia.admin.page.operLog
{
    public partial class operLog_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox txtpageName;
        protected global::System.Web.UI.WebControls.DropDownList ddlOperatorType;
        protected global::System.Web.UI.WebControls.DropDownList ddlOperator;
    }
}
