/*
 * Parses properties-style text into a string dictionary with one key=value pair per line, undoing
 * a few backslash escapes along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;

namespace TaldaRio
{
	internal class JavaPropertiesParser
	{
		/// <summary>
		/// Lines are split on '\n' only, so with CRLF input each value keeps a trailing '\r' unless
		/// trimChars strips it. Lines without '=' are dropped, the key ends at the first '=', and a
		/// repeated key keeps its last value.
		/// </summary>
		public static Dictionary<string, string> ToDiccionary(string input, char[] trimChars = null, bool keyToLower = false)
		{
			var result = new Dictionary<string, string>();
			foreach (var line in ToLines(input.FromUnicodeToString()))
			{
				var aux = line;

				// Ignore empty lines or comments
				if (string.IsNullOrEmpty(aux) || aux.ToCharArray()[0] == '#')
				{
					continue;
				}

				//Necesario sacar esto porque el escape lo elimina.
				aux = aux.Replace(@"\n", "\n");

				//Necesario para desescapar ESCAPED_CHARS[] de los properties.
				if (aux.Contains(@"\"))
				{
					aux = UnEscapeChars(aux);
				}


				var separatorIndex = aux.IndexOf('=');
				if (separatorIndex >= 0)
				{
					var key = trimChars == null || trimChars.Length <= 0 ? aux.Substring(0, separatorIndex) : aux.Substring(0, separatorIndex).Trim(trimChars);
					result[keyToLower ? key.ToLowerInvariant() : key] = trimChars == null || trimChars.Length <= 0 ? aux.Substring(separatorIndex + 1) : aux.Substring(separatorIndex + 1).Trim(trimChars);
				}
			}

			return result;
		}

		/// <summary>
		/// While any listed escape pair remains, this removes the first backslash in the string and
		/// recurses; for example, a\=b becomes a=b.
		/// </summary>
		private static string UnEscapeChars(string str)
		{
			//Contem algum caracter ESCAPED_CHARS.
			if (!(str.Contains(@"\=") || str.Contains(@"\!") || str.Contains(@"\\r") || str.Contains(@"\:") || str.Contains(@"\#")))
			{
				return str;
			}

			var index = str.IndexOf('\\');
			str = str.Substring(0, index) + str.Substring(index + 1);

			return UnEscapeChars(str);
		}

		private static IEnumerable<String> ToLines(string input)
		{
			return (input.Split('\n') as IEnumerable<string>);
		}
	}
}
