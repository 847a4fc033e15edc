/*
 * Turns a string into its MD5 hash as hexadecimal text.
 */
using System.Security.Cryptography;
using System.Text;

namespace Selvania.Common
{
    /// <summary>
    /// 加密帮助类
    /// </summary>
    public static class EncryptHelper
    {
        /// <summary>
        /// 取字符串的MD5值：UTF-8 编码，32位小写十六进制
        /// </summary>
        public static string GetMd5String(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                // A null input is hashed as the empty string instead of throwing.
                byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? string.Empty));
                StringBuilder sb = new StringBuilder(bytes.Length * 2);
                // Each byte gives two lowercase hex digits, so the 16-byte hash becomes 32
                // characters.
                foreach (byte b in bytes)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
