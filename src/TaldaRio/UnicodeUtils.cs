/*
 * Turns escaped text back into plain characters: backslash-u hex escapes by regex, HTML entities
 * through HttpUtility.HtmlDecode.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using TaldaRio;

namespace TaldaRio
{
    public class UnicodeUtils
    {
        static MatchEvaluator cer = null;


        /// <summary>
        /// 解码Unicode编码
        /// </summary>
        public static string FromUnicodeToString(string input)
        {
            return new Regex(@"\\[uU]([0-9A-Fa-f]{4})").Replace(input,
                match => ((char)int.Parse(match.Groups[1].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// 解码Html编码
        /// </summary>
        public static string FromHtmlEncodeToString(string input)
        {
            return TaldaRio.HttpUtility.HtmlDecode(input);
        }
    }
}
