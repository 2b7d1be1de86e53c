using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.API
{
    /// <summary>
    /// 请求签名：signature = MD5(timestamp + nonce + staffId + signToken + data)，32 位大写十六进制。
    /// data 为 POST 的请求体，或 GET 的全部查询参数按参数名排序后“名值”依次相连的字符串；
    /// signToken 为 GetToken 接口按 staffId 发放的令牌（公共签名为空字符串）。
    /// </summary>
    public static class SignExtension
    {
        /// <summary>
        /// 计算签名
        /// </summary>
        public static string Sign(string timestamp, string nonce, int staffId, string signToken, string data)
        {
            string text = timestamp + nonce + staffId + signToken + data;
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 验证签名
        /// </summary>
        public static bool Validate(string timestamp, string nonce, int staffId, string signToken, string data, string signature)
        {
            if (string.IsNullOrEmpty(signature))
            {
                return false;
            }
            return string.Equals(Sign(timestamp, nonce, staffId, signToken, data), signature, StringComparison.OrdinalIgnoreCase);
        }
    }
}
