/*
 * Easing curves that map a progress fraction in 0..1 to an eased fraction that starts at 0 and
 * ends at 1. Subclasses override Eval(t), and Eval(start, end, t) scales that fraction onto a
 * numeric range. Ready-made instances live in public static fields. GetInterpolatorTypeNames lists
 * them and GetFromTypeName fetches one by field name through reflection, so a curve can be chosen
 * from a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace TaldaRio
{
    public abstract class Interpolator
    {
        /// <summary>
        /// Reflection filter and name selector, created on the first call to
        /// GetInterpolatorTypeNames and reused after that.
        /// </summary>
        static Func<FieldInfo, bool> isInterpolatorField;
        static Func<FieldInfo, string> getFieldName;
        /// <summary>
        /// Exp presets use base 2 with exponent 10 or 5; the larger exponent bends the curve harder
        /// toward its ends.
        /// </summary>
        public static readonly Interpolator Exp10 = new Exp(2, 10);
        public static readonly Interpolator Exp10In = new ExpIn(2, 10);
        public static readonly Interpolator Exp10Out = new ExpOut(2, 10);
        public static readonly Interpolator Exp5 = new Exp(2, 5);
        public static readonly Interpolator Exp5In = new ExpIn(2, 5);
        public static readonly Interpolator Exp5Out = new ExpOut(2, 5);
        public static readonly Interpolator FadeInst = new Fade();
        public static readonly Interpolator LinearInst = new Linear();
        public static readonly Interpolator BounceInst = new Bounce();
        public static readonly Interpolator BounceInInst = new BounceIn();
        public static readonly Interpolator BounceOutInst = new BounceOut();
        public static readonly Interpolator SinInst = new Sin();
        public static readonly Interpolator SinInInst = new SinIn();
        public static readonly Interpolator SinOutInst = new SinOut();
        /// <summary>
        /// Elastic presets differ only in period. ElasticIn and ElasticOut use it as the
        /// oscillation length, while plain Elastic returns t unchanged.
        /// </summary>
        public static readonly Interpolator ElasticInst = new Elastic(1);
        public static readonly Interpolator ElasticInInst = new ElasticIn(1);
        public static readonly Interpolator ElasticOutInst = new ElasticOut(1);
        public static readonly Interpolator Elastic05Inst = new Elastic(0.5f);
        public static readonly Interpolator Elastic05InInst = new ElasticIn(0.5f);
        public static readonly Interpolator Elastic05OutInst = new ElasticOut(0.5f);
        public static readonly Interpolator Elastic06Inst = new Elastic(0.6f);
        public static readonly Interpolator Elastic06InInst = new ElasticIn(0.6f);
        public static readonly Interpolator Elastic06OutInst = new ElasticOut(0.6f);
        public static readonly Interpolator Elastic07Inst = new Elastic(0.7f);
        public static readonly Interpolator Elastic07InInst = new ElasticIn(0.7f);
        public static readonly Interpolator Elastic07OutInst = new ElasticOut(0.7f);
        public static readonly Interpolator Elastic08Inst = new Elastic(0.8f);
        public static readonly Interpolator Elastic08InInst = new ElasticIn(0.8f);
        public static readonly Interpolator Elastic08OutInst = new ElasticOut(0.8f);
        public static readonly Interpolator Elastic2Inst = new Elastic(2);
        public static readonly Interpolator Elastic2InInst = new ElasticIn(2);
        public static readonly Interpolator Elastic2OutInst = new ElasticOut(2);
        public static readonly Interpolator BackInst = new Back();
        public static readonly Interpolator BackInInst = new BackIn();
        public static readonly Interpolator BackOutInst = new BackOut();

        /// <param name="t">0 &lt;= t &lt;= 1</param>
        public abstract float Eval(float t);


        protected Interpolator()
        {
        }

        public float Eval(float start, float end, float t)
        {
            // Example: start 10, end 20 and Eval(t) = 0.5 give 15.
            float value = start + (end - start) * Eval(t);

            // A non-finite result falls back to end. For example, Exp(2, 0) has min 1 and scale 1
            // / 0 = Infinity, so Eval(t) gives 0 * Infinity = NaN and this returns end.
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                return end;
            }

            return value;
        }

        public static List<string> GetInterpolatorTypeNames()
        {
            // Only public static fields whose declared type is exactly Interpolator are kept,
            // which covers the presets above; reflection does not promise any field order.
            var fieldInfos = typeof(Interpolator).GetFields(BindingFlags.Public | BindingFlags.Static);

            if (isInterpolatorField == null)
            {
                isInterpolatorField = new Func<FieldInfo, bool>((f) => { return f.FieldType == typeof(Interpolator); });
            }

            var filteredFields = fieldInfos.Where(isInterpolatorField);
            if (getFieldName == null)
            {
                getFieldName = new Func<FieldInfo, string>(f => f.Name);
            }

            return filteredFields.Select(getFieldName).ToList();
        }

        public static Interpolator GetFromTypeName(string typeName)
        {
            // GetField matches the exact, case-sensitive public field name. An unknown name gives
            // null, and the next line then throws NullReferenceException.
            FieldInfo fi = typeof(Interpolator).GetField(typeName);
            Interpolator interpolator = fi.GetValue(null) as Interpolator;
            return interpolator;
        }

        public class Linear : Interpolator
        {
            public Linear()
            {
            }


            public override float Eval(float t)
            {
                return t;
            }
        }

        public class Fade : Interpolator
        {
            public Fade()
            {
            }


            public override float Eval(float t)
            {
                // Quintic smootherstep 6t^5 - 15t^4 + 10t^3, flat at both ends: t = 0.5 gives
                // 0.125 * (0.5 * -12 + 10) = 0.5. Clamp keeps out-of-range t inside 0..1.
                return Mathf.Clamp(t * t * t * (t * (t * 6 - 15) + 10), 0, 1);
            }
        }

        public class Exp : Interpolator
        {
            public readonly float value;
            public readonly float power;
            public readonly float min;
            public readonly float scale;

            /// <summary>
            /// min is the raw curve value at t = 0, value^-power (2^-10 ≈ 0.000977 for Exp10).
            /// scale = 1 / (1 - min) stretches the curve back so it reaches 0 and 1 at the ends.
            /// </summary>
            public Exp(float value, float power)
            {
                this.value = value;
                this.power = power;
                min = (float)Math.Pow(value, -power);
                scale = 1 / (1 - min);
            }

            public override float Eval(float t)
            {
                // The first half is an ease-in over t * 2 and the second half its mirror, each
                // scaled into half the range. t = 0.5 gives (1 - min) * scale / 2 = 0.5, and t = 1
                // gives (2 - 0) / 2 = 1.
                if (t <= 0.5f)
                {
                    return ((float)Math.Pow(value, power * (t * 2 - 1)) - min) * scale / 2;
                }
                return (2 - ((float)Math.Pow(value, -power * (t * 2 - 1)) - min) * scale) / 2;
            }
        }

        public class ExpIn : Exp
        {
            public ExpIn(float value, float power) : base(value, power)
            {
            }


            public override float Eval(float t)
            {
                // value^(power * (t - 1)) runs from min at t = 0 to 1 at t = 1; subtracting min
                // and multiplying by scale maps that to 0..1.
                return ((float)Math.Pow(value, power * (t - 1)) - min) * scale;
            }
        }

        public class ExpOut : Exp
        {
            public ExpOut(float value, float power) : base(value, power)
            {
            }


            public override float Eval(float t)
            {
                // Mirror of ExpIn: value^(-power * t) falls from 1 to min, so the result climbs
                // from 0 to 1, fast at first.
                return 1 - ((float)Math.Pow(value, -power * t) - min) * scale;
            }
        }

        public class Sin : Interpolator
        {
            public Sin()
            {
            }


            public override float Eval(float t)
            {
                // Cosine ease-in-out: t = 0, 0.5 and 1 give 0, 0.5 and 1.
                return (float)-0.5f * ((float)Math.Cos(Math.PI / 1 * t) - 1);
            }
        }

        public class SinIn : Sin
        {
            public SinIn()
            {
            }


            public override float Eval(float t)
            {
                // Quarter cosine: slow start, reaching 1 at t = 1.
                return -1 * (float)Math.Cos(t * (Math.PI / 2)) + 1;
            }
        }

        public class SinOut : Sin
        {
            public SinOut()
            {
            }


            public override float Eval(float t)
            {
                // Quarter sine: fast start, easing into 1.
                return (float)Math.Sin(t * (Math.PI / 2));
            }
        }

        public class Back : Interpolator
        {
            public readonly float overshoot;


            /// <summary>
            /// The default 1.70158 sets how far the curve dips below 0 or rises past 1.
            /// </summary>
            public Back(float overshoot = 1.70158f)
            {
                this.overshoot = overshoot;
            }


            public override float Eval(float t)
            {
                // The local copy o is scaled by 1.525 for the in-out shape, leaving the field
                // untouched for later calls.
                float o = overshoot;

                // t is rescaled to 0..2. Below 1 is the ease-in half; otherwise t - 2 runs from -1
                // to 0 for the ease-out half. An input of 0.5 lands in the second branch and gives
                // 0.5 * (-1 + 2) = 0.5.
                if ((t /= 0.5f) < 1)
                {
                    return 0.5f * (t * t * (((o *= (1.525f)) + 1) * t - o));
                }

                return 0.5f * ((t -= 2) * t * (((o *= (1.525f)) + 1) * t + o) + 2);
            }
        }

        public class BackIn : Back
        {
            public BackIn(float overshoot = 1.70158f) : base(overshoot)
            {
            }


            public override float Eval(float t)
            {
                // Dips below 0 early: with the default overshoot, t = 0.2 gives 0.04 * (0.540 -
                // 1.702) ≈ -0.046, and t = 1 gives exactly 1.
                return t * t * ((overshoot + 1) * t - overshoot);
            }
        }

        public class BackOut : Back
        {
            public BackOut(float overshoot = 1.70158f) : base(overshoot)
            {
            }


            public override float Eval(float t)
            {
                // Shifts t to -1..0 and mirrors BackIn, so the curve rises past 1 before settling.
                // t = 0 gives -1 + 1 = 0.
                return (t -= 1) * t * ((overshoot + 1) * t + overshoot) + 1;
            }
        }

        public class Elastic : Interpolator
        {
            protected float Period;


            public Elastic(float period)
            {
                Period = period;
            }


            public override float Eval(float t)
            {

                // Plain Elastic returns t unchanged; Period is read only by the subclasses below.
                return t;
            }
        }

        public class ElasticIn : Elastic
        {
            public ElasticIn(float period) : base(period)
            {
            }


            public override float Eval(float t)
            {
                float result;
                // Within 0.001 of either end the formula is skipped and t returned, pinning the
                // result to 0 and 1.
                if (Math.Abs(t) < 0.001f || Math.Abs(t - 1) < 0.001f)
                {
                    result = t;
                }
                else
                {
                    float s = Period / 4;
                    t--;

                    // After t-- the range is -1..0, so 2^(10t) grows toward 1 while the sine
                    // oscillates once per Period. With Period 1 and t = 0.5, t becomes -0.5,
                    // giving about -(1/32) * sin(-1.5π) ≈ -0.031.
                    result = -Mathf.Pow(2, 10 * t) * Mathf.Sin((t - s) * 3.1415f * 2 / Period);
                }

                return result;
            }
        }

        public class ElasticOut : Elastic
        {
            public ElasticOut(float period) : base(period)
            {
            }


            public override float Eval(float t)
            {
                float result;

                if (Math.Abs(t) < 0.001f || Math.Abs(t - 1) < 0.001f)
                {
                    result = t;
                }
                else
                {
                    float s = Period / 4;

                    // Decaying oscillation around 1: with Period 1 and t = 0.5, 2^-5 * sin(0.25 *
                    // 2π) + 1 ≈ 1.031, just above the target.
                    result = Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s) * 3.1415f * 2 / Period) + 1;
                }

                return result;
            }
        }

        public class Bounce : Interpolator
        {
            public Bounce()
            {
            }


            protected float GetBounceTime(float t)
            {
                // Four parabolas with curvature 7.5625 = 2.75². The first rises from 0 to 1 at t =
                // 1/2.75. Each later one dips to 0.75, 0.9375 and 0.984375 before returning to 1,
                // so each bounce is a quarter the depth of the one before.
                if (t < (1 / 2.75f))
                {
                    return 7.5625f * t * t;
                }
                else if (t < (2 / 2.75f))
                {
                    t -= (1.5f / 2.75f);

                    return 7.5625f * t * t + 0.75f;
                }
                else if (t < (2.5 / 2.75))
                {
                    t -= (2.25f / 2.75f);

                    return 7.5625f * t * t + 0.9375f;
                }
                else
                {
                    t -= (2.625f / 2.75f);

                    return 7.5625f * t * t + 0.984375f;
                }
            }


            public override float Eval(float t)
            {
                // Plain Bounce returns t unchanged; only BounceIn and BounceOut use GetBounceTime.
                return t;
            }
        }

        public class BounceIn : Bounce
        {
            public BounceIn()
            {
            }


            public override float Eval(float t)
            {
                float result = t;

                if (Math.Abs(t) > 0.001f && Math.Abs(t - 1) > 0.001f)
                {
                    // Mirrored in time and value, so the bounces come at the start; values within
                    // 0.001 of either end keep t.
                    result = 1 - GetBounceTime(1 - t);
                }

                return result;
            }
        }

        public class BounceOut : Bounce
        {
            public BounceOut()
            {
            }


            public override float Eval(float t)
            {
                float result = t;

                if (Math.Abs(t) > 0.001f && Math.Abs(t - 1) > 0.001f)
                {
                    // The bounces come at the end as the curve settles onto 1; values within 0.001
                    // of either end keep t.
                    result = GetBounceTime(t);
                }

                return result;
            }
        }
    }
}
