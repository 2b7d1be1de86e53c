/*
 * Welcome page of the admin area; its load handler does nothing.
 */
namespace syvitia.admin.page
{
    using System;
    using System.Web;
    using System.Web.UI;

    public partial class welcome : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
