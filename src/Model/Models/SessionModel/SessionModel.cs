/*
 * Holds the signed-in administrator's id, name and role, matching the Sys_Admin fields but without
 * the password.
 */
namespace Model.Models.SessionModel
{
    /// <summary>
    /// 后台登录会话：当前管理员
    /// </summary>
    public class SessionModel
    {
        public int id { get; set; }

        public string adminName { get; set; }

        public int roleId { get; set; }
    }
}
