namespace syvitia.admin.page.deliveryAddress
{
    public partial class deliveryAddress_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
