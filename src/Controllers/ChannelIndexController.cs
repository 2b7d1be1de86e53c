/*
 * Builds the home-page payload in one POST call: banners of one type plus three lists of goods
 * that are shelved and distributable, one list per seller type (批发商, 经销商, 代理商). All reads go
 * through the entity context created in the constructor. The four results are gathered into a
 * ChannelIndexResult. On any exception the status becomes ERROR and the exception is logged, and
 * the finally block writes the status and info text on both paths.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using syvitia.Models.QueryModel;
using syvitia.Models.ResultModel;
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace syvitia.Controllers
{
    /// <summary>
    /// 首页
    /// </summary>
    public class ChannelIndexController : ApiController
    {
        /// <summary>
        /// 业务表（数据操作类）
        /// </summary>
        BaseDao<Sys_Banner> channelBaseDao = null;
        syvitiaEntities channelDb = null;
        public ChannelIndexController()
        {
            channelBaseDao = new BaseDao<Sys_Banner>();
            channelDb = new syvitiaEntities();
        }


        #region 查询轮播
        /// <summary>
        /// 查询轮播
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<ChannelIndexResult> GetIndex()
        {
            ResultObj<ChannelIndexResult> obj = new ResultObj<ChannelIndexResult>();
            int statusCode = (int)StatusCodeEnum.ACCESS;
            string info = StatusCodeEnum.ACCESS.GetEnumText();
            try
            {
                ChannelIndexResult result = new ChannelIndexResult();
                //轮播类
                int channelType = (int)ChannelType.分销排行;
                //上架状态
                int isShelves = (int)Shelves.上; 
                // Only banners whose type equals the ChannelType.分销排行 value are kept, in ascending
                // sort order.
                var channelBannerList = channelDb.Sys_Banner.Where(b => b.type == channelType).OrderBy(b => b.sort).ToList();
                // The three goods queries differ only in goodsType; each also requires isShelves
                // to equal Shelves.上 and isDistribution to equal Distribution.支持. Every ToList
                // makes its own database round trip.
                var wholesalerGoodsList = channelDb.Goods_Goods.Where(c => c.isShelves == isShelves && c.isDistribution == (int)Distribution.支持 && c.goodsType == (int)Configure.goodsType.批发商 ).ToList();
                var distributorGoodsList = channelDb.Goods_Goods.Where(c => c.isShelves == isShelves && c.isDistribution == (int)Distribution.支持 && c.goodsType == (int)Configure.goodsType.经销商).ToList(); 
                var agentGoodsList = channelDb.Goods_Goods.Where(c => c.isShelves == isShelves && c.isDistribution == (int)Distribution.支持 && c.goodsType == (int)Configure.goodsType.代理商).ToList(); 
                result.channelBannerList = channelBannerList;
                result.wholesalerGoodsList = wholesalerGoodsList;
                result.distributorGoodsList = distributorGoodsList;
                result.agentGoodsList = agentGoodsList;
                // Body is assigned only after all four queries succeed; if any throws, body stays
                // as constructed and the status is ERROR.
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
