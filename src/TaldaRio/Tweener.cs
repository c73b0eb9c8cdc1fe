/*
 * Maps easing curves to integer ids and evaluates them. Each IEasingFunction maps elapsed time t,
 * start value b, total change c and duration d to a value; for most built-in curves t = 0 gives b
 * and t = d gives b + c, up to rounding. The static constructor registers one instance per
 * EasingFunction value in a shared dictionary that callers can extend or shrink at runtime. The
 * static helpers look a curve up by id, throwing for unknown ids, and either call it directly,
 * join EaseIn and EaseOut halves, or blend an eased curve with linear progress.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

namespace TaldaRio
{
    public static class Tweener
    {
        public enum EasingFunction
        {
            Step = 0,
            Linear,
            Sine,
            Expo,
            Circ,
            Quad,
            Cubic,
            Quart,
            Quint,
            Elastic,
            Bounce,
            Back
        }

        /// <summary>
        /// t is elapsed time, b the start value, c the total change and d the duration; data holds
        /// optional curve settings, read here only by the Expo and Elastic GetBase methods.
        /// </summary>
        public interface IEasingFunction
        {
            float EaseIn(float t, float b, float c, float d, params float[] data);
            float EaseOut(float t, float b, float c, float d, params float[] data);
        }

        public class LinearEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                return c*t/d + b;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                return c*t/d + b;
            }

            #endregion
        }

        public class StepEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            /// <summary>
            /// Jumps from 0 to 1 once alpha passes 0.5; exactly 0.5 still gives 0.
            /// </summary>
            private float StepFunction(float alpha, params float[] data)
            {
                return alpha > 0.5 ? 1 : 0;
            }

            /// <summary>
            /// t is normalized by d first, so with b = 0, c = 5, d = 2 this returns 0 up to t = 1
            /// and 5 after it.
            /// </summary>
            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                return c*StepFunction(t/d) + b;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                return c*StepFunction(t/d) + b;
            }

            #endregion
        }

        public class SineEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            /// <summary>
            /// Quarter cosine wave starting with zero slope; t = d/2 gives b + c*(1 - cos 45
            /// degrees), about 0.29 of the change.
            /// </summary>
            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                var p = (float) (-c*Math.Cos(t/d*(Math.PI/2)) + c + b);
                return p;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                var p = (float) (c*Math.Sin(t/d*(Math.PI/2)) + b);
                return p;
            }

            #endregion
        }

        public class ExpoEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            /// <summary>
            /// The sole element of data becomes the exponent base when exactly one value is given;
            /// null, empty or longer data falls back to 2.
            /// </summary>
            protected virtual float GetBase(params float[] data)
            {
                if (data != null && data.Length == 1)
                {
                    return data[0];
                }

                return 2.0f;
            }
            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                // The formula only approaches b at t = 0 (base 2 gives c/1024 + b), so that point
                // is returned exactly; at t = d the power is 1, giving b + c.
                return t == 0 ? b : (float) (c*Math.Pow(GetBase(data), 10*(t/d - 1)) + b);
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                // Mirror case: for base 2 the formula would stop at c*(1 - 1/1024) + b, so t = d
                // returns b + c directly.
                return t == d ? b + c : (float) (c*(-Math.Pow(GetBase(data), (-10*t)/d) + 1) + b);
            }

            #endregion
        }

        public class CircEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                // C# evaluates left to right, so t /= d turns t into progress u before the second
                // t is read, giving b + c*(1 - sqrt(1 - u*u)); progress outside [-1, 1] makes
                // Math.Sqrt return NaN.
                var p = (float) (-c*(Math.Sqrt(1 - (t /= d)*t) - 1) + b);
                return p;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                // Shifts to u = t/d - 1, then c*sqrt(1 - u*u) + b; progress below 0 or above 2
                // gives NaN.
                var p = (float) (c*Math.Sqrt(1 - (t = t/d - 1)*t) + b);
                return p;
            }

            #endregion
        }

        public class QuadEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                // Same in-expression normalization: c*u*u + b, so progress 0.5 gives a quarter of
                // the change.
                var p = c*(t /= d)*t + b;
                return p;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                // -c*u*(u - 2) + b: progress 0.5 gives 0.75 of the change.
                var p = -c*(t /= d)*(t - 2) + b;
                return p;
            }

            #endregion
        }

        public class CubicEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                var p = c*(t /= d)*t*t + b;
                return p;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                // With u = t/d - 1 this is c*(u^3 + 1) + b; progress 0.5 gives 0.875 of the
                // change.
                var p = c*((t = t/d - 1)*t*t + 1) + b;
                return p;
            }

            #endregion
        }

        public class QuartEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                var p = c*(t /= d)*t*t*t + b;
                return p;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                // -c*(u^4 - 1) + b with u = t/d - 1; progress 0.5 gives 1 - 0.0625 = 0.9375 of the
                // change.
                var p = -c*((t = t/d - 1)*t*t*t - 1) + b;
                return p;
            }

            #endregion
        }

        public class QuintEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                var p = c*(t /= d)*t*t*t*t + b;
                return p;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                var p = c*((t = t/d - 1)*t*t*t*t + 1) + b;
                return p;
            }

            #endregion
        }

        public class ElasticEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            protected virtual float GetBase(params float[] data)
            {
                if (data != null && data.Length == 1)
                {
                    return data[0];
                }
                return 2.0f;
            }
            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                // t is normalized in place; progress exactly 1 returns b + c without evaluating
                // the wave.
                if ((t = t/d) == 1f)
                {
                    return b + c;
                }
                // Period is 0.3 of the duration and s a quarter period; because the sine argument
                // divides by p, d cancels and the wave completes one cycle per 0.3 of progress.
                var p = d*.3;
                var s = p/4.0;

                // The t -= 1 inside Math.Pow runs before Math.Sin reads t, so both see progress
                // minus 1; with base 2 the amplitude grows from about c/1024 to c.
                var o = (float) (-(c*Math.Pow(GetBase(data), 10*(t -= 1))*Math.Sin((t*d - s)*(2*Math.PI)/p)) + b);

                return o;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                if ((t = t/d) == 1f)
                {
                    return b + c;
                }
                var p = d*.3;
                var s = p/4.0;

                // At progress 0 the sine argument is -pi/2, so the wave term is -c and the result
                // is exactly b; the swing then decays as base^(-10*progress).
                var o = (float) (c*Math.Pow(GetBase(data), -10*t)*Math.Sin((t*d - s)*(2*Math.PI)/p) + c + b);

                return o;
            }

            #endregion
        }

        public class BounceEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                // Runs EaseOut backwards in time and flips it: t = 0 gives c - c + b = b, t = d
                // gives c - 0 + b.
                var p = c - EaseOut(d - t, 0, c, d) + b;
                return p;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                // Four upward parabolas over normalized time, split at 1/2.75, 2/2.75 and
                // 2.5/2.75. Since 7.5625 = 2.75 squared, each reaches exactly 1 at its edges, and
                // the last three dip to 0.75, 0.9375 and 0.984375 of the change at their centers,
                // giving ever smaller bounces.
                if ((t /= d) < 1/2.75)
                {
                    return (float) (c*(7.5625*t*t) + b);
                }
                else if (t < 2/2.75)
                {
                    var p = (float) (c*(7.5625*(t -= 1.5f/2.75f)*t + .75) + b);
                    return p;
                }
                else if (t < 2.5/2.75)
                {
                    var p = (float) (c*(7.5625*(t -= 2.25f/2.75f)*t + .9375) + b);
                    return p;
                }
                else
                {
                    var p = (float) (c*(7.5625*(t -= 2.625f/2.75f)*t + .984375) + b);
                    return p;
                }
            }

            #endregion
        }

        public class BackEasingFunction : IEasingFunction
        {
            #region IEasingFunction Members

            public float EaseIn(float t, float b, float c, float d, params float[] data)
            {
                // s sets the overshoot: the value first moves away from the target, e.g. progress
                // 0.5 gives c*0.25*(2.70158*0.5 - 1.70158), about b - 0.088*c, before ending at b
                // + c.
                const double s = 1.70158;
                var p = (float) (c*(t /= d)*t*((s + 1)*t - s) + b);
                return p;
            }

            public float EaseOut(float t, float b, float c, float d, params float[] data)
            {
                const double s = 1.70158;
                // Mirror with u = t/d - 1: the value passes b + c and comes back; progress 0.5
                // gives about b + 1.088*c.
                var p = (float) (c*((t = t/d - 1)*t*((s + 1)*t + s) + 1) + b);
                return p;
            }

            #endregion
        }

        /// <summary>
        /// One registry shared by every caller for the life of the program; GetEasingFunction hands
        /// out the stored instances themselves.
        /// </summary>
        private static Dictionary<int, IEasingFunction> easingFuctions = new Dictionary<int, IEasingFunction>();

        /// <summary>
        /// One instance per EasingFunction value, keyed by its int, so ids 0 through 11 are taken
        /// before any custom registration.
        /// </summary>
        static Tweener()
        {
            easingFuctions.Add((int) EasingFunction.Step, new StepEasingFunction());
            easingFuctions.Add((int) EasingFunction.Linear, new LinearEasingFunction());
            easingFuctions.Add((int) EasingFunction.Sine, new SineEasingFunction());
            easingFuctions.Add((int) EasingFunction.Expo, new ExpoEasingFunction());
            easingFuctions.Add((int) EasingFunction.Circ, new CircEasingFunction());
            easingFuctions.Add((int) EasingFunction.Quad, new QuadEasingFunction());
            easingFuctions.Add((int) EasingFunction.Cubic, new CubicEasingFunction());
            easingFuctions.Add((int) EasingFunction.Quart, new QuartEasingFunction());
            easingFuctions.Add((int) EasingFunction.Quint, new QuintEasingFunction());
            easingFuctions.Add((int) EasingFunction.Elastic, new ElasticEasingFunction());
            easingFuctions.Add((int) EasingFunction.Bounce, new BounceEasingFunction());
            easingFuctions.Add((int) EasingFunction.Back, new BackEasingFunction());
        }

        /// <summary>
        /// Adds only when funcId is free and then returns true; an existing entry, built-in or
        /// custom, is kept and false is returned instead of replacing it.
        /// </summary>
        public static bool RegisterEasingFunction(int funcId, IEasingFunction func)
        {
            if (!easingFuctions.ContainsKey(funcId))
            {
                easingFuctions.Add(funcId, func);
                return true;
            }

            return false;
        }

        public static bool UnregisterEasingFunction(int funcId)
        {
            // Built-in ids can be removed too; afterwards every helper using that id throws until
            // it is registered again.
            return easingFuctions.Remove(funcId);
        }

        public static IEasingFunction GetEasingFunction(int func)
        {
            IEasingFunction easeFunc;
            if (easingFuctions.TryGetValue(func, out easeFunc))
            {
                return easeFunc;
            }

            throw new ArgumentException("Unknown easing function: " + func, "func");
        }

        /// <summary>
        /// Blends linear progress with an eased curve on the unit range. alpha is clamped to [0, 1]
        /// and accel to [-1, 1]; positive accel uses EaseIn, negative EaseOut, zero alpha itself,
        /// and |accel| weights the blend. For Quad at alpha 0.5, accel 0.5 gives Lerp(0.5, 0.25,
        /// 0.5) = 0.375 and accel -1 gives 0.75.
        /// </summary>
        public static float Ease(int func, float alpha, float accel, params float[] data)
        {
            // clamp
            alpha = Mathf.Clamp01(alpha);

            // The lookup comes before accel is checked, so an unknown id throws even when accel is
            // 0.
            var easeFunc = GetEasingFunction(func);

            accel = Mathf.Clamp(accel, -1.0f, 1.0f);
            var easeResult = accel > 0 ? easeFunc.EaseIn(alpha, 0, 1, 1) :
                accel < 0 ? easeFunc.EaseOut(alpha, 0, 1, 1) : alpha;
            return Mathf.Lerp(alpha, easeResult, Mathf.Abs(accel)); 
        }

        public static float Ease(EasingFunction func, float alpha, float accel, params float[] data)
        {
            return Ease((int) func, alpha, accel, data);
        }

        /// <summary>
        /// t is not clamped, so t = 2 extrapolates. A NaN or infinite result, such as start =
        /// +infinity with end = 0 where infinity minus infinity is NaN, is replaced by end.
        /// </summary>
        public static float Lerp(float start, float end, float t)
        {
            // some values are unhandled and can result in nan
            float cur = start + (end - start)*t;
            if (float.IsNaN(cur) || float.IsInfinity(cur))
                return end;
            return cur;
        }

        public static float EaseIn(int func, float t, float b, float c, float d, params float[] data)
        {
            return GetEasingFunction(func).EaseIn(t, b, c, d);
        }

        public static float EaseIn(EasingFunction func, float t, float b, float c, float d, params float[] data)
        {
            return EaseIn((int) func, t, b, c, d, data);
        }

        /// <summary>
        /// Unit-range form: b = 0, c = 1, d = 1, so t is progress from 0 to 1 and the result is the
        /// curve's bare shape.
        /// </summary>
        public static float EaseIn(int func, float t, params float[] data)
        {
            return EaseIn(func, t, 0, 1, 1);
        }

        public static float EaseIn(EasingFunction func, float t, params float[] data)
        {
            return EaseIn(func, t, 0, 1, 1);
        }

        public static float EaseOut(int func, float t, float b, float c, float d, params float[] data)
        {
            return GetEasingFunction(func).EaseOut(t, b, c, d);
        }

        public static float EaseOut(EasingFunction func, float t, float b, float c, float d, params float[] data)
        {
            return EaseOut((int) func, t, b, c, d, data);
        }

        public static float EaseOut(int func, float t, params float[] data)
        {
            return EaseOut(func, t, 0, 1, 1);
        }

        public static float EaseOut(EasingFunction func, float t, params float[] data)
        {
            return EaseOut(func, t, 0, 1, 1);
        }

        /// <summary>
        /// First half plays EaseIn at double speed scaled by one half; second half plays EaseOut
        /// from the midpoint, raised by c/2. For Quad on the unit range, t = 0.25 gives 0.125 and t
        /// = 0.75 gives 0.875; t = d/2 exactly takes the second branch and yields b + c/2.
        /// </summary>
        public static float EaseInOut(int func, float t, float b, float c, float d, params float[] data)
        {
            var easingFunction = GetEasingFunction(func);

            if (t < d/2)
            {
                return easingFunction.EaseIn(t*2, 0, c, d, data)*0.5f + b;
            }
            else
            {
                return easingFunction.EaseOut(t*2 - d, 0, c, d, data)*0.5f + c*0.5f + b;
            }
        }

        public static float EaseInOut(EasingFunction func, float t, float b, float c, float d, params float[] data)
        {
            return EaseInOut((int) func, t, b, c, d, data);
        }

        public static float EaseInOut(int func, float t, params float[] data)
        {
            return EaseInOut(func, t, 0, 1, 1, data);
        }

        public static float EaseInOut(EasingFunction func, float t, params float[] data)
        {
            return EaseInOut(func, t, 0, 1, 1, data);
        }

        /// <summary>
        /// Reverse order: EaseOut over the first half covering c/2 from b, then EaseIn from b + c/2
        /// covering the rest. For Quad on the unit range, t = 0.25 gives 0.375 and t = 0.75 gives
        /// 0.625.
        /// </summary>
        public static float EaseOutIn(int func, float t, float b, float c, float d, params float[] data)
        {
            var easingFunction = GetEasingFunction(func);

            if (t < d/2)
            {
                return easingFunction.EaseOut(t*2, b, c/2, d, data);
            }

            else
            {
                return easingFunction.EaseIn(t*2 - d, b + c/2, c/2, d, data);
            }
        }

        public static float EaseOutIn(EasingFunction func, float t, float b, float c, float d, params float[] data)
        {
            return EaseOutIn((int) func, t, b, c, d, data);
        }

        public static float EaseOutIn(int func, float t, params float[] data)
        {
            return EaseOutIn(func, t, 0, 1, 1, data);
        }

        public static float EaseOutIn(EasingFunction func, float t, params float[] data)
        {
            return EaseOutIn(func, t, 0, 1, 1, data);
        }
    }
}
