/*
 * Page_Load checks the role's View permission, then on the first load fills the role drop-down
 * with a leading "--不限--" item of value "0".
 */
using Common;
using Common.Define;
using System;

namespace syvitia.admin.page.admin
{
    public partial class admin_list : BasePage
    {
        BaseDao<Model.Sys_Role> baseDao = new BaseDao<Model.Sys_Role>();
        public bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(isCheck);
            if (!IsPostBack)
            {
                Bind();
            }
        }

        public void Bind()
        {
            var list = baseDao.GetListBySql("select * from Sys_Role");
            ddlRoleId.DataSource = list;
            BasePage.ddlBind(ddlRoleId, "roleName", "id", Configure.ChooseItem.不限.ToString());
        }
    }
}
