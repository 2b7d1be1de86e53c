/*
 * Holds one menu entry's fields, named as in Sys_Menu, for a single role given by roleId. Here
 * buttonIds lists only the buttons granted to that role.
 */
namespace Model
{
    /// <summary>
    /// 角色的菜单按钮权限
    /// </summary>
    public class Sys_Permission
    {
        public int id { get; set; }

        public int roleId { get; set; }

        public string menuSn { get; set; }

        public string parentSn { get; set; }

        public string menuName { get; set; }

        public string menuUrl { get; set; }

        public int sort { get; set; }

        /// <summary>
        /// 已授权按钮（逗号分隔）
        /// </summary>
        public string buttonIds { get; set; }
    }
}
