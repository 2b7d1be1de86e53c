/*
 * Runs an action once and reports its elapsed time in whole milliseconds as text.
 */
using System;

namespace Common.Define
{
    /// <summary>
    /// 计时
    /// </summary>
    public class StopwatchHelper
    {
        /// <summary>
        /// 执行方法并返回耗时，例如 "耗时：12ms"
        /// </summary>
        public static string Stopwatch(Action action)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // An exception from action propagates, and no timing string is returned.
            action();
            sw.Stop();
            return "耗时：" + sw.ElapsedMilliseconds + "ms";
        }
    }
}
