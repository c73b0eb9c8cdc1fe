/*
 * Adds LINQ-style helpers over sequences: random picking and shuffling, null-tolerant enumeration,
 * keyed minimum and maximum, lockstep zipping and cartesian products, indexed iteration and
 * folding, and comma joining. The iterator methods are lazy and run only when enumerated. Consume
 * forces such a sequence, which is how ZipWith_ executes its side-effecting actions. Pair and
 * Tuple3 results come from TupleFactory.Create.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace TaldaRio.Extensions
{
    public static class EnumerableExt
    {
        /// <summary>
        /// UnityEngine.Random.Range with int arguments excludes the upper bound, so the index falls
        /// in 0..count-1, and an empty sequence yields default(T). A sequence that is not a list is
        /// enumerated twice, once by Count and once by ElementAt.
        /// </summary>
        public static T PickRandom<T>(this IEnumerable<T> e)
        {
            var count = e.Count();
            return count <= 0 ? default(T) : e.ElementAt(UnityEngine.Random.Range(0, count));
        }

        public static T PickRandomAndRemove<T>(this List<T> e)
        {
            var val = e.PickRandom();
            // A default(T) result from PickRandom is treated as an empty list, so only a
            // non-default pick is removed. Remove deletes the first equal element, which with
            // duplicates may not be the slot that was picked.
            if (!EqualityComparer<T>.Default.Equals(val, default(T)))
            {
                e.Remove(val);
                return val;
            }
            return default(T);
        }

        public static IEnumerable<T> NullToEmpty<T>(this IEnumerable<T> e)
        {
            if (e == null)
            {
                yield break;
            }
            foreach (T t in e)
            {
                yield return t;
            }
        }

        public static T FirstOrNull<T>(this IEnumerable<T> e) where T : class
        {
            foreach (T t in e)
            {
                return t;
            }
            return default(T);
        }

        public static bool IsEmpty<T>(this IEnumerable<T> enumerable) => !enumerable.Any();

        /// <summary>
        /// def is returned only for an empty sequence, because isFirst makes the first element
        /// replace it unconditionally. Only a strictly smaller item replaces the result, so ties
        /// keep the earliest. For keys 3, 1, 1 the first 1 wins.
        /// </summary>
        public static T MinByOrDef<T>(this IEnumerable<T> e, T def, Func<T, T, Comparison> cmp)
        {
            bool isFirst = true;
            T result = def;
            foreach (T t in e)
            {
                if (isFirst || cmp(t, result).IsLT())
                {
                    result = t;
                    isFirst = false;
                }
            }
            return result;
        }

        public static T MinOnOrDef<T, TKey>(this IEnumerable<T> e, T def, Func<T, TKey> key) where TKey : IComparable<TKey> =>
            e.MinByOrDef<T>(def, Comparison.On<T, TKey>(key));

        /// <summary>
        /// Mirrors MinByOrDef: only a strictly greater item replaces the result, so ties keep the
        /// earliest, and def is returned only for an empty sequence.
        /// </summary>
        public static T MaxByOrDef<T>(this IEnumerable<T> e, T def, Func<T, T, Comparison> cmp)
        {
            bool isFirst = true;
            T result = def;
            foreach (T t in e)
            {
                if (isFirst || cmp(t, result).IsGT())
                {
                    result = t;
                    isFirst = false;
                }
            }
            return result;
        }

        public static T MaxOnOrDef<T, TKey>(this IEnumerable<T> e, T def, Func<T, TKey> key) where TKey : IComparable<TKey> =>
            e.MaxByOrDef<T>(def, Comparison.On<T, TKey>(key));

        /// <summary>
        /// Drives a lazy sequence to its end purely for its side effects, disposing the enumerator
        /// even if iteration throws.
        /// </summary>
        public static void Consume(this IEnumerable e)
        {
            IEnumerator enumerator = e.GetEnumerator();
            try
            {
                object current = null;
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                }
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// e2 is re-enumerated once per element of e1, so it must be repeatable; for example, two
        /// and three elements give six results in row-major order.
        /// </summary>
        public static IEnumerable<R> ProductWith<T1, T2, R>(this IEnumerable<T1> e1, IEnumerable<T2> e2, Func<T1, T2, R> f)
        {
            foreach (T1 t1 in e1)
            {
                foreach (T2 t2 in e2)
                {
                    yield return f(t1, t2);
                }
            }
        }

        public static IEnumerable<Pair<T1, T2>> Product<T1, T2>(this IEnumerable<T1> e1, IEnumerable<T2> e2) =>
            e1.ProductWith(e2, new Func<T1, T2, Pair<T1, T2>>(TupleFactory.Create));

        public static IEnumerable<R> ZipWith<T1, T2, R>(this IEnumerable<T1> e1, IEnumerable<T2> e2, Func<T1, T2, R> f)
        {
            using (IEnumerator<T1> iter1 = e1.GetEnumerator())
            using (IEnumerator<T2> iter2 = e2.GetEnumerator())
            {
                // The && short-circuit stops at the first exhausted sequence, so lengths 3 and 5
                // give 3 results; e1 is advanced before e2 is checked.
                while (iter1.MoveNext() && iter2.MoveNext())
                {
                    yield return f(iter1.Current, iter2.Current);
                }
            }
        }

        /// <summary>
        /// ZipWith is lazy, so only Consume actually invokes f; Unit.U just fills the Func result
        /// slot.
        /// </summary>
        public static void ZipWith_<T1, T2>(this IEnumerable<T1> e1, IEnumerable<T2> e2, Action<T1, T2> f) =>
            e1.ZipWith(e2, (a, b) => { f(a, b); return Unit.U; }).Consume();

        public static IEnumerable<Pair<T1, T2>> Zip<T1, T2>(this IEnumerable<T1> e1, IEnumerable<T2> e2) =>
            e1.ZipWith(e2, new Func<T1, T2, Pair<T1, T2>>(TupleFactory.Create));

        public static IEnumerable<R> ZipWith<T1, T2, T3, R>(this IEnumerable<T1> e1, IEnumerable<T2> e2, IEnumerable<T3> e3, Func<T1, T2, T3, R> f)
        {
            using (IEnumerator<T1> iter1 = e1.GetEnumerator())
            using (IEnumerator<T2> iter2 = e2.GetEnumerator())
            using (IEnumerator<T3> iter3 = e3.GetEnumerator())
            {
                while (iter1.MoveNext() && iter2.MoveNext() && iter3.MoveNext())
                {
                    yield return f(iter1.Current, iter2.Current, iter3.Current);
                }
            }
        }

        public static void ZipWith_<T1, T2, T3>(this IEnumerable<T1> e1, IEnumerable<T2> e2, IEnumerable<T3> e3, Action<T1, T2, T3> f) =>
            e1.ZipWith(e2, e3, (a, b, c) => { f(a, b, c); return Unit.U; }).Consume();

        public static IEnumerable<Tuple3<T1, T2, T3>> Zip<T1, T2, T3>(this IEnumerable<T1> e1, IEnumerable<T2> e2, IEnumerable<T3> e3) =>
            e1.ZipWith(e2, e3, new Func<T1, T2, T3, Tuple3<T1, T2, T3>>(TupleFactory.Create));

        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> f)
        {
            foreach (T t in enumerable) { f(t); }
        }

        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<int, T> f)
        {
            int i = 0;
            foreach (T t in enumerable) { f(i++, t); }
        }


        /// <summary>
        /// Folds with the element index. The lambda captures acc and reassigns it on each ForEach
        /// step, so f always sees the previous result; summing i over three items adds 0+1+2 = 3 to
        /// the seed.
        /// </summary>
        public static Acc Aggregate<Acc, T>(this IEnumerable<T> enumerable, Acc acc, Func<Acc, int, T, Acc> f)
        {
            enumerable.ForEach((i, e) => acc = f(acc, i, e));
            return acc;
        }

        public static string CommaSeparated<T>(this IEnumerable<T> enumerable) where T : class
        {
            // Each item is appended with a trailing ", " and then the last two characters are cut,
            // so x and y become "x, y"; an empty sequence returns the empty string unchanged.
            var str = enumerable.Aggregate(string.Empty, (s, o) => $"{s}{o}, ");
            return (str != string.Empty) ? str.Substring(0, str.Length - 2) : str;
        }

        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
        {
            Random rng = new Random();
            return source.Shuffle(rng);
        }

        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
        {
            // The arguments are checked here, outside the iterator, so null errors surface at the
            // call rather than on first enumeration.
            if (source == null) throw new ArgumentNullException("source");
            if (rng == null) throw new ArgumentNullException("rng");

            return ShuffleIterator(source, rng);
        }

        private static IEnumerable<T> ShuffleIterator<T>(this IEnumerable<T> source, Random rng)    
        {
            List<T> buffer = source.ToList();
            for (int i = 0; i < buffer.Count; i++)
            {
                // Picks from the unused slots i..end and yields that item, then moves buffer[i]
                // into slot j, since slot i is never read again. For [a,b,c] with j=2, c is
                // yielded and the buffer becomes [a,b,a], which leaves b and a for the next steps.
                int j = rng.Next(i, buffer.Count);
                yield return buffer[j];

                buffer[j] = buffer[i];
            }
        }

        public static int IndexOf<T>(this IEnumerable<T> source, T value)
        {
            for (int i = 0; i < source.Count(); ++i)
            {
                if (source.ElementAt(i).Equals(value))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
