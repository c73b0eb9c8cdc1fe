using System;
using System.Collections;

namespace TaldaRio.Extensions
{
    public static class ArrayListExt
    {
        /// <summary>
        /// Typed copy of an untyped list, each item converted to T (JSON numbers come as long or double).
        /// </summary>
        public static T[] ToArray<T>(this ArrayList list)
        {
            T[] result = new T[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                result[i] = (T)Convert.ChangeType(list[i], typeof(T));
            }
            return result;
        }
    }
}
