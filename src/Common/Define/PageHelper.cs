/*
 * Sends JavaScript to the browser for the current request. Alert builds an encoded alert call, and
 * StartScript either registers it as a Web Forms startup script or writes it straight into the
 * response.
 */
using System.Web;
using System.Web.UI;

namespace Common.Define
{
    /// <summary>
    /// 向当前页面输出脚本
    /// </summary>
    public class PageHelper
    {
        /// <summary>
        /// 弹出提示框
        /// </summary>
        public static void Alert(string title, string message)
        {
            StartScript("alert('" + HttpUtility.JavaScriptStringEncode(title + "\n" + message) + "');");
        }

        /// <summary>
        /// 页面加载后执行脚本
        /// </summary>
        public static void StartScript(string script)
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
            {
                return;
            }
            Page page = context.Handler as Page;
            if (page != null)
            {
                ClientScriptManager cs = page.ClientScript;
                // The key comes from the script's hash, so the same script registered twice in one
                // page request runs only once.
                string key = "PageHelper" + script.GetHashCode();
                if (!cs.IsStartupScriptRegistered(page.GetType(), key))
                {
                    cs.RegisterStartupScript(page.GetType(), key, script, true);
                }
            }
            else
            {
                // Handlers that are not pages get a raw script tag instead.
                context.Response.Write("<script type=\"text/javascript\">" + script + "</script>");
            }
        }
    }
}
