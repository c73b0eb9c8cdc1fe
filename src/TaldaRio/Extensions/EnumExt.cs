/*
 * Converts between enum values, their underlying numbers and their names, with parse variants that
 * fall back to a caller-supplied default when parsing throws an ArgumentException.
 */
using System;

namespace TaldaRio.Extensions
{
	public static class EnumExt
	{
        public static T GetValue<T>(this Enum enumeration) =>
            (T)Convert.ChangeType(value: enumeration, conversionType: typeof(T));

        public static EnumType ToEnum<EnumType>(object value) =>
			(EnumType) Enum.ToObject(typeof (EnumType), value);
		
		public static object ToEnum(this string value, Type type, bool ignoreCase = false)
		{
			return Enum.Parse(type, value, ignoreCase);
		}

		public static T ToEnum<T>(this string value, bool ignoreCase = false)
		{
			return (T) value.ToEnum(typeof(T), ignoreCase);
		}

		/// <summary>
		/// Enum.Parse throws ArgumentException for an unknown name, an empty string or a non-enum
		/// type, and ArgumentNullException, a subclass, for null; all of these yield defaultValue.
		/// </summary>
		public static object ToEnumDefault<T>(this string value, Type type, object defaultValue, bool ignoreCase = false)
		{
			try
			{
				return value.ToEnum(type, ignoreCase);
			}
			catch (ArgumentException)
			{
				return defaultValue;
			}
		}

		public static T ToEnumDefault<T>(this string value, T defaultValue, bool ignoreCase = false)
		{
			try
			{
				return value.ToEnum<T>(ignoreCase);
			}
			catch (ArgumentException)
			{
				return defaultValue;
			}
		}
	}
}
