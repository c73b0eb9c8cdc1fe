/*
 * Extension helpers for checking, converting and formatting strings, plus a pool of reusable
 * StringBuilders that callers must take with GetTempStringBuilder and give back through Release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public static class StringUtils
	{
		/// <summary>
		/// The pattern is unanchored, so IsMatch is true when any substring of the input fits it.
		/// </summary>
		public static readonly Regex EmailValidator = new Regex(@"[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,4}");

		public static bool IsEmail(this string s)
		{
			return EmailValidator.IsMatch(s);
		}

		public static bool IsPhoneNumber(this string s)
		{
			// An empty string yields true, since All holds for no characters; null throws.
			return s.All(char.IsDigit);
		}

		public static bool IsValid(this string s)
		{
			return !String.IsNullOrEmpty(s);
		}

		public static bool IsNotValid(this string s)
		{
			return !s.IsValid();
		}

		public static bool IsValidDir(this string s)
		{
			return !String.IsNullOrEmpty(s) && System.IO.Directory.Exists(s);
		}

		public static bool IsValidFile(this string s)
		{
			return !String.IsNullOrEmpty(s) && System.IO.File.Exists(s);
		}

		public static bool IsValidPath(this string s)
		{
			return s.IsValidDir() || s.IsValidFile();
		}

		public static string ToSafeString(this object obj)
		{
			if (obj == null)
			{
				return "null";
			}
			return obj.ToString();
		}

		public static bool ToBool(this string s, bool defaultValue = false)
		{
			try
			{
				// Accepts "true" or "false" in any case and returns false for null; any other text
				// throws and falls back to defaultValue.
				return Convert.ToBoolean(s);
			}
			catch
			{
				return defaultValue;
			}
		}

		public static string Capitalize(string s)
		{
			// Needs at least one character; an empty or null string throws.
			return Char.ToUpper(s.ToCharArray()[0]) + s.Substring(1);
		}

		/// <summary>
		/// The output uses the current culture's decimal separator, and only 0–3 decimals
		/// are supported; any other count uses 2. For example, 1234567 with 2 decimals gives
		/// "1.23M".
		/// </summary>
		public static string ShortenFriendlyNumber(float num, int _decimals = 2)
		{
			string number = string.Empty;

			switch (_decimals)
			{
				case 0:
					number = "0";
					break;
				case 1:
					number = "0.#";
					break;
				case 2:
					number = "0.##";
					break;
				case 3:
					number = "0.###";
					break;
				default:
					number = "0.##";
					break;
			}

			// Thresholds are tested from largest down, and negatives fall to the plain branch;
			// 999999 becomes 999.999, which rounds under "0.##" to "1000K".
			if (num >= 1000000000000f)
			{
				return (num / 1000000000000f).ToString(number) + "T";
			}
			else if (num >= 1000000000f)
			{
				return (num / 1000000000f).ToString(number) + "B";
			}
			else if (num >= 1000000f)
			{
				return (num / 1000000f).ToString(number) + "M";
			}
			else if (num >= 1000f)
			{
				return (num / 1000f).ToString(number) + "K";
			}
			else
			{
				return num.ToString(number);
			}
		}

		public static string Concatenate(this ICollection<string> items, string template, string delimited = ";")
		{
			// Each item is put into template's {0} slot before joining with the delimiter.
			return items.Select(s => String.Format(template, s)).ToList().Join(delimited);
		}

		private static ObjectCachePool<System.Text.StringBuilder> _pool = new ObjectCachePool<System.Text.StringBuilder>(10, () => new System.Text.StringBuilder());

		/// <summary>
		/// Gets a string builder from a pool.
		/// </summary>
		/// <returns>The temp string builder.</returns>
		public static System.Text.StringBuilder GetTempStringBuilder()
		{
			return _pool.GetInstance();
		}

		/// <summary>
		/// Releases a string builder and returns a string.
		/// NOTE: DO NOT keep a reference to the builder after you release it to the pool.
		/// </summary>
		/// <returns>The string.</returns>
		public static string Release(System.Text.StringBuilder b)
		{
			if (b == null)
				return null;
			var retVal = b.ToString();
			// Cleared before pooling so the next GetTempStringBuilder caller starts empty; the
			// text was captured above.
			b.Length = 0;
			_pool.Release(b);
			return retVal;
		}

		public static string ToStringHax(this System.Text.StringBuilder sb)
		{
			// Reads StringBuilder's private "_str" field by reflection; when the runtime has no
			// such field, it falls back to ToString.
			var fi = typeof(System.Text.StringBuilder).GetField("_str", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			if (fi == null) return sb.ToString();

			return fi.GetValue(sb) as string;
		}
	}
}
