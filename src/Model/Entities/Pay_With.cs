namespace Model
{
    /// <summary>
    /// 提现申请
    /// </summary>
    public class Pay_With
    {
        public int id { get; set; }

        public int? userId { get; set; }

        /// <summary>
        /// 提现单号（"with|" + 时间）
        /// </summary>
        public string payOrderNO { get; set; }

        /// <summary>
        /// 申请金额
        /// </summary>
        public decimal amt { get; set; }

        /// <summary>
        /// 扣除手续费后的实际金额
        /// </summary>
        public decimal actAmt { get; set; }

        /// <summary>
        /// 申请时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string withDateTime { get; set; }

        /// <summary>
        /// 状态（withState）
        /// </summary>
        public int? state { get; set; }

        public string remark { get; set; }

        /// <summary>
        /// 提现方式
        /// </summary>
        public int withDrawWay { get; set; }

        /// <summary>
        /// 审核时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string checkDateTime { get; set; }

        /// <summary>
        /// 审核人（管理员名称）
        /// </summary>
        public string checkUserId { get; set; }
    }
}
