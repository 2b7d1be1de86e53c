// A replacement for the WeChat Pay SDK (namespace WxPayAPI): the parameter set WeChat Pay exchanges as XML,
// kept in ASCII order of names, with its MD5 signature made and checked with the merchant key.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace WxPayAPI
{
    /// <summary>
    /// 微信支付数据（按参数名ASCII排序）
    /// </summary>
    public class WxPayData
    {
        private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>(StringComparer.Ordinal);

        /// <summary>
        /// 设置参数值（null不保存）
        /// </summary>
        public void SetValue(string key, object value)
        {
            if (value == null)
            {
                m_values.Remove(key);
                return;
            }
            m_values[key] = value;
        }

        /// <summary>
        /// 取参数值，未设置时为null
        /// </summary>
        public object GetValue(string key)
        {
            object o;
            m_values.TryGetValue(key, out o);
            return o;
        }

        /// <summary>
        /// 参数是否已设置
        /// </summary>
        public bool IsSet(string key)
        {
            object o;
            return m_values.TryGetValue(key, out o) && o != null;
        }

        /// <summary>
        /// 全部参数
        /// </summary>
        public SortedDictionary<string, object> GetValues()
        {
            return m_values;
        }

        /// <summary>
        /// 转成 &lt;xml&gt; 格式（字符串值放在CDATA中）
        /// </summary>
        public string ToXml()
        {
            if (m_values.Count == 0)
            {
                throw new WxPayException("WxPayData数据为空!");
            }
            StringBuilder sb = new StringBuilder("<xml>");
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                // The SDK's ToXml throws WxPayException for a value that is neither int nor
                // string; here any other value is written as its string in CDATA.
                if (pair.Value is int || pair.Value is long)
                {
                    sb.Append("<").Append(pair.Key).Append(">").Append(pair.Value).Append("</").Append(pair.Key).Append(">");
                }
                else
                {
                    string text = Convert.ToString(pair.Value).Replace("]]>", "]]]]><![CDATA[>");
                    sb.Append("<").Append(pair.Key).Append("><![CDATA[").Append(text).Append("]]></").Append(pair.Key).Append(">");
                }
            }
            sb.Append("</xml>");
            return sb.ToString();
        }

        /// <summary>
        /// 读入 &lt;xml&gt; 格式的数据（替换已有参数），不校验签名
        /// </summary>
        public SortedDictionary<string, object> FromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new WxPayException("将空的xml串转换为WxPayData不合法!");
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException ex)
            {
                throw new WxPayException("xml格式错误: " + ex.Message);
            }
            // The SDK's FromXml also checks the signature when return_code is SUCCESS; this stub
            // leaves that to its callers.
            m_values.Clear();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    m_values[node.Name] = node.InnerText;
                }
            }
            return m_values;
        }

        /// <summary>
        /// k1=v1&amp;k2=v2 格式（不含sign和空值）
        /// </summary>
        public string ToUrl()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                string text = Convert.ToString(pair.Value);
                if (pair.Key == "sign" || string.IsNullOrEmpty(text))
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }
                sb.Append(pair.Key).Append("=").Append(text);
            }
            return sb.ToString();
        }

        /// <summary>
        /// JSON格式（值均为字符串，数字除外）
        /// </summary>
        public string ToJson()
        {
            StringBuilder sb = new StringBuilder("{");
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                if (sb.Length > 1)
                {
                    sb.Append(",");
                }
                sb.Append(JsonString(pair.Key)).Append(":");
                if (pair.Value is int || pair.Value is long)
                {
                    sb.Append(pair.Value);
                }
                else
                {
                    sb.Append(JsonString(Convert.ToString(pair.Value)));
                }
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// 签名：ToUrl() + "&amp;key=商户密钥"，MD5，大写十六进制
        /// </summary>
        public string MakeSign()
        {
            string text = ToUrl() + "&key=" + WxPayConfig.KEY;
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
        /// 校验签名：sign存在且与本地计算结果一致
        /// </summary>
        public bool CheckSign()
        {
            // The SDK's CheckSign throws WxPayException for a missing, empty or wrong sign; this
            // stub returns false instead.
            if (!IsSet("sign"))
            {
                return false;
            }
            string sign = Convert.ToString(GetValue("sign"));
            return !string.IsNullOrEmpty(sign) && sign == MakeSign();
        }

        private static string JsonString(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.Append("\"").ToString();
        }
    }
}
