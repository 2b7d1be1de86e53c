/*
 * Runs the role check with false on load; nothing else happens on the server side here.
 */
using Common;
using Common.Define;
using Model;
using System;

namespace syvitia.admin.page.order
{
    /// <summary>
    /// 用户管理列表
    /// </summary>
    public partial class user_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(false);
        }
    }
}
