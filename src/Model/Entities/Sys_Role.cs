/*
 * A role, identified by id, which Sys_Admin.roleId and Sys_Permission.roleId hold.
 */
namespace Model
{
    /// <summary>
    /// 角色
    /// </summary>
    public class Sys_Role
    {
        public int id { get; set; }

        public string roleName { get; set; }

        public string description { get; set; }
    }
}
