namespace Model
{
    /// <summary>
    /// 基础设置（单行）
    /// </summary>
    public class Sys_BaseSet
    {
        public int id { get; set; }

        /// <summary>
        /// 最小提现金额
        /// </summary>
        public decimal withMinPrice { get; set; }

        /// <summary>
        /// 提现手续费（百分比）
        /// </summary>
        public decimal withServiceCharge { get; set; }

        /// <summary>
        /// 推荐高级渠道首单提成（百分比）
        /// </summary>
        public int recommendHighChannelFirst { get; set; }

        /// <summary>
        /// 推荐渠道首单提成（百分比）
        /// </summary>
        public int recommendChannelFirst { get; set; }

        /// <summary>
        /// 推荐渠道提成（百分比）
        /// </summary>
        public int recommendChannel { get; set; }

        public decimal toBeRecommendChannelOrEnter { get; set; }

        /// <summary>
        /// 渠道间接推荐提成（每件）
        /// </summary>
        public decimal recommendChannelCommission { get; set; }

        /// <summary>
        /// 渠道复购提成（每件）
        /// </summary>
        public decimal recommendChannelCommissionRepeat { get; set; }

        /// <summary>
        /// 推荐办公首单提成（百分比）
        /// </summary>
        public int recommendOfficeFirst { get; set; }

        /// <summary>
        /// 推荐办公提成（百分比）
        /// </summary>
        public int recommendOffice { get; set; }

        /// <summary>
        /// 办公复购提成（每件）
        /// </summary>
        public decimal recommendOfficeRepeat { get; set; }

        /// <summary>
        /// 推荐商品提成（每件）
        /// </summary>
        public decimal recommendGoods { get; set; }

        /// <summary>
        /// 图片文件名
        /// </summary>
        public string pic { get; set; }

        /// <summary>
        /// 每个用户每天最多发送验证码次数
        /// </summary>
        public int maxCodeCount { get; set; }

        public string notice { get; set; }
    }
}
