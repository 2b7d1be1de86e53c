// Part of the WxPayAPI replacement: one message of WeChat Pay (a flat <xml> of named values) and its MD5
// signature with the merchant key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace WxPayAPI
{
    /// <summary>
    /// 微信支付的一份报文：名称到值，按名称的ASCII顺序排列
    /// </summary>
    public class WxPayData : SortedDictionary<string, string>
    {
        public WxPayData() : base(StringComparer.Ordinal)
        {
        }

        /// <summary>
        /// 取值，没有这一项时为空串
        /// </summary>
        public string Value(string name)
        {
            string value;
            return TryGetValue(name, out value) && value != null ? value : "";
        }

        /// <summary>
        /// 签名：除sign外的非空项连成 a=1&amp;b=2，后接 &amp;key=商户密钥，取MD5，大写十六进制
        /// </summary>
        public string Sign()
        {
            string text = string.Join("&", this.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text + "&key=" + PayGateway.Key));
                return string.Concat(hash.Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// 报文带的sign与本地算出的一致
        /// </summary>
        public bool SignMatches()
        {
            return Value("sign") != "" && Value("sign") == Sign();
        }

        /// <summary>
        /// 写成一层 &lt;xml&gt;，值放在CDATA里
        /// </summary>
        public string ToXml()
        {
            return new XElement("xml", this.Select(p => new XElement(p.Key, new XCData(p.Value ?? "")))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// 读一层 &lt;xml&gt;（不是XML时抛出XmlException）
        /// </summary>
        public static WxPayData Parse(string xml)
        {
            WxPayData data = new WxPayData();
            foreach (XElement e in XElement.Parse(xml).Elements())
            {
                data[e.Name.LocalName] = e.Value;
            }
            return data;
        }
    }
}
