namespace Model
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class Sys_OperLog
    {
        public int id { get; set; }

        /// <summary>
        /// 操作管理员 id
        /// </summary>
        public int operatorId { get; set; }

        /// <summary>
        /// 页面文件名
        /// </summary>
        public string page { get; set; }

        /// <summary>
        /// 页面名称
        /// </summary>
        public string pageName { get; set; }

        /// <summary>
        /// 操作的表
        /// </summary>
        public string tableName { get; set; }

        /// <summary>
        /// 操作时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string operatorDateTime { get; set; }

        /// <summary>
        /// 操作类型（OperatorType）
        /// </summary>
        public int? type { get; set; }
    }
}
