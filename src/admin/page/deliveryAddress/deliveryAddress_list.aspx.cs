/*
 * Code-behind whose only work is calling CheckRole(false) on each load, postbacks included.
 */
using Common.Define;
using Model;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace syvitia.admin.page.deliveryAddress
{
    public partial class deliveryAddress_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(false);
        }
    }
}
