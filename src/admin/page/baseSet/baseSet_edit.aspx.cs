/*
 * Edits the settings held in Sys_BaseSet, always working on the first row returned. On first load
 * that row is bound into the controls and the picture repeater. On submit, with the 修改 permission
 * or when isCheck is false, the same row is read again, filled from the controls through SetValue
 * and saved.
 */
using Common.Define;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace syvitia.admin.page.baseSet
{
    public partial class baseSet_edit : BasePage
    {
        Common.BaseDao<Model.Sys_BaseSet> baseDao = new Common.BaseDao<Model.Sys_BaseSet>();
        bool isCheck = true;      //是否检查权限，管理员账户不检查
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(isCheck);
            if (!IsPostBack)
            {
                var baseSet = db.Sys_BaseSet.FirstOrDefault();
                BindHelper.EntityBindingToControls(baseSet, this.Page.Controls);
                // The repeater is bound to every row of the table, while the controls and hfPic
                // use only the first.
                var basePics = db.Sys_BaseSet.Select(m => m).ToList();
                hfPic.Value = baseSet.pic;

                rpPic.DataSource = basePics;
                rpPic.DataBind();
            }
        }
        #region 菜单-保存
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                if (!isCheck || permission.buttonIds.Contains(((int)Configure.ButtonAuthority.修改).ToString()))
                {
                    // The row is read again on postback, so the update is applied to current
                    // database values and then overwritten from the controls.
                    Model.Sys_BaseSet baseSet = db.Sys_BaseSet.FirstOrDefault();
                    SetValue(baseSet);
                    bool blSucc = baseDao.Update(baseSet);
                    if (blSucc)
                    {
                        PageHelper.Alert("提示！", "更新成功！");
                    }
                    else
                    {
                        PageHelper.Alert("提示！", "更新失败！");
                    }
                }
                else
                {
                    PageHelper.Alert("提示！", Common.API.EnumExtension.GetEnumText(Common.API.StatusCodeEnum.Error_1003));
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "更新失败，请重试！");
            }
        }
        /// <summary>
        /// 设置相应字段的值
        /// </summary>
        /// <param name="baseSet"></param>
        private void SetValue(Model.Sys_BaseSet baseSet)
        {
            BindHelper.EntityGetFromControls(baseSet, this.Page.Controls);
            // Keeps only the text after the last '/', the same way the banner editor does.
            baseSet.pic = hfPic.Value.Substring(hfPic.Value.LastIndexOf("/") + 1);
        }
        #endregion
    }
}
