/*
 * Returns the SHA-1 hash of a string's UTF-8 bytes as lowercase hexadecimal text.
 */
using System.Security.Cryptography;
using System.Text;

namespace TaldaRio.Helpers.CrossPlatform
{
    public static class CryptographyHelper
    {
        public static string GenerateSHA1(string s)
        {
            using (var sha1 = new SHA1Managed())
            {
                var hashDigest = sha1.ComputeHash(Encoding.UTF8.GetBytes(s));
                var hashString = new StringBuilder();

                foreach (var b in hashDigest)
                {
                    // The x2 format pads each byte to two lowercase digits, so 0x0a gives "0a" and
                    // the result is always 40 characters.
                    hashString.AppendFormat("{0:x2}", b);
                }

                return hashString.ToString();
            }
        }
    }
}
