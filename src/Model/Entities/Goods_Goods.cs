namespace Model
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Goods_Goods
    {
        public int id { get; set; }

        public string title { get; set; }

        /// <summary>
        /// 首图文件名
        /// </summary>
        public string firstPic { get; set; }

        /// <summary>
        /// 商品类别（goodsType），也是购买后获得的用户等级
        /// </summary>
        public int? goodsType { get; set; }

        public string goodsAddress { get; set; }

        /// <summary>
        /// 详情图文件名，以“|”分隔
        /// </summary>
        public string goodsDetail { get; set; }

        public int? initBrowseVolume { get; set; }

        public int? browseVolume { get; set; }

        public int? showBrowseVolume { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sellPrice { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? originalPrice { get; set; }

        /// <summary>
        /// 邮费
        /// </summary>
        public decimal? postage { get; set; }

        public int? initSellStock { get; set; }

        public int? sellStock { get; set; }

        public int? showSellStock { get; set; }

        /// <summary>
        /// 每份商品包含的数量（提成按件计算）
        /// </summary>
        public int? num { get; set; }

        /// <summary>
        /// 上架状态（shelves）
        /// </summary>
        public int? isShelves { get; set; }

        public int? receiptDays { get; set; }

        public int sort { get; set; }

        /// <summary>
        /// 是否支持分销（1：支持）
        /// </summary>
        public int? isDistribution { get; set; }

        /// <summary>
        /// 销售类型（saleType）
        /// </summary>
        public int? saleType { get; set; }

        public string bannerOne { get; set; }

        public string bannerTwo { get; set; }

        /// <summary>
        /// 喜欢数
        /// </summary>
        public int? likes { get; set; }
    }
}
