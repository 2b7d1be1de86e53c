using System;

namespace syvitia.admin.page.operLog
{
    /// <summary>
    /// RichTextBox内容展示
    /// </summary>
    public partial class operLogDtl_list : BasePage
    {
        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(false);
        }
    }
}
