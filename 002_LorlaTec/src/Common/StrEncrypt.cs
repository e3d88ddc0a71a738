/*
 * Hashes a password into the fixed-length text form that is stored and compared.
 */
using System.Security.Cryptography;
using System.Text;

namespace LorlaTec.Common
{
    /// <summary>
    /// 密码只保存加密后的形式，输入的密码加密后与之比较。代码只要求同一输入得到同一结果、
    /// 不保存明文，未给出算法，这里用 SHA-256（十六进制大写），不可还原。
    /// </summary>
    public static class StrEncrypt
    {
        public static string Encrypt(string text)
        {
            using (var sha = SHA256.Create())
            {
                // Null hashes the same as an empty string; each of the 32 hash bytes becomes two
                // hex digits, 64 characters in all.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder result = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    result.Append(b.ToString("X2"));
                }
                return result.ToString();
            }
        }
    }
}
