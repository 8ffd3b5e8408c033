/*
 * Returns the 32-byte SHA-256 digest of a string's UTF-8 bytes.
 */
using System.Text;

namespace Registrierkassa.Signatur
{
    public class SHA256
    {
        public static byte[] ComputeHash(string text)
        {
            // The library type is fully qualified because this class's own name hides it.
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }
    }
}
