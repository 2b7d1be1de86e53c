// Part of the stand-in for WeChat's servers: WeChat Pay's XML and MD5 signing, a hand-built PNG for the
// mini-program code, and small hashing/random helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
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

    /// <summary>Draws a square code-like picture (grey-scale PNG) whose pattern comes from the hash of its text.</summary>
    public static class Png
    {
        private const int Modules = 25;

        /// <summary>
        /// Unlike the mini-program codes WeChat returns, this picture carries nothing a scanner can
        /// read; the same text always gives the same bytes.
        /// </summary>
        public static byte[] Code(string text, int width)
        {
            // module pattern: three finder squares and hash-derived cells
            byte[] hash = Util.Sha256(text);
            var dark = new bool[Modules, Modules];
            for (int y = 0; y < Modules; y++)
            {
                for (int x = 0; x < Modules; x++)
                {
                    int bit = (y * Modules + x) % (hash.Length * 8);
                    dark[x, y] = ((hash[bit / 8] >> (bit % 8)) & 1) == 1;
                }
            }
            Finder(dark, 0, 0);
            Finder(dark, Modules - 7, 0);
            Finder(dark, 0, Modules - 7);

            int margin = width / 10;
            int cell = Math.Max(1, (width - 2 * margin) / Modules);
            margin = (width - cell * Modules) / 2;
            var raw = new byte[(width + 1) * width];
            for (int y = 0; y < width; y++)
            {
                int row = y * (width + 1);
                raw[row] = 0; // filter: none
                for (int x = 0; x < width; x++)
                {
                    int mx = (x - margin) / cell, my = (y - margin) / cell;
                    bool inside = x >= margin && y >= margin && mx < Modules && my < Modules;
                    raw[row + 1 + x] = inside && dark[mx, my] ? (byte)0 : (byte)255;
                }
            }

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var ihdr = new MemoryStream();
                WriteInt(ihdr, width);
                WriteInt(ihdr, width);
                ihdr.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5); // 8-bit grey, deflate, no filter method, no interlace
                Chunk(png, "IHDR", ihdr.ToArray());
                Chunk(png, "IDAT", Zlib(raw));
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void Finder(bool[,] dark, int x0, int y0)
        {
            for (int y = 0; y < 7; y++)
                for (int x = 0; x < 7; x++)
                    dark[x0 + x, y0 + y] = x == 0 || y == 0 || x == 6 || y == 6 || (x >= 2 && x <= 4 && y >= 2 && y <= 4);
        }

        private static byte[] Zlib(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                ms.WriteByte(0x78);
                ms.WriteByte(0x9C);
                using (var deflate = new DeflateStream(ms, CompressionMode.Compress, true)) deflate.Write(data, 0, data.Length);
                uint a = 1, b = 0;
                foreach (byte d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
                WriteInt(ms, (int)((b << 16) | a));
                return ms.ToArray();
            }
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            WriteInt(s, data.Length);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            crc = Crc(crc, typeBytes);
            crc = Crc(crc, data);
            WriteInt(s, (int)(crc ^ 0xFFFFFFFF));
        }

        private static uint Crc(uint crc, byte[] data)
        {
            foreach (byte d in data)
            {
                crc ^= d;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        private static void WriteInt(Stream s, int v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }
    }
}
