// Part of the stand-in for WeChat's servers: WeChat Pay's XML and MD5 signing, a PNG for the mini-program code,
// and small hashing/random helpers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace WeChatStandIn
{
    /// <summary>WeChat Pay's message format: a flat &lt;xml&gt; of fields, signed with MD5 and the merchant key.</summary>
    public static class PayXml
    {
        public static SortedDictionary<string, string> Parse(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            var values = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element) values[node.Name] = node.InnerText;
            }
            return values;
        }

        public static string ToXml(SortedDictionary<string, string> values)
        {
            var sb = new StringBuilder("<xml>");
            foreach (var kv in values)
            {
                if (kv.Value == null) continue;
                sb.Append('<').Append(kv.Key).Append("><![CDATA[").Append(kv.Value.Replace("]]>", "]]]]><![CDATA[>")).Append("]]></").Append(kv.Key).Append('>');
            }
            return sb.Append("</xml>").ToString();
        }

        /// <summary>k1=v1&amp;k2=v2... in ASCII order of names (empty values and sign left out), &amp;key=KEY, MD5, upper-case hex.</summary>
        public static string Sign(SortedDictionary<string, string> values, string key)
        {
            var sb = new StringBuilder();
            foreach (var kv in values)
            {
                if (kv.Key == "sign" || string.IsNullOrEmpty(kv.Value)) continue;
                sb.Append(kv.Key).Append('=').Append(kv.Value).Append('&');
            }
            sb.Append("key=").Append(key);
            using (var md5 = MD5.Create())
                return Util.Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()))).ToUpperInvariant();
        }
    }

    public static class Util
    {
        private static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        public static byte[] Sha256(string text)
        {
            using (var sha = SHA256.Create()) return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        public static byte[] RandomBytes(int n)
        {
            var b = new byte[n];
            lock (rng) rng.GetBytes(b);
            return b;
        }

        public static string RandomDigits(int n)
        {
            var sb = new StringBuilder();
            foreach (byte b in RandomBytes(n)) sb.Append((char)('0' + b % 10));
            return sb.ToString();
        }

        public static string Hex(byte[] data)
        {
            var sb = new StringBuilder();
            foreach (byte b in data) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    /// <summary>Draws a square code-like picture (PNG): 16 x 16 black or white cells, one per bit of its text's hash.</summary>
    public static class Png
    {
        public static byte[] Code(string text, int width)
        {
            byte[] hash = Util.Sha256(text);
            int cell = width / 18; // a cell's width of white margin on each side
            using (var bitmap = new Bitmap(width, width))
            using (var ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    for (int i = 0; i < 256; i++)
                    {
                        if ((hash[i / 8] >> (i % 8) & 1) == 1) g.FillRectangle(Brushes.Black, (1 + i % 16) * cell, (1 + i / 16) * cell, cell, cell);
                    }
                }
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
