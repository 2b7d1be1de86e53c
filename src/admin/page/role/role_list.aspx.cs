/*
 * Runs the role check with true on each load.
 */
using System;

namespace syvitia.admin.page.role
{
    /// <summary>
    /// 权限管理
    /// </summary>
    public partial class role_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(true);
        }
    }
}
