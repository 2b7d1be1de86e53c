using System.Configuration;

namespace Common.API
{
    /// <summary>
    /// Web.config 中的接口设置
    /// </summary>
    public class WebSettingsConfig
    {
        /// <summary>
        /// 签名请求的有效时间（秒），appSettings 的 UrlExpireTime
        /// </summary>
        public static string UrlExpireTime
        {
            get { return ConfigurationManager.AppSettings["UrlExpireTime"]; }
        }
    }
}
