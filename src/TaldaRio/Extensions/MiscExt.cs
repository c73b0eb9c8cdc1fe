using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Grab bag of string, number, enum, URL and Hashtable (JSON tree) helpers.
    /// </summary>
    public static class MiscExt
    {
        #region Strings

        public static string Fmt(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Arguments are built only when the text is needed (logging).
        /// </summary>
        public static string Fmt(this string format, Func<object[]> args)
        {
            return string.Format(format, args());
        }

        /// <summary>
        /// string.Format called on the format itself: "{0}-{1}".Format(a, b).
        /// </summary>
        public static string Format(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static bool EqualsIgnoreCase(this string s, string other)
        {
            return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string s, string value)
        {
            return s != null && value != null && s.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True when the text ends with any of the suffixes.
        /// </summary>
        public static bool EndsWith(this string s, string[] suffixes, StringComparison comparison)
        {
            return suffixes.Any(suffix => s.EndsWith(suffix, comparison));
        }

        /// <summary>
        /// The text count times over: " ".Repeat(3) is three spaces.
        /// </summary>
        public static string Repeat(this string s, int count)
        {
            return count <= 0 ? string.Empty : new StringBuilder(s.Length * count).Insert(0, s, count).ToString();
        }

        /// <summary>
        /// A copy of the text (null stays null), for settings copies that share nothing.
        /// </summary>
        public static string Copy(this string s)
        {
            return s == null ? null : new string(s.ToCharArray());
        }

        /// <summary>
        /// "lobby_room" and "LOBBY ROOM" give "Lobby_room" and "Lobby Room".
        /// </summary>
        public static string ToTitleCase(this string s)
        {
            return string.IsNullOrEmpty(s) ? s : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s.ToLowerInvariant());
        }

        /// <summary>
        /// Turns a wildcard pattern (* and ?) into an anchored regular expression.
        /// </summary>
        public static string WildcardToRegex(this string pattern)
        {
            return "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        }

        /// <summary>
        /// Decodes \uXXXX escapes (as found in Java properties files).
        /// </summary>
        public static string FromUnicodeToString(this string s)
        {
            return System.Text.RegularExpressions.Regex.Replace(s, @"\\u([0-9A-Fa-f]{4})",
                m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
        }

        public static T Convert<T>(this string s, T defaultValue)
        {
            try
            {
                return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), s, true) : (T)System.Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static string[] ToLower(this string[] items)
        {
            return items.Select(s => s == null ? null : s.ToLowerInvariant()).ToArray();
        }

        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Java's Arrays.copyOfRange: from inclusive, to exclusive.
        /// </summary>
        public static T[] CopyOfRange<T>(this T[] data, int from, int to)
        {
            return data.SubArray(from, to - from);
        }

        public static string ToCSV(this IEnumerable<string> items, string delimiter = ",")
        {
            return string.Join(delimiter, items.ToArray());
        }

        public static void AppendPrefix(this IList<string> items, string prefix)
        {
            for (int i = 0; i < items.Count; i++)
                items[i] = prefix + items[i];
        }

        public static StringBuilder AppendLineFormat(this StringBuilder sb, string format, params object[] args)
        {
            return sb.AppendFormat(format, args).AppendLine();
        }

        #endregion

        #region Numbers

        /// <summary>
        /// 0.25 gives "25%".
        /// </summary>
        public static string Percentage(this float value)
        {
            return (int)Math.Round(value * 100f) + "%";
        }

        public static bool InRange(this float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// Maps value linearly from [from1, to1] onto [from2, to2].
        /// </summary>
        public static float Remap(float value, float from1, float to1, float from2, float to2)
        {
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        /// <summary>
        /// Remainder that is never negative: -1.Mod(4) is 3.
        /// </summary>
        public static int Mod(this int value, int modulus)
        {
            int r = value % modulus;
            return r < 0 ? r + modulus : r;
        }

        /// <summary>
        /// The asset bundle cache hash of a bundle version number.
        /// </summary>
        public static UnityEngine.Hash128 Hash(this int version)
        {
            return new UnityEngine.Hash128(0, 0, 0, (uint)version);
        }

        public static TimeSpan Minutes(this int minutes)
        {
            return TimeSpan.FromMinutes(minutes);
        }

        public static T ToEnum<T>(this int value)
        {
            return (T)Enum.ToObject(typeof(T), value);
        }

        #endregion

        #region Enums and types

        /// <summary>
        /// The names of the enum's values (see Name).
        /// </summary>
        public static string[] EnumNames(this Type enumType, bool asCode = true, bool overwriteEmpty = true)
        {
            return Enum.GetValues(enumType).Cast<Enum>().Select(v => v.Name(asCode, overwriteEmpty)).ToArray();
        }

        /// <summary>
        /// The value's name as written in code ("CoreTrackMutex"), or readable ("Core Track
        /// Mutex") when asCode is false. A value the enum does not name gets its number with
        /// overwriteEmpty, else an empty name.
        /// </summary>
        public static string Name(this Enum value, bool asCode = true, bool overwriteEmpty = true)
        {
            string name = Enum.GetName(value.GetType(), value);
            if (name == null)
                return overwriteEmpty ? value.ToString() : string.Empty;
            if (asCode)
                return name;
            return System.Text.RegularExpressions.Regex.Replace(name.Replace('_', ' '), "(?<=[a-z0-9])(?=[A-Z])", " ");
        }

        public static Array EnumValues(this Type enumType)
        {
            return Enum.GetValues(enumType);
        }

        #endregion

        #region Objects

        /// <summary>
        /// "Root/Child/Object": the object's place in the scene hierarchy.
        /// </summary>
        public static string GetGameObjectPath(this UnityEngine.GameObject go)
        {
            string path = go.name;
            for (var parent = go.transform.parent; parent != null; parent = parent.parent)
                path = parent.name + "/" + path;
            return path;
        }

        public static string GetGameObjectPath(this UnityEngine.Component comp)
        {
            return comp.gameObject.GetGameObjectPath();
        }

        #endregion

        #region URLs

        /// <summary>
        /// Appends the arguments to the query string ("?" or "&amp;" as needed); list values are
        /// joined with commas. Values are URL-escaped unless encode is false.
        /// </summary>
        public static string BuildURL(this string url, IDictionary<string, object> args = null, bool encode = true)
        {
            if (args == null || args.Count == 0)
                return url;
            var sb = new StringBuilder(url);
            char sep = url.Contains("?") ? '&' : '?';
            foreach (var arg in args)
            {
                sb.Append(sep).Append(arg.Key).Append('=').Append(encode ? Uri.EscapeDataString(ArgToString(arg.Value)) : ArgToString(arg.Value));
                sep = '&';
            }
            return sb.ToString();
        }

        public static string ToPostBody(this IDictionary<string, object> args)
        {
            return string.Join("&", args.Select(a => Uri.EscapeDataString(a.Key) + "=" + Uri.EscapeDataString(ArgToString(a.Value))).ToArray());
        }

        private static string ArgToString(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is string)
                return (string)value;
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is IEnumerable)
                return string.Join(",", ((IEnumerable)value).Cast<object>().Select(ArgToString).ToArray());
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region JSON trees (Hashtable / ArrayList)

        public static Hashtable FromJSONString(this string json)
        {
            // As MiniJSON: text that does not parse (e.g. an empty default) gives null.
            try { return FromToken(JToken.Parse(json)) as Hashtable; }
            catch (JsonReaderException) { return null; }
        }

        public static ArrayList ArrayFromJSONString(this string json)
        {
            return FromToken(JToken.Parse(json)) as ArrayList;
        }

        /// <summary>
        /// Hashtables, lists and plain values as JSON text.
        /// </summary>
        public static string ToJSONString(this IEnumerable tree)
        {
            return JsonConvert.SerializeObject(tree);
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var hash = new Hashtable();
                    foreach (var p in (JObject)token)
                        hash[p.Key] = FromToken(p.Value);
                    return hash;
                case JTokenType.Array:
                    var list = new ArrayList();
                    foreach (var item in (JArray)token)
                        list.Add(FromToken(item));
                    return list;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        /// <summary>
        /// Typed read of a JSON tree value: numbers are converted (JSON gives long and double),
        /// enums are read from their name or number; a missing key or a value of another type gives
        /// the default.
        /// </summary>
        public static T Get<T>(this Hashtable hash, object key, T defaultValue = default(T))
        {
            if (hash == null || key == null || !hash.ContainsKey(key))
                return defaultValue;
            object value = hash[key];
            if (value is T)
                return (T)value;
            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum)
                    return value is string ? (T)Enum.Parse(type, (string)value, true) : (T)Enum.ToObject(type, System.Convert.ToInt64(value));
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                    return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return defaultValue;
        }

        public static string GetString(this Hashtable hash, object key, string defaultValue = null)
        {
            return hash.Get(key, defaultValue);
        }

        public static int GetInt(this Hashtable hash, object key, int defaultValue = 0)
        {
            return hash.Get(key, defaultValue);
        }

        public static long GetLong(this Hashtable hash, object key, long defaultValue = 0)
        {
            return hash.Get(key, defaultValue);
        }

        public static float GetFloat(this Hashtable hash, object key, float defaultValue = 0)
        {
            return hash.Get(key, defaultValue);
        }

        public static bool GetBool(this Hashtable hash, object key, bool defaultValue = false)
        {
            return hash.Get(key, defaultValue);
        }

        public static T GetEnum<T>(this Hashtable hash, object key, T defaultValue)
        {
            return hash.Get(key, defaultValue);
        }

        public static Hashtable GetHash(this Hashtable hash, object key, Hashtable defaultValue = null)
        {
            return hash.Get(key, defaultValue);
        }

        public static ArrayList GetList(this Hashtable hash, object key, ArrayList defaultValue = null)
        {
            return hash.Get(key, defaultValue);
        }

        /// <summary>
        /// Typed copy of a JSON list value (numbers converted to T); the default when the key is
        /// missing or holds no list.
        /// </summary>
        public static List<T> GetList<T>(this Hashtable hash, object key, List<T> defaultValue)
        {
            var list = hash.GetList(key);
            if (list == null)
                return defaultValue;
            var result = new List<T>(list.Count);
            foreach (var item in list)
                result.Add(item is T || item == null ? (T)item : (T)System.Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture));
            return result;
        }

        #endregion
    }
}
