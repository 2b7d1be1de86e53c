/*
 * Backs the banner edit form. On first load it fills the type list from Configure.bannerType and,
 * when editId is given, binds that Sys_Banner to the controls and fills ddlOid with goods for its
 * type. Save checks the button permission and whether the title is already used. It then inserts
 * or updates the banner, logs the change and redirects to banner_list.aspx with the same query
 * string. Changing the type refills ddlOid from Goods_Goods by goodsType.
 */
using Common.Define;
using System;
using System.Collections.Generic;
using System.Linq;

namespace syvitia.admin.page.banner
{
    public partial class banner_edit : BasePage
    {
        Common.BaseDao<Model.Sys_Banner> baseDao = new Common.BaseDao<Model.Sys_Banner>();
        Common.BaseDao<Model.Goods_Goods> goodsBaseDao = new Common.BaseDao<Model.Goods_Goods>();
        /// <summary>
        /// 0 means add mode. It is re-read from the query string on every request, so postbacks
        /// keep the mode.
        /// </summary>
        int editId = 0;
        bool isCheck = true;      //是否检查权限，管理员账户不检查
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every load, postbacks included, before editId is read.
            CheckRole(isCheck);
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            // Binding only on the first load keeps the values the user posted in the controls
            // across postbacks.
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 对页面上的控件绑定数据
        /// </summary>
        private void Bind()
        {
            try
            {
                #region 轮播图类别

                // The type list is filled before the entity binding below, so it already has its
                // items when the saved values are applied.
                ddlType.DataSource = ListTypeForEnum<Configure.bannerType>();
                ddlBind(ddlType, "text", "value", Configure.ChooseItem.请选择.ToString());
                #endregion

                if (editId != 0)
                {
                    // If no row has editId, the code ends in the catch and shows the init-failure
                    // alert, at the latest when banner.pic is read below.
                    var banner = baseDao.GetById(editId);
                    BindHelper.EntityBindingToControls(banner, this.Page.Controls);

                    // Filtering on id turns the edited banner into a list, which is what the rpPic
                    // repeater takes as its source.
                    var bannerPics = db.Sys_Banner.Where(b => b.id == editId).ToList();
                    hfPic.Value = banner.pic;

                    rpPic.DataSource = bannerPics;
                    rpPic.DataBind();
                    // The goods list follows the saved type. 二手手机 shows goodsType 推荐二手手机 and
                    // 热门二手手机, 首页 shows three other goods types, and any other type leaves ddlOid
                    // unfilled here.
                    if (banner.type == (int)Configure.bannerType.二手手机)
                    {
                        var cateH = goodsBaseDao.GetListBySql("select * from Goods_Goods where goodsType in (" + (int)Configure.goodsType.推荐二手手机 + "," + (int)Configure.goodsType.热门二手手机 + ")");
                        ddlOid.DataSource = cateH;
                        ddlBind(ddlOid, "title", "id", Configure.ChooseItem.请选择.ToString());
                    }
                    else if (banner.type == (int)Configure.bannerType.首页)
                    {
                        var cateN = goodsBaseDao.GetListBySql("select * from Goods_Goods where goodsType in (" + (int)Configure.goodsType.首页热门新机 + "," + (int)Configure.goodsType.上门回收机型 + "," + (int)Configure.goodsType.买新领券 + ") ");
                        ddlOid.DataSource = cateN;
                        ddlBind(ddlOid, "title", "id", Configure.ChooseItem.请选择.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        #region 菜单-保存
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // banner is what GetEntityByQuery returns for an entity carrying only the trimmed
                // title, and it drives the duplicate-title checks below.
                Model.Sys_Banner baseBanner = new Model.Sys_Banner();
                baseBanner.title = txtTitle.Text.Trim();
                var banner = baseDao.GetEntityByQuery(baseBanner);
                Model.Sys_Banner model = null;
                if (editId == 0)
                {
                    #region 菜单-添加
                    // Adding needs the number of ButtonAuthority.二次确认 in permission.buttonIds,
                    // unless isCheck is false.
                    if (!isCheck || permission.buttonIds.Contains(((int)Configure.ButtonAuthority.二次确认).ToString()))
                    {
                        if (banner == null)
                        {
                            model = new Model.Sys_Banner();
                            SetValue(model);
                            bool blSucc = baseDao.Insert(model);
                            if (blSucc)
                            {
                                SetLog.SetOperLog<Model.Sys_Banner>(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "轮播图编辑页面", (int)OperNameEnum.confirm, model);
                                string param = System.Web.HttpContext.Current.Request.Url.Query;
                                // Passing false ends the response without aborting the thread, and
                                // the current query string goes back to the list.
                                Response.Redirect("banner_list.aspx" + param, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "标题已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", Common.API.EnumExtension.GetEnumText(Common.API.StatusCodeEnum.Error_1003));
                    }

                    #endregion
                }
                else
                {
                    #region 菜单-修改
                    if (!isCheck || permission.buttonIds.Contains(((int)Configure.ButtonAuthority.修改).ToString()))
                    {
                        model = baseDao.GetById(editId);
                        // Since && binds tighter than ||, this saves when no banner has the title
                        // or the edited banner already has it. Renaming to a title held by another
                        // banner shows the 轮播图已存在 alert instead.
                        if (banner == null || banner != null && model.title == txtTitle.Text.Trim())
                        {
                            // oldModel is taken before SetValue changes model and is logged next
                            // to the new values.
                            Model.Sys_Banner oldModel = Common.Define.BindHelper.CloneV2<Model.Sys_Banner, Model.Sys_Banner>.Trans(model);
                            SetValue(model);
                            bool blSucc = baseDao.Update(model);
                            if (blSucc)
                            {
                                SetLog.SetOperLog<Model.Sys_Banner>(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "轮播图编辑页面", (int)OperNameEnum.modify, model, oldModel);

                                string param = System.Web.HttpContext.Current.Request.Url.Query;
                                Response.Redirect("banner_list.aspx" + param, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "轮播图已存在！");
                        }

                    }
                    else
                    {
                        PageHelper.Alert("提示！", Common.API.EnumExtension.GetEnumText(Common.API.StatusCodeEnum.Error_1003));
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }
        /// <summary>
        /// 设置相应字段的值
        /// </summary>
        /// <param name="banner"></param>
        private void SetValue(Model.Sys_Banner banner)
        {
            // pic keeps only the text after the last slash, so a/b/c.jpg becomes c.jpg. With no
            // slash, LastIndexOf gives -1 and the whole value is kept.
            BindHelper.EntityGetFromControls(banner, this.Page.Controls);
            banner.pic = hfPic.Value.Substring(hfPic.Value.LastIndexOf("/") + 1);
        }
        #endregion

        /// <summary>
        /// Refills ddlOid when the type changes. 二手手机 gets the two goods types used in Bind, a
        /// value of 0 queries goodsType 0, and every other value, not only 首页, gets the three 首页
        /// goods types.
        /// </summary>
        protected void ddlType_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<Model.Goods_Goods> cate = null;
            if (Convert.ToInt32(ddlType.SelectedValue) == (int)Configure.bannerType.二手手机)
            {
                cate = goodsBaseDao.GetListBySql("select * from Goods_Goods where goodsType in (" + (int)Configure.goodsType.推荐二手手机 + "," + (int)Configure.goodsType.热门二手手机 + ")");
            }
            else if (Convert.ToInt32(ddlType.SelectedValue) == 0)
            {
                cate = goodsBaseDao.GetListBySql("select * from Goods_Goods where goodsType in (0)");
            }
            else
            {
                cate = goodsBaseDao.GetListBySql("select * from Goods_Goods where goodsType in (" + (int)Configure.goodsType.首页热门新机 + "," + (int)Configure.goodsType.上门回收机型 + "," + (int)Configure.goodsType.买新领券 + ")");

            }
            ddlOid.DataSource = cate;
            ddlBind(ddlOid, "title", "id", Configure.ChooseItem.请选择.ToString());
        }
    }
}
