/*
 * Returns one goods record by id through a single POST endpoint. The record is loaded with baseDao
 * and copied field by field into a GoodsResult. Numeric columns are converted with Convert.ToInt32
 * or Convert.ToDecimal on the way. On any exception the status becomes ERROR and the exception is
 * logged, and the finally block writes the status and info text on both paths.
 */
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
                // If GetById yields null, the next line throws a NullReferenceException. The catch
                // then sets ERROR and body stays as constructed.
                Goods_Goods goods = baseDao.GetById(entity.id);
                result.title = goods.title;
                result.firstPic = goods.firstPic;
                // Convert maps a null value to 0 (or 0m for the decimal fields) instead of
                // throwing, so a missing column reads as zero.
                result.goodsType = Convert.ToInt32(goods.goodsType);
                result.goodsAddress = goods.goodsAddress;
                result.goodsDetail = goods.goodsDetail;
                result.initBrowseVolume = Convert.ToInt32(goods.initBrowseVolume);
                result.browseVolume = Convert.ToInt32(goods.browseVolume);
                // The shown browse volume is copied as stored; it is not computed here from
                // initBrowseVolume and browseVolume.
                result.showBrowseVolume = Convert.ToInt32(goods.showBrowseVolume);
                result.sellPrice = Convert.ToDecimal(goods.sellPrice);
                result.originalPrice = Convert.ToDecimal(goods.originalPrice);
                result.postage =Convert.ToDecimal(goods.postage);
                result.initSellStock = Convert.ToInt32(goods.initSellStock);
                result.sellStock = Convert.ToInt32(goods.sellStock);
                // The same holds for stock: showSellStock is copied, not derived from
                // initSellStock and sellStock.
                result.showSellStock = Convert.ToInt32(goods.showSellStock);
                result.num = Convert.ToInt32(goods.num);
                result.isShelves = Convert.ToInt32(goods.isShelves);
                result.receiptDays = Convert.ToInt32(goods.receiptDays);
                result.isDistribution = Convert.ToInt32(goods.isDistribution);
                result.saleType = Convert.ToInt32(goods.saleType);
                result.bannerOne = goods.bannerOne;
                result.banneTwo = goods.bannerTwo;
                result.likes = Convert.ToInt32(goods.likes);
                // Body is assigned only after every field has been copied, so a failed conversion
                // leaves no partial result.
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
