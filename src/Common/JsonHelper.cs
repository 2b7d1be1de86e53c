using Newtonsoft.Json;

namespace Common
{
    /// <summary>
    /// Json 序列化帮助类
    /// </summary>
    public class JsonHelper
    {
        /// <summary>
        /// Json 字符串转对象，空字符串得到 default(T)
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
