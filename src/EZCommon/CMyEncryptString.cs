using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace EZCommon
{
    public static class CMyEncryptString
    {
        /// <summary>
        /// AES encryption under a key made from the SHA-256 of sKey. The result is the Base64 of a
        /// fresh random IV followed by the cipher text.
        /// </summary>
        public static string Encrypt(string sKey, string sText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(sKey));
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(sText), aes.IV);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static string UrlEncode(string sText)
        {
            return WebUtility.UrlEncode(sText);
        }

        public static string HtmlEncode(string sText)
        {
            return WebUtility.HtmlEncode(sText);
        }
    }
}
