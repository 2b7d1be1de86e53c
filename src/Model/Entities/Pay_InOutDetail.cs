namespace Model
{
    /// <summary>
    /// 支付出入账明细（台账）
    /// </summary>
    public class Pay_InOutDetail
    {
        public int id { get; set; }

        public int userId { get; set; }

        /// <summary>
        /// 金额（进账为正，出账为负）
        /// </summary>
        public decimal amount { get; set; }

        /// <summary>
        /// 交易类型（tradeType）
        /// </summary>
        public int? tranType { get; set; }

        /// <summary>
        /// 支付方式（PayType）
        /// </summary>
        public int? payPath { get; set; }

        /// <summary>
        /// 交易时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string tranDateTime { get; set; }

        public string description { get; set; }

        /// <summary>
        /// 关联的支付单号或提现单号
        /// </summary>
        public string payOrderNO { get; set; }

        /// <summary>
        /// 台账的支付方式
        /// </summary>
        public enum PayPath
        {
            免费 = 40
        }

        /// <summary>
        /// 台账的交易类型
        /// </summary>
        public enum TranType
        {
            提现 = 30
        }
    }
}
