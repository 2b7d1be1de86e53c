using System.Net.Http;
using System.Text;

namespace Common.API
{
    /// <summary>
    /// HttpResponseMessage 扩展
    /// </summary>
    public static class HttpResponseExtension
    {
        /// <summary>
        /// 把 json 字符串作为 application/json 响应返回
        /// </summary>
        public static HttpResponseMessage toJson(this string str)
        {
            return new HttpResponseMessage { Content = new StringContent(str, Encoding.UTF8, "application/json") };
        }
    }
}
