using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// List, set, dictionary and array helpers.
    /// </summary>
    public static class CollectionExt
    {
        /// <summary>
        /// True when index is a valid position in the list.
        /// </summary>
        public static bool InRange<T>(this IList<T> list, int index)
        {
            return list != null && index >= 0 && index < list.Count;
        }

        /// <summary>
        /// Adds the item unless the list has it already; true when it was added.
        /// </summary>
        public static bool AddUnique<T>(this List<T> list, T item)
        {
            if (list.Contains(item))
                return false;
            list.Add(item);
            return true;
        }

        public static void AddUniqueRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
                list.AddUnique(item);
        }

        /// <summary>
        /// Drops repeated items (keeping the first of each) into a new list, or into this one when
        /// inPlace is set.
        /// </summary>
        public static List<T> RemoveDuplicates<T>(this List<T> list, bool inPlace)
        {
            var unique = list.Distinct().ToList();
            if (!inPlace)
                return unique;
            list.Clear();
            list.AddRange(unique);
            return list;
        }

        public static List<string> ToLower(this List<string> items)
        {
            return items.Select(s => s == null ? null : s.ToLowerInvariant()).ToList();
        }

        public static string Join(this IEnumerable<string> items, string separator)
        {
            return string.Join(separator, items);
        }

        /// <summary>
        /// Copies the items into a list of another type (each item cast).
        /// </summary>
        public static List<TTo> To<TFrom, TTo>(this IEnumerable<TFrom> items)
        {
            return items.Select(i => (TTo)(object)i).ToList();
        }

        /// <summary>
        /// Typed copy of a JSON list: numbers are converted to T; null when an item can't be.
        /// </summary>
        public static List<T> To<T>(this ArrayList items)
        {
            try
            {
                return items.Cast<object>().Select(i => i is T ? (T)i : (T)Convert.ChangeType(i, typeof(T), CultureInfo.InvariantCulture)).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The items of an untyped queue, in order, as T.
        /// </summary>
        public static List<T> ToList<T>(this Queue queue)
        {
            return queue.Cast<T>().ToList();
        }

        /// <summary>
        /// Adds the item if missing (a set with Set semantics: adding twice is harmless).
        /// </summary>
        public static void Set<T>(this HashSet<T> set, T item)
        {
            set.Add(item);
        }

        public static T GetLastOrDefault<T>(this IList<T> list)
        {
            return list == null || list.Count == 0 ? default(T) : list[list.Count - 1];
        }

        /// <summary>
        /// Hash that is the same whatever the order of the items.
        /// </summary>
        public static int GetOrderIndependentHashCode<T>(this IEnumerable<T> items)
        {
            int hash = 0;
            foreach (var item in items)
                hash ^= item == null ? 0 : item.GetHashCode();
            return hash;
        }

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default(TValue))
        {
            TValue value;
            return key != null && dict.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Value at index in an argument list, or the default when absent or of another type.
        /// </summary>
        public static T GetOrDefault<T>(this object[] args, int index, T defaultValue = default(T))
        {
            return args != null && index < args.Length && args[index] is T ? (T)args[index] : defaultValue;
        }

        public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key) where TValue : new()
        {
            TValue value;
            if (!dict.TryGetValue(key, out value))
                dict[key] = value = new TValue();
            return value;
        }

        /// <summary>
        /// Copies every entry of other into this dictionary (overwriting) and returns it.
        /// </summary>
        public static Dictionary<TKey, TValue> Merge<TKey, TValue>(this Dictionary<TKey, TValue> dict, IDictionary<TKey, TValue> other)
        {
            if (other != null)
                foreach (var entry in other)
                    dict[entry.Key] = entry.Value;
            return dict;
        }

        /// <summary>
        /// Typed read of a string dictionary (push message data): the text is parsed to T.
        /// </summary>
        public static T GetData<T>(this IDictionary<string, string> data, string key, T defaultValue)
        {
            string value;
            if (data == null || !data.TryGetValue(key, out value) || value == null)
                return defaultValue;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
