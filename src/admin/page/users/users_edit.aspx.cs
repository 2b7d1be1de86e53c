/*
 * Admin page that, on the first load, reads the user named by the editId query value. It copies
 * that user's fields onto controls with matching ids through BindHelper. An absent or zero editId
 * leaves the form empty.
 */
namespace syvitia.admin.page.users
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Common;
    using Common.Define;
    using Model;

    public partial class users_edit : BasePage
    {
        // 初始化BLL
        BaseDao<Sys_Users> baseDao = new BaseDao<Sys_Users>();
        int editId = 0;
        /// <summary>
        /// Passed to CheckRole on each load. It is false here, as on the order edit page.
        /// </summary>
        bool isCheck = false; // 是否验证登录权限

        protected void Page_Load(object sender, EventArgs e)
        {
            // 检查是否登陆
            CheckRole(isCheck);
            // 获取要显示的ID
            editId = (string.IsNullOrEmpty(Request.QueryString["editId"])) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);

            if (!IsPostBack)
            {
                Bind();
            }
        }

        private void Bind()
        {
            try
            {
                if (editId != 0)
                {
                    Sys_Users user = baseDao.GetById(editId);

                    // EntityBindingToControls自动将该实体的数据填充到对应相同id名的控件上
                    BindHelper.EntityBindingToControls(user, this.Page.Controls);

                }


            }
            catch (Exception err)
            {
                LogHelper.ErrorLog(this.GetType(), err);
                // A failed lookup or binding is logged and shown as an alert instead of breaking
                // the page.
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
