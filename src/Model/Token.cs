using System;

namespace Model
{
    /// <summary>
    /// 接口签名令牌（按员工 id 缓存）
    /// </summary>
    public class Token
    {
        /// <summary>
        /// 员工 id
        /// </summary>
        public int StaffId { get; set; }

        /// <summary>
        /// 签名令牌
        /// </summary>
        public Guid SignToken { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime ExpireTime { get; set; }
    }
}
