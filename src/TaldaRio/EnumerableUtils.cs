using System.Collections.Generic;

namespace TaldaRio
{
    public static class EnumerableUtils
    {
        /// <summary>
        /// The integers from begin (inclusive) to end (exclusive).
        /// </summary>
        public static IEnumerable<int> Range(int begin, int end)
        {
            for (int i = begin; i < end; i++)
                yield return i;
        }
    }
}
