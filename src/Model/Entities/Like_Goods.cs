namespace Model
{
    /// <summary>
    /// 商品喜欢记录
    /// </summary>
    public class Like_Goods
    {
        public int id { get; set; }

        public int userId { get; set; }

        public int goodsId { get; set; }

        /// <summary>
        /// 喜欢状态（stateLike）
        /// </summary>
        public int stateLike { get; set; }

        /// <summary>
        /// 喜欢时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string createTime { get; set; }

        /// <summary>
        /// 取消时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string cancelTime { get; set; }
    }
}
