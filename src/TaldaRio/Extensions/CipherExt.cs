/*
 * String extensions for MD5 and SHA-1 hex digests and for Base64 round trips. The MD5 and Base64
 * paths work on the UTF-8 bytes of the string.
 */
using System.Security.Cryptography;
using System.Text;
using TaldaRio.Helpers.CrossPlatform;

namespace TaldaRio.Extensions
{
    public static class CipherExt
    {
        public static string GenerateMD5(this string s)
        {
            MD5 md5 = MD5.Create();
            byte[] toCrypt = Encoding.UTF8.GetBytes(s);
            byte[] hash = md5.ComputeHash(toCrypt);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {
                // X2 gives two uppercase hex digits per byte, so the 16-byte MD5 hash always
                // becomes 32 characters.
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        public static string GenerateSHA1(this string s)
        {
            return CryptographyHelper.GenerateSHA1(s);
        }

        public static string ToBase64(this string s)
        {
            byte[] toEncode = Encoding.UTF8.GetBytes(s);
            return System.Convert.ToBase64String(toEncode);
        }

        public static string FromBase64(this string s)
        {
            // Throws FormatException for input that is not valid Base64, and decoded bytes that
            // are not valid UTF-8 become replacement characters.
            byte[] fromEncode = System.Convert.FromBase64String(s);
            return Encoding.UTF8.GetString(fromEncode);
        }
    }
}
