/*
 * Collects timing statistics for one profiled stat and category, all in whole milliseconds. Each
 * Start pushes a new running stopwatch, and each Stop pops the most recent one and folds its
 * elapsed time into the count, total, last, average, minimum and maximum. Because the stopwatches
 * sit on a stack, nested Start/Stop pairs on the same instance are matched innermost-first. A Stop
 * with no pending Start is ignored. ToStringHumanReadable prints the figures one per line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using TaldaRio.Extensions;

namespace TaldaRio.Profiling
{
    public class StatData
    {
        /// <summary>
        /// Pending stopwatches, one for each Start that has no matching Stop yet.
        /// </summary>
        private Stack<Stopwatch> stopWatches;

        public string Category { get; private set; }
        public long Count { get; private set; }
        public long Accum { get; private set; }
        public long Last { get; private set; }
        public long Avg { get; private set; }
        public long Min { get; private set; }
        public long Max { get; private set; }
        public string MaxInfo { get; private set; }

        public StatData(string category)
        {
            this.Category = category;
            this.Count = 0;
            this.Accum = 0;
            this.Last = 0;
            // Sentinels chosen so that the first measured value replaces both Min and Max.
            this.Min = long.MaxValue;
            this.Max = long.MinValue;
            this.stopWatches = new Stack<Stopwatch>();
        }

        // Methods --------------------------------------------------------------
        public void Start()
        {
            var sw = new Stopwatch();
            sw.Start();
            this.stopWatches.Push(sw);
        }

        public void Stop(string info = null)
        {
            try
            {
                // Pop throws InvalidOperationException on an empty stack; the catch below turns an
                // unmatched Stop into a no-op that changes no figures.
                var sw = this.stopWatches.Pop();
                sw.Stop();
                this.Min = Math.Min(this.Min, sw.ElapsedMilliseconds);
                var oldMax = this.Max;
                this.Max = Math.Max(this.Max, sw.ElapsedMilliseconds);
                this.Accum += sw.ElapsedMilliseconds;
                this.Last = sw.ElapsedMilliseconds;
                this.Count++;
                // Integer division truncates, for example Accum 10 over Count 4 gives Avg 2.
                this.Avg = this.Accum / this.Count;

                // MaxInfo changes only when a non-null info comes with a strictly new maximum, so
                // a tie keeps the earlier info.
                if (info != null && this.Max > oldMax)
                {
                    this.MaxInfo = info;
                }
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }

        public string ToStringHumanReadable()
        {
            var sb = new StringBuilder();
            // The category line is written only when a category was set.
            if (StringUtils.IsValid(Category))
            {
                sb.AppendLineFormat(" Category: {0}", Category);
            }

            sb.AppendLineFormat(" Count: {0}", Count);
            sb.AppendLineFormat(" Avg: {0}", Avg);
            // Before any Stop, Min and Max still print their sentinel values long.MaxValue and
            // long.MinValue.
            sb.AppendLineFormat(" Min: {0}", Min);
            sb.AppendLineFormat(" Max: {0}", Max);
            sb.AppendLineFormat(" Last: {0}", Last);
            sb.AppendLineFormat(" Accum: {0}", Accum);
            if (StringUtils.IsValid(MaxInfo))
            {
                sb.AppendLineFormat(" MaxInfo: {0}", MaxInfo);
            }
            return sb.ToString();
        }
    }
}
