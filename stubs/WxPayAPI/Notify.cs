// A replacement for the WeChat Pay SDK (namespace WxPayAPI): the base of a result-notification handler, reading
// the notification XML WeChat Pay posts to notify_url from the page's request.
using System.IO;
using System.Text;
using System.Web.UI;

namespace WxPayAPI
{
    /// <summary>
    /// 回调处理基类
    /// </summary>
    public class Notify
    {
        public Page page { get; set; }

        public Notify(Page page)
        {
            this.page = page;
        }

        /// <summary>
        /// 读取通知XML并校验签名；XML格式错误或签名错误时抛出WxPayException
        /// </summary>
        public WxPayData GetNotifyData()
        {
            string body;
            Stream s = page.Request.InputStream;
            s.Position = 0;
            using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            WxPayData data = new WxPayData();
            data.FromXml(body);
            if (!data.CheckSign())
            {
                throw new WxPayException("WxPayData签名验证错误!");
            }
            return data;
        }

        /// <summary>
        /// 回复微信支付：&lt;xml&gt;&lt;return_code&gt;…&lt;/return_code&gt;&lt;return_msg&gt;…&lt;/return_msg&gt;&lt;/xml&gt;
        /// </summary>
        public void Reply(string returnCode, string returnMsg)
        {
            WxPayData res = new WxPayData();
            res.SetValue("return_code", returnCode);
            res.SetValue("return_msg", returnMsg);
            page.Response.ContentType = "text/xml";
            page.Response.Write(res.ToXml());
            page.Response.End();
        }
    }
}
