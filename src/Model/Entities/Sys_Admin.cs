namespace Model
{
    /// <summary>
    /// 后台管理员
    /// </summary>
    public class Sys_Admin
    {
        public int id { get; set; }

        public string adminName { get; set; }

        /// <summary>
        /// 密码（EncryPassword.Encrypt 加密保存）
        /// </summary>
        public string password { get; set; }

        public int roleId { get; set; }
    }
}
