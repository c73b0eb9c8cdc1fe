using System;

namespace TaldaRio
{
    /// <summary>
    /// Exponential backoff between tries: min seconds before the first, doubling on each try up to
    /// max; jitter adds up to half again at random so that tries spread out.
    /// </summary>
    public class Backoff
    {
        private static readonly Random random = new Random();

        private readonly float min;
        private readonly float max;
        private int tries;

        public Backoff(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// The wait before the next try, in seconds (counts that try).
        /// </summary>
        public float Duration(bool jitter)
        {
            float duration = Math.Min(max, min * (float)Math.Pow(2, tries));
            tries++;
            if (jitter)
            {
                lock (random)
                {
                    duration *= 1f + (float)random.NextDouble() * 0.5f;
                }
            }
            return duration;
        }

        /// <summary>
        /// How many tries were retries (all but the first).
        /// </summary>
        public int GetAttemps()
        {
            return Math.Max(0, tries - 1);
        }
    }
}
