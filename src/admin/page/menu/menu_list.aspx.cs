/*
 * Runs the role check with true on each load; this code-behind does no other server-side work.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace syvitia.admin.page.menu
{
    /// <summary>
    /// 权限管理
    /// </summary>
    public partial class menu_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(true);
        }
    }
}
