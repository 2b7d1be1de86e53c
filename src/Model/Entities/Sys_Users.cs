namespace Model
{
    /// <summary>
    /// 小程序用户
    /// </summary>
    public class Sys_Users
    {
        public int id { get; set; }

        public string openId { get; set; }

        public string nickName { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string headPic { get; set; }

        public string phone { get; set; }

        public string country { get; set; }

        public string prov { get; set; }

        public string city { get; set; }

        /// <summary>
        /// 用户状态（10已注册，20未注册）
        /// </summary>
        public int? state { get; set; }

        /// <summary>
        /// 用户等级，多个身份以“|”分隔，例如 "10|30"
        /// </summary>
        public string userGrade { get; set; }

        /// <summary>
        /// 注册时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string insDateTime { get; set; }

        /// <summary>
        /// 账户余额
        /// </summary>
        public decimal? balance { get; set; }

        /// <summary>
        /// 支付密码（加密保存）
        /// </summary>
        public string payPassword { get; set; }

        /// <summary>
        /// 收款人姓名
        /// </summary>
        public string name { get; set; }

        public string alipayAccount { get; set; }

        public string bankCardNo { get; set; }

        public string openingBank { get; set; }
    }
}
