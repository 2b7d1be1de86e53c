/*
 * Turns passwords into Base64 AES ciphertext and back, using one fixed key and IV held in static
 * fields. Because of this, equal plaintexts give equal ciphertexts that can be compared directly.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Define
{
    /// <summary>
    /// 密码加密（可逆）：同一明文总是得到同一密文，登录时按密文比较
    /// </summary>
    public class EncryPassword
    {
        /// <summary>
        /// These are 32 ASCII bytes, the length Aes needs for a 256-bit key.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("syvitia.password.key.2019.aes256");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("syvitia.passw.iv");

        /// <summary>
        /// 加密，得到 Base64 字符串
        /// </summary>
        public static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, IV))
            {
                byte[] input = Encoding.UTF8.GetBytes(text);
                // TransformFinalBlock pads to a whole 16-byte block under the default PKCS7
                // padding. For example, a 5-byte password becomes 16 bytes, which is 24 Base64
                // characters.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }

        /// <summary>
        /// 解密 Encrypt 得到的字符串
        /// </summary>
        public static string Decrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            {
                byte[] input = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }
    }
}
