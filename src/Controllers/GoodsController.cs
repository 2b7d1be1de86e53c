using Common;
using Common.API;
using Common.Define;
using Model;
using syvitia.Models.QueryModel;
using syvitia.Models.ResultModel;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace syvitia.Controllers
{
    /// <summary>
    /// 商品
    /// </summary>
    public class GoodsController : ApiController
    {
        /// <summary>
        /// 业务表（数据操作类）
        /// </summary>
        BaseDao<Goods_Goods> baseDao = null;
        syvitiaEntities db = null;
        public GoodsController()
        {
            baseDao = new BaseDao<Goods_Goods>();
            db = new syvitiaEntities();
        }
     

        #region 根据Id查询商品信息
        /// <summary>
        /// 根据Id查询商品信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<GoodsResult> GetGoodsById(GetGoodsByIdQuery entity)
        {
            ResultObj<GoodsResult> obj = new ResultObj<GoodsResult>();
            int statusCode = (int)StatusCodeEnum.ACCESS;
            string info = StatusCodeEnum.ACCESS.GetEnumText();
            try
            {
                GoodsResult result = new GoodsResult();
                Goods_Goods entity1 = baseDao.GetById(entity.id);
                result.title = entity1.title;
                result.firstPic = entity1.firstPic;
                result.goodsType = Convert.ToInt32(entity1.goodsType);
                result.goodsAddress = entity1.goodsAddress;
                result.goodsDetail = entity1.goodsDetail;
                result.initBrowseVolume = Convert.ToInt32(entity1.initBrowseVolume);
                result.browseVolume = Convert.ToInt32(entity1.browseVolume);
                result.showBrowseVolume = Convert.ToInt32(entity1.showBrowseVolume);
                result.sellPrice = Convert.ToDecimal(entity1.sellPrice);
                result.originalPrice = Convert.ToDecimal(entity1.originalPrice);
                result.postage =Convert.ToDecimal(entity1.postage);
                result.initSellStock = Convert.ToInt32(entity1.initSellStock);
                result.sellStock = Convert.ToInt32(entity1.sellStock);
                result.showSellStock = Convert.ToInt32(entity1.showSellStock);
                result.num = Convert.ToInt32(entity1.num);
                result.isShelves = Convert.ToInt32(entity1.isShelves);
                result.receiptDays = Convert.ToInt32(entity1.receiptDays);
                result.isDistribution = Convert.ToInt32(entity1.isDistribution);
                result.saleType = Convert.ToInt32(entity1.saleType);
                result.bannerOne = entity1.bannerOne;
                result.banneTwo = entity1.bannerTwo;
                result.likes = Convert.ToInt32(entity1.likes);
                obj.body = result;
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.ERROR;
                info = StatusCodeEnum.ERROR.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                obj.statusCode = statusCode;
                obj.info = info;
            }
            return obj;
        }
        #endregion
    }
}
