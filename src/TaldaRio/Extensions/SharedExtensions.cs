using System;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Small value helpers shared by the widgets.
    /// </summary>
    public static class SharedExtensions
    {
        /// <summary>
        /// True when the two values differ by at most epsilon.
        /// </summary>
        public static bool NearEqual(this float value, float other, float epsilon)
        {
            return Math.Abs(value - other) <= epsilon;
        }
    }
}
