/*
 * Response models that API actions fill and serialize to clients. Some only group entity lists for
 * a screen, such as banners with goods for an index page. Others derive from an entity in Model
 * and add display fields like a goods title or picture. PayInOutDetailResult is the only type with
 * logic: it derives stateName from state on each read.
 */
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace syvitia.Models.ResultModel
{
    /// <summary>
    /// 获得默认收获地址相关
    /// </summary>
    public class AddressResult
    {
        public List<User_DeliveryAddress> userDeliveryAddressList { get; set; }
    }

    /// <summary>
    /// Unlike AddressResult, this holds one flat address, with prov, city and area kept apart from
    /// the street text in address.
    /// </summary>
    public class GetAddressResult
    {
        public int userId { get; set; }

        public string name { get; set; }

        public string phone { get; set; }

        public string prov { get; set; }

        public string city { get; set; }

        public string area { get; set; }

        public string address { get; set; }

        public int isDefault { get; set; }
    }

    /// <summary>
    /// 首页相关
    /// </summary>
    public class ChannelIndexResult
    {
        public List<Sys_Banner> channelBannerList { get; set; }
        public List<Goods_Goods> wholesalerGoodsList { get; set; }
        public List<Goods_Goods> distributorGoodsList { get; set; }
        public List<Goods_Goods> agentGoodsList { get; set; }
    }

    /// <summary>
    /// 获取常量
    /// </summary>
    public class ConstantResult
    {
        /// <summary>
        /// 技术支持
        /// </summary>
        public string technical;
        /// <summary>
        /// 公司电话
        /// </summary>
        public string telephone;
    }

    /// <summary>
    /// 登录相关
    /// </summary>
    public class GetOpenIdResult
    {
        public string openId { get; set; }
        /// <summary>
        /// session_key keeps its snake_case name, so it serializes under exactly that JSON name.
        /// </summary>
        public string session_key { get; set; }
        public string phone { get; set; }
    }

    /// <summary>
    /// 根据商品Id获取信详
    /// </summary>
    public class GoodsResult
    {
        public string title;

        public string firstPic;

        public int goodsType;

        public string goodsAddress;

        public string goodsDetail;

        /// <summary>
        /// Browse and stock counts each come as three members: init, actual and show. The code that
        /// fills them decides how show relates to the other two.
        /// </summary>
        public int initBrowseVolume;

        public int browseVolume;

        public int showBrowseVolume;

        public decimal sellPrice;

        public decimal originalPrice;

        public decimal postage;

        public int initSellStock;

        public int sellStock;

        public int showSellStock;

        public int num;

        public int isShelves;

        public int receiptDays;

        public int sort;

        public int isDistribution;

        public int saleType;

        public string bannerOne;

        public string banneTwo;


        public int likes;
    }
    /// <summary>
    /// 喜欢实体
    /// </summary>
    public class LikeResult : Like_Goods
    {
        /// <summary>
        /// 用户 1：喜欢 0：不喜欢
        /// </summary>
        public string stateLikeName { get; set; }
    }
    /// <summary>
    /// 个人中心
    /// </summary>
    public class MyCenterResult
    {
        /// <summary>
        /// 该用户是否第一次进来（0：不是 1：是）
        /// </summary>
        public int isFirst { get; set; }

        /// <summary>
        /// 用户等级名称（顾客:消费等级 1：代理商:准代理级.2.代理省级.3.代理市级.4.县级.总审核合伙人 2：分销等级:1.推广达人级.2.推广精英.3推广皇冠.4.推广王者 3：批发等级(暂不限)）
        /// </summary>
        public string userGradeName { get; set; }
    }

    /// <summary>
    /// 订单实体
    /// </summary>
    public class OrderResult : Order_Order
    {
        /// <summary>
        /// Adds the goods title and first picture to the order's own columns for display.
        /// </summary>
        public string title { get; set; }

        public string firstPic { get; set; }
    }

    /// <summary>
    /// 支付出入账实体
    /// </summary>
    public class PayInOutDetailResult : Pay_InOutDetail
    {
        /// <summary>
        /// 状态 0：进账 1：流水 2：出账
        /// </summary>
        public int? state { get; set; }

        /// <summary>
        /// Read-only in effect: the empty setter discards any assigned value, including one from
        /// deserialization, while the getter still emits the name on serialization. Null or 0 gives
        /// null. Otherwise Enum.GetName looks state up in withState, so state 2 returns the name of
        /// the member whose value is 2. A value with no matching member also yields null.
        /// </summary>
        public string stateName
        {
            get
            {
                string stateName = string.Empty;
                if ((state ?? 0) != 0)
                {
                    stateName = Enum.GetName(typeof(Common.Define.Configure.withState), state);
                }
                else
                {
                    stateName = null;
                }
                return stateName;
            }
            set { }
        }
    }

    /// <summary>
    /// 购物车实体
    /// </summary>
    public class ShoppingCartResult : Goods_ShoppingCart
    {
        public string title { get; set; }

        /// <summary>
        /// This id hides the id that Goods_ShoppingCart declares, and which one serializes depends
        /// on the static type used.
        /// </summary>
        public int id { get; set; }
    }

    /// <summary>
    /// 零售结果
    /// </summary>
    public class RetailIndexResult
    {
        /// <summary>
        /// Retail index data: banners, goods and base settings for the retail screen.
        /// </summary>
        public List<Sys_Banner> retailBannerList { get; set; }
        public List<Goods_Goods> retailGoodsList { get; set; }
        public List<Sys_BaseSet> retailBaseSetList { get; set; }
    }
}
