namespace Model
{
    /// <summary>
    /// 推荐关系
    /// </summary>
    public class User_Rela
    {
        public int id { get; set; }

        /// <summary>
        /// 被推荐人 openId
        /// </summary>
        public string openId { get; set; }

        /// <summary>
        /// 推荐人 openId
        /// </summary>
        public string pOpenId { get; set; }

        /// <summary>
        /// 关系类型（免费会员 / VIP会员）
        /// </summary>
        public int? type { get; set; }

        /// <summary>
        /// 层级（直接会员 / 间接会员）
        /// </summary>
        public int? level { get; set; }
    }
}
