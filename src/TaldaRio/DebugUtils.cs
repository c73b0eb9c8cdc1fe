using System;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Assertions and exception logging that report and carry on (nothing is thrown).
    /// </summary>
    public static class DebugUtils
    {
        public static void Assert(bool condition, string message, params object[] args)
        {
            if (!condition)
                Assert(message, args);
        }

        /// <summary>
        /// An assertion that always fails: the message is logged as an error.
        /// </summary>
        public static void Assert(string message, params object[] args)
        {
            Debug.LogError("Assertion failed: " + (args != null && args.Length > 0 ? string.Format(message, args) : message));
        }

        public static void LogException(Exception e)
        {
            Debug.LogException(e);
        }

        public static void LogException(string message, Exception e)
        {
            Debug.LogError(message);
            Debug.LogException(e);
        }
    }
}
