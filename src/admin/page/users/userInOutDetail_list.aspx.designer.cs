namespace syvitia.admin.page.users
{
    public partial class userInOutDetail_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList ddlTranType;
        protected global::System.Web.UI.WebControls.DropDownList ddlPayPath;
    }
}
