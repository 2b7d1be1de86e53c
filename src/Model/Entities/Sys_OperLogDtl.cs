namespace Model
{
    /// <summary>
    /// 操作日志详情：一条日志涉及的每条数据
    /// </summary>
    public class Sys_OperLogDtl
    {
        public int id { get; set; }

        /// <summary>
        /// 所属操作日志 id
        /// </summary>
        public int operLogId { get; set; }

        /// <summary>
        /// 操作前的数据（JSON）
        /// </summary>
        public string oldJson { get; set; }

        /// <summary>
        /// 操作后的数据（JSON）
        /// </summary>
        public string newJson { get; set; }
    }
}
