namespace Model
{
    /// <summary>
    /// 短信验证码
    /// </summary>
    public class Sys_VerificationCode
    {
        public int id { get; set; }

        public int userId { get; set; }

        public string code { get; set; }

        /// <summary>
        /// 发送时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string codeTime { get; set; }
    }
}
