using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace TaldaRio.Extensions
{
    public static class ReflectionExt
    {
        /// <summary>
        /// The member's (or type's) attribute of type T, inherited ones included; null if none.
        /// </summary>
        public static T GetAttribute<T>(this MemberInfo member) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(member, typeof(T), true);
        }

        /// <summary>
        /// The object as a T, or null when it is not one.
        /// </summary>
        public static T AsClass<T>(this object obj) where T : class
        {
            return obj as T;
        }

        /// <summary>
        /// Typed copy of a hashtable (entries whose key or value is not of the types are left out).
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this Hashtable table)
        {
            var result = new Dictionary<TKey, TValue>();
            foreach (DictionaryEntry entry in table)
            {
                if (entry.Key is TKey && (entry.Value is TValue || entry.Value == null))
                    result[(TKey)entry.Key] = (TValue)entry.Value;
            }
            return result;
        }
    }
}
