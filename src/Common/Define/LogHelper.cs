using log4net;
using System;

namespace Common.Define
{
    /// <summary>
    /// log4net 日志（配置在 Web.config，由 Global.asax.cs 启动时加载）
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// 错误日志
        /// </summary>
        public static void ErrorLog(Type type, Exception ex)
        {
            LogManager.GetLogger(type).Error(ex == null ? "" : ex.Message, ex);
        }

        /// <summary>
        /// 信息日志
        /// </summary>
        public static void LogInfo(Type type, string msg)
        {
            LogManager.GetLogger(type).Info(msg);
        }

        /// <summary>
        /// 接口耗时日志
        /// </summary>
        public static void LogTiming(Type type, string msg)
        {
            LogManager.GetLogger(type).Info("[Timing] " + msg);
        }
    }
}
