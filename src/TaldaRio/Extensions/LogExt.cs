using System;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// PSLog's loggers taken from the log category itself: Category.L(), .W(), .E(), .F(e).
    /// </summary>
    public static class LogExt
    {
        public static PSLog.DebugLogger L(this Enum logCat, bool cond = true)
        {
            return PSLog.L(logCat, cond);
        }

        public static PSLog.DebugLogger W(this Enum logCat, bool cond = true)
        {
            return PSLog.W(logCat, cond);
        }

        public static PSLog.DebugLogger E(this Enum logCat, bool cond = true)
        {
            return PSLog.E(logCat, cond);
        }

        /// <summary>
        /// PSLog.Format for this category.
        /// </summary>
        public static string Format(this Enum logCat, string message, params object[] args)
        {
            return PSLog.Format(logCat, message, args);
        }

        public static PSLog.DebugLogger F(this Enum logCat, Exception e)
        {
            return PSLog.F(logCat, true, e);
        }
    }
}
