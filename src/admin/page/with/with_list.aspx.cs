/*
 * Admin list page that calls CheckRole(true). On the first request only, it fills the state
 * drop-down from withState with the All choice. Failures are logged and shown as an alert.
 */
namespace syvitia.admin.page.with
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Common;
    using Common.Define;
    using Model;

    public partial class with_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // 检查是否登陆
            CheckRole(true);
            // Postbacks skip binding, so the selected state survives a round trip.
            if (!IsPostBack)
            {
                Bind();
            }
        }
        private void Bind()
        {
            try
            {
                ddlState.DataSource = ListTypeForEnum<Configure.withState>();
                ddlBind(ddlState, "text", "value", ((int)Configure.ChooseItem.All).ToString());

            }
            catch (Exception err)
            {
                LogHelper.ErrorLog(this.GetType(), err);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
