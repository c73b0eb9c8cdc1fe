#region using

using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Security.Permissions;

#endregion

namespace TaldaRio
{
    /// <include file='doc\HttpUtility.uex' path='docs/doc[@for="HttpUtility"]/*' />
    /// <devdoc>
    ///    <para>Provides methods for encoding and decoding URLs when processing
    ///       Web requests. This class cannot be inherited.</para>
    /// </devdoc>
    public sealed class HttpUtility
    {
        public HttpUtility()
        {
        }

        /// <summary>
        /// An entity ends at ';'; hitting another '&amp;' first means the text was not an entity.
        /// </summary>
        static char[] s_entityEndingChars = new char[]{';', '&'};

        /// <include file='doc\HttpUtility.uex' path='docs/doc[@for="HttpUtility.HtmlDecode"]/*' />
        /// <devdoc>
        /// <para>Converts a string that has been HTML-encoded for HTTP transmission into a decoded string.</para>
        /// </devdoc>
        public static string HtmlDecode(string s)
        {
            if (s == null)
                return null;

            // Fast path: with no '&' the input is returned as is, without a copy.
            if (s.IndexOf('&') < 0)
                return s;

            var output = new StringBuilder();

            HtmlDecode(s, new StringWriter(output));
            return output.ToString();
        }

        /// <include file='doc\HttpUtility.uex' path='docs/doc[@for="HttpUtility.HtmlDecode1"]/*' />
        /// <devdoc>
        /// <para>Converts a string that has been HTML-encoded for HTTP transmission into a decoded string, and sends the 
        ///    decoded string to a <see langword='TextWriter'/> output stream.</para>
        /// </devdoc>
        public static void HtmlDecode(string s, TextWriter output)
        {
            if (s == null)
                return;

            if (s.IndexOf('&') < 0)
            {
                output.Write(s);
                return;
            }

            int l = s.Length;
            for (int i = 0; i < l; i++)
            {
                char ch = s[i];

                if (ch == '&')
                {
                    // IndexOfAny searches from i + 1, so a found index is always above zero; the
                    // check really tests for a match being present.
                    int unknownEntity = s.IndexOfAny(s_entityEndingChars, i + 1);

                    if (unknownEntity > 0 && s[unknownEntity] == ';')
                    {
                        var entity = s.Substring(i + 1, unknownEntity - i - 1);

                        // Numeric form: "#65" is decimal, "#x41" is hex; both give 'A'. The cast
                        // keeps only the low 16 bits of the number.
                        if (entity.Length > 1 && entity[0] == '#')
                        {
                            try
                            {
                                if (entity[1] == 'x' || entity[1] == 'X')
                                    ch = (char) int.Parse(entity.Substring(2), NumberStyles.AllowHexSpecifier);
                                else
                                    ch = (char) int.Parse(entity.Substring(1));
                                i = unknownEntity;
                            }
                            catch (FormatException) 
                            {
                                // On a bad number i is moved past the character after '&' and
                                // nothing is written for that '&', so it and that character are
                                // dropped from the output.
                                i++; // ignore '&'
                            }
                            catch (ArgumentException)
                            {
                                i++; // ignore '&'
                            }
                            catch (OverflowException)
                            {
                                i++; // ignore '&'
                            }
                        }
                        else
                        {
                            // Named entity: the unknown ones are written back unchanged, e.g.
                            // "&foo;" stays "&foo;".
                            i = unknownEntity;
                            var newch = HtmlEntities.Lookup(entity);
                            if (newch != 0)
                            {
                                ch = newch;
                            }
                            else
                            {
                                output.Write('&');
                                output.Write(entity);
                                output.Write(';');
                                continue;
                            }
                        }
                    }
                }
                output.Write(ch);
            }
        }
    }
}
