/*
 * Adds a new goods record or edits an existing one, depending on whether the query string carries
 * a nonzero editId. On first load, Bind fills the three dropdowns and, in edit mode, copies the
 * stored entity into the controls and the picture repeaters and hidden fields. On submit, SetValue
 * reads the controls back into an entity and strips picture paths down to file names. A title
 * lookup guards against duplicate titles, and a button-permission check guards both add and
 * update. A successful save writes an operation log and redirects to the list page with the same
 * query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Model;
using Common.API;
using Common.Define;

namespace syvitia.admin.page.goods
{
    public partial class goods_edit : BasePage
    {
        /// <summary>
        /// Data access object for Goods_Goods, used for GetById, the title lookup, Insert and
        /// Update.
        /// </summary>
        BaseDao<Goods_Goods> baseDao = new BaseDao<Goods_Goods>();
        /// <summary>
        /// Set on every request in Page_Load, which runs before the click handler, so
        /// btnSubmit_Click sees it too; 0 means add mode.
        /// </summary>
        private int editId = 0;
        /// <summary>
        /// Passed to CheckRole; when false, the Add and Update permission tests in btnSubmit_Click
        /// pass without looking at buttonIds.
        /// </summary>
        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(isCheck);
            // A missing or empty editId yields 0, which puts the page in add mode.
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            if (!IsPostBack)
            {
                // Runs only on the first request, so a postback keeps what the user typed instead
                // of reloading stored values over it.
                Bind();
            }
        }

        private void Bind()
        {
            try
            {
                //加载商品类型
                this.ddlGoodsType.DataSource = BasePage.ListTypeForEnum<Common.Define.Configure.goodsType>();
                // The dropdowns are filled before the entity's values are bound into the page
                // controls below.
                BasePage.ddlBind(this.ddlGoodsType, "text", "value", Configure.ChooseItem.All.ToString());

                //加载上架状态
                this.ddlIsShelves.DataSource = BasePage.ListTypeForEnum<Common.Define.Configure.shelves>();
                BasePage.ddlBind(this.ddlIsShelves, "text", "value", Configure.ChooseItem.All.ToString());

                //加载支付类型
                this.ddlSaleType.DataSource = BasePage.ListTypeForEnum<Common.Define.Configure.saleType>();
                BasePage.ddlBind(this.ddlSaleType, "text", "value", Configure.ChooseItem.All.ToString());

                if (editId != 0)
                {
                    // If no record has this id, goods is null and the next property access throws,
                    // ending in the catch block's alert.
                    Goods_Goods goods = baseDao.GetById(editId);
                    BindHelper.EntityBindingToControls(goods, this.Page.Controls);

                    // Returns the same single record as a list so it can serve as the repeater's
                    // data source.
                    List<Goods_Goods> goodslist = db.Goods_Goods.Where(g => g.id == editId).ToList();

                    // Kept in a hidden field so SetValue can read the picture back on postback.
                    this.hfPic.Value = goods.firstPic;
                    this.rpPic.DataSource = goodslist;
                    this.rpPic.DataBind();

                    List<GoodsDetailPic> detailPicList = new List<GoodsDetailPic>();
                    // goodsDetail holds picture names joined by '|'; for example, "a.jpg|b.jpg"
                    // gives two repeater items, and an empty string gives one item with an empty
                    // name.
                    string[] strs = goods.goodsDetail.Split('|');
                    foreach (var str in strs)
                    {
                        GoodsDetailPic detailPic = new GoodsDetailPic();
                        detailPic.picName = str;
                        detailPicList.Add(detailPic);
                    }
                    this.rpPicThree.DataSource = detailPicList;
                    this.rpPicThree.DataBind();

                    // The joined string is kept whole so SetValue can split it again when saving.
                    hfPicThree.Value = goods.goodsDetail;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Goods_Goods checkGoods = new Goods_Goods();
                checkGoods.title = this.txtTitle.Text.Trim();
                // The probe entity sets only title, so oldGoods is the stored record with the
                // entered title, if there is one; both branches below use it for the duplicate
                // check.
                Goods_Goods oldGoods = baseDao.GetEntityByQuery(checkGoods);

                Goods_Goods goods = null;

                if (editId == 0)
                {
                    //查询是否有添加权限
                    if (!isCheck || permission.buttonIds.Contains(Convert.ToInt32(ButtonPermissionEnum.Add).ToString()))
                    {
                        //判断库是否有此商品
                        if (oldGoods == null)
                        {
                            goods = new Goods_Goods();
                            SetValue(goods);


                            // Insert reports success as a bool; on false, nothing is logged and
                            // the user stays on the page.
                            bool b = baseDao.Insert(goods);
                            if (b)
                            {
                                //保存的内容
                                SetLog.SetOperLog<Goods_Goods>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "商品编辑页面", (int)ButtonPermissionEnum.Add, goods);

                                // The current query string is carried over to the list page; false
                                // lets the response finish without aborting the thread.
                                string url = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("goods_list.aspx" + url, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "商品已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.Authorization_Error.GetEnumText());
                    }
                }
                else
                {
                    //查询是否有修改权限
                    if (!isCheck || permission.buttonIds.Contains(Convert.ToInt32(ButtonPermissionEnum.Update).ToString()))
                    {
                        // The stored record is reloaded and then overwritten by SetValue.
                        goods = baseDao.GetById(editId);

                        //判断修改的商品名是否已存在
                        if ((oldGoods == null) || (oldGoods != null && goods.title == this.txtTitle.Text.Trim()))
                        {
                            // This is called before SetValue changes goods, and its result goes to
                            // the log as the prior state next to the updated entity.
                            var old = BindHelper.CloneV2<Goods_Goods, Goods_Goods>.Trans(goods);

                            SetValue(goods);
                            bool b = baseDao.Update(goods);
                            if (b)
                            {
                                //保存的内容
                                SetLog.SetOperLog<Goods_Goods>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "商品编辑页面", (int)ButtonPermissionEnum.Update, goods, old);

                                string url = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("goods_list.aspx" + url, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "商品已存在！");
                        }

                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.Authorization_Error.GetEnumText());
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        /// <summary>
        /// Shared by add and update, so both modes store the same derived picture and distribution
        /// values.
        /// </summary>
        private void SetValue(Goods_Goods goods)
        {
            //获取控件的Value值
            BindHelper.EntityGetFromControls(goods, this.Page.Controls);

            // Keeps only the text after the last '/': "/up/x/a.jpg" becomes "a.jpg", and a value
            // with no '/' gives -1 + 1 = 0, so it is kept whole.
            goods.firstPic= hfPic.Value.Substring(hfPic.Value.LastIndexOf("/") + 1);
            // Trims each '|' part separately, so "/u/a.jpg|/u/b.jpg" becomes "a.jpg|b.jpg".
            goods.goodsDetail = string.Join("|", hfPicThree.Value.Split('|').Select(p => p.Substring(p.LastIndexOf("/") + 1)));
            // Every save sets this flag, whatever the form held.
            goods.isDistribution = (int)Distribution.支持;
        }

        /// <summary>
        /// 商品详情图片实体
        /// </summary>
        public class GoodsDetailPic
        {
            /// <summary>
            /// One instance per detail picture, exposing picName for the detail repeater's binding.
            /// </summary>
            private string _picName;
            public string picName { get { return _picName; } set { _picName = value; } }
        }
    }
}
