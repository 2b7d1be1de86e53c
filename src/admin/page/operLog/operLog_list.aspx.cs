/*
 * Prepares the filters of the operation log list. The role check runs on every load. Then, on the
 * first GET only, the operation type dropdown is filled from the OperatorType enum and the
 * operator dropdown from Sys_Admin, each with the ChooseItem.All option.
 */
using Common;
using Common.Define;
using Model;
using System;
using System.Linq;

namespace syvitia.admin.page.operLog
{
    /// <summary>
    /// 操作日志列表
    /// </summary>
    public partial class operLog_list : BasePage
    {
        private BaseDao<Sys_OperLog> baseDao = new BaseDao<Sys_OperLog>();
        private BaseDao<Sys_Admin> adminBaseDao = new BaseDao<Sys_Admin>();
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(true);

            // Skipped on postbacks so that rebinding does not reset the filters the user chose.
            if (!IsPostBack)
            {
                Bind();
            }
        }

        private void Bind()
        {
            try
            {
                int id = sessionModel.id;
                ddlOperatorType.DataSource = ListTypeForEnum<Configure.OperatorType>();
                ddlBind(ddlOperatorType, "text", "value", Configure.ChooseItem.All.ToString());
                // The session whose admin id is 1 gets every admin as an operator choice; every
                // other session gets the list without the row whose id is 1.
                if (id == 1)
                {
                    var list = adminBaseDao.GetListBySql("select * from Sys_Admin");
                    ddlOperator.DataSource = list;
                    ddlBind(ddlOperator, "adminName", "id", Configure.ChooseItem.All.ToString());
                }
                else
                {
                    var list = adminBaseDao.GetListBySql("select * from Sys_Admin where id not like '1'");
                    ddlOperator.DataSource = list;
                    ddlBind(ddlOperator, "adminName", "id", Configure.ChooseItem.All.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
