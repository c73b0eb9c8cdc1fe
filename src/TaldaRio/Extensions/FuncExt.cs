/*
 * Wraps delegates in three ways. Defaulting turns a null action into a no-op, and Precompose runs
 * a transform or side effect before the wrapped delegate. SafeInvoke and SafeApply call a delegate
 * but catch and log any exception instead of letting it propagate. Every SafeInvoke and SafeApply
 * overload funnels into the parameterless SafeInvoke, so the catch lives in one place.
 */
using System;

namespace TaldaRio.Extensions
{
    internal static class FuncExt
    {
        public static Action Defaulting(this Action f) =>
            f ?? (() => {});

        private static void Nop<T1>(T1 a) {} 
        public static Action<T1> Defaulting<T1>(this Action<T1> f) =>
            f ?? Nop;

        private static void Nop<T1, T2>(T1 a, T2 _) {}
        public static Action<T1, T2> Defaulting<T1, T2>(this Action<T1, T2> f) =>
            f ?? Nop;

        public static Func<T0, T2> Precompose<T0, T1, T2>(this Func<T1, T2> f, Func<T0, T1> r) =>
            (t0) => f(r(t0));

        public static Func<T1, T2> Precompose<T1, T2>(this Func<T1, T2> f, Action<T1> r) =>
            (t1) => { r(t1); return f(t1); };

        public static Action<T0> Precompose<T0, T1>(this Action<T1> f, Func<T0, T1> r) =>
            (t0) => f(r(t0));

        /// <summary>
        /// Delegate combination invokes r and then f with the same argument; if either is null, the
        /// other is returned alone.
        /// </summary>
        public static Action<T1> Precompose<T1>(this Action<T1> f, Action<T1> r) =>
            r + f;

        public static void SafeInvoke(this Action f)
        {
            try
            {
                f?.Invoke();
            }
#pragma warning disable 0168
            catch (Exception e)
            {
                // Any exception is logged through PSLog and swallowed, so the caller carries on as
                // if the call had returned normally.
                PSLog.F(CommonLogCategories.Core, cond: true, e: e)(PSLog.Format("Exception thrown in SafeInvoke"));
            }
#pragma warning restore 0168
        }

        public static void SafeInvoke<T1>(this Action<T1> f, T1 x1)
        {
            // The null check makes a missing delegate a silent no-op; without it, the closure
            // would throw inside SafeInvoke and the exception would be logged.
            if (f != null)
            {
                SafeInvoke(() => f(x1));
            }
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> f, T1 x1, T2 x2)
        {
            if (f != null)
            {
                SafeInvoke(() => f(x1, x2));
            }
        }

        public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> f, T1 x1, T2 x2, T3 x3)
        {
            if (f != null)
            {
                SafeInvoke(() => f(x1, x2, x3));
            }
        }

        public static void SafeInvoke<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> f, T1 x1, T2 x2, T3 x3, T4 x4)
        {
            if (f != null)
            {
                SafeInvoke(() => f(x1, x2, x3, x4));
            }
        }

        public static R SafeApply<R>(this Func<R> f)
        {
            R ret = default(R);
            if (f != null)
            {
                // ret is captured by the closure, so if f throws it stays default(R), and the
                // caller cannot tell a failure from a default result.
                SafeInvoke(() => ret = f());
            }
            return ret;
        }

        public static R SafeApply<T1, R>(this Func<T1, R> f, T1 x1) =>
            f != null ? SafeApply<R>(() => f(x1)) : default(R);

        public static R SafeApply<T1, T2, R>(this Func<T1, T2, R> f, T1 x1, T2 x2) =>
            f != null ? SafeApply<R>(() => f(x1, x2)) : default(R);

        public static R SafeInvoke<T1, T2, T3, R>(this Func<T1, T2, T3, R> f, T1 x1, T2 x2, T3 x3) =>
            f != null ? SafeApply<R>(() => f(x1, x2, x3)) : default(R);

        public static R SafeApply<T1, T2, T3, T4, R>(this Func<T1, T2, T3, T4, R> f, T1 x1, T2 x2, T3 x3, T4 x4) =>
            f != null ? SafeApply<R>(() => f(x1, x2, x3, x4)) : default(R);
    }
}
