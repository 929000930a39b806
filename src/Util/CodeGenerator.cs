using System.Security.Cryptography;
using System.Text;

namespace Util
{
    /// <summary>
    /// Makes numeric keys from text.
    /// </summary>
    public class CodeGenerator
    {
        /// <summary>
        /// A key of the given number of digits, always the same for the same text: the digits of
        /// the bytes of a SHA-256 chain over the text.
        /// </summary>
        public static string GetUniqueNumericKeyOfLength(string text, int length)
        {
            StringBuilder key = new StringBuilder();
            byte[] hash = Encoding.UTF8.GetBytes(text);
            using (SHA256 sha = SHA256.Create())
            {
                while (key.Length < length)
                {
                    hash = sha.ComputeHash(hash);
                    foreach (byte b in hash)
                    {
                        if (key.Length < length)
                            key.Append(b % 10);
                    }
                }
            }

            return key.ToString();
        }
    }
}
