/*
 * Regex subclass whose constructors first turn a wildcard pattern into a regular expression with
 * the WildcardToRegex extension.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System.Text.RegularExpressions;

namespace TaldaRio
{
    public class Wildcard : Regex
    {
        public Wildcard(string pattern)
            : base(pattern.WildcardToRegex())
        {

        }

        public Wildcard(string pattern, RegexOptions options)
            : base(pattern.WildcardToRegex(), options)
        {

        }
    }
}
