using System;
using System.Security.Cryptography;
using System.Text;

namespace Util
{
    /// <summary>
    /// Makes keyed hashes of text.
    /// </summary>
    public class HashGenerator
    {
        /// <summary>
        /// HMAC-SHA256 of the text under the key, as upper-case hex.
        /// </summary>
        public static string GenerateHash(string key, string text)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }
    }
}
