namespace Model
{
    /// <summary>
    /// 后台菜单
    /// </summary>
    public class Sys_Menu
    {
        public int id { get; set; }

        /// <summary>
        /// 菜单编号（Guid）
        /// </summary>
        public string menuSn { get; set; }

        /// <summary>
        /// 上级菜单编号，顶级菜单为 null
        /// </summary>
        public string parentSn { get; set; }

        public string menuName { get; set; }

        /// <summary>
        /// 列表页地址，例如 "goods/goods_list.aspx"
        /// </summary>
        public string menuUrl { get; set; }

        public int sort { get; set; }

        /// <summary>
        /// 可用按钮（OperatorType 的值，逗号分隔）
        /// </summary>
        public string buttonIds { get; set; }
    }
}
