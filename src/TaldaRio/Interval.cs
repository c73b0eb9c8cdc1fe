using System;

namespace TaldaRio
{
	/// <summary>
	/// Interval bound differentiator.
	/// </summary>
	public enum IntervalBounds {
		/// <summary>
		/// The bound value is excluded, the interval read [0..7) translates to value is within 0..6
		/// </summary>
		Open = 0,
		/// <summary>
		/// The bound value is included, the interval read [0..7] translates to value is within 0..7
		/// </summary>
		Closed = 1
	}
	
	/// <summary>
	/// Helper structure to test if a value is within N...M range.
	/// </summary>
	/// <typeparam name="T">A value that is IComparable</typeparam>
	/// <remarks>
	/// Provides a very simple way to check if a value lies within N...M range, you can use
	/// IntervalFactory.Build to construct an interval via a single line of code.
	/// e.g.
	///    var interval = IntervalFactory.Build&lt;int&gt;(0, 10, IntervalBounds.Closed, IntervalBounds.Open);
	///    Assert(interval.Contains(9)); //true
	///    Assert(!interval.Contains(10)); //false
	/// </remarks>
	public struct Interval<T> where T : struct, IComparable {
		
		/// <summary>
		/// Create a new interval
		/// </summary>
		/// <param name="min">Minimum value</param>
		/// <param name="max">Maximum value</param>
		/// <param name="minBound">How is minimum value bounded, where Open means that at > value and Closed means at >= value.</param>
		/// <param name="maxBound">How is maximum value bounded, where Open means that at < value and Closed means at <= value.</param>
		public Interval(T min, T max, IntervalBounds minBound, IntervalBounds maxBound) {
			// Only asserted; min greater than max still builds, and then no value can satisfy both
			// bounds.
			DebugUtils.Assert(min.CompareTo(max) <= 0, "Interval max needs to conform to min <= max");
			
			this.min = min;
			this.max = max;
			this.minBound = minBound;
			this.maxBound = maxBound;
		}
		
		/// <summary>
		/// Minimum value
		/// </summary>
		public T Min { get { return min; } }
		/// <summary>
		/// Maximum value
		/// </summary>
		public T Max { get { return max; } }
		/// <summary>
		/// How is minimum value bounded, where Open means greater than value and Closed means greater than or equal to value.
		/// </summary>
		public IntervalBounds MinBound {get { return minBound; } }
		
		/// <summary>
		/// How is maximum value bounded, where Open means that at less than value and Closed means at less than or equal to value.
		/// </summary>
		public IntervalBounds MaxBound { get { return maxBound; } }
		
		private readonly T min;
		private readonly T max;
		private readonly IntervalBounds minBound;
		private readonly IntervalBounds maxBound;
		
		/// <summary>
		/// Does the interval contain given value taking into consideration bounds.
		/// </summary>
		/// <param name="value">Value to test against</param>
		/// <returns>True if the value is within interval min and max, taking into account bounds.</returns>
		public bool Contains(T value) {
			return ContainsMin(value) && ContainsMax(value);
		}
		/// <summary>
		/// Does the value satisfy the interval minimum
		/// </summary>
		/// <param name="value">Value to test against</param>
		/// <returns>True if the value is not below interval min, taking into account its bound.</returns>
		public bool ContainsMin(T value) {
			// CompareTo is called on min, so the test reads as min <= value when Closed and min <
			// value when Open.
			return minBound == IntervalBounds.Closed ? min.CompareTo(value) <= 0 : min.CompareTo(value) < 0;
		}
		/// <summary>
		/// Does the value satisfy the interval maximum
		/// </summary>
		/// <param name="value">Value to test against</param>
		/// <returns>True if the value is not above interval max, taking into account its bound.</returns>
		public bool ContainsMax(T value) {
			// Mirrors ContainsMin; for [0..10) the value 10 fails because 10 > 10 is false.
			return maxBound == IntervalBounds.Closed ? max.CompareTo(value) >= 0 : max.CompareTo(value) > 0;
		}
		
		public override string ToString () {
			// Renders as standard notation, e.g. Closed/Open over 0 and 10 gives "[0..10)".
			return string.Format("{0}{1}..{2}{3}", minBound == IntervalBounds.Closed ? "[" : "(", min, max, maxBound == IntervalBounds.Closed ? "]" : ")");
		}
	}
	
	/// <summary>
	/// Creates interval objects
	/// </summary>
	public static class IntervalFactory {
		/// <summary>
		/// Construct a new interval value check
		/// </summary>
		/// <param name="min">Minimum value</param>
		/// <param name="max">Maximum value</param>
		/// <param name="minBound">How is minimum value bounded, where Open means greater than value and Closed means greater than or equal to value.</param>
		/// <param name="maxBound">How is maximum value bounded, where Open means that at less than value and Closed means at less than or equal to value.</param>
		public static Interval<T> Build<T>(T min, T max, IntervalBounds minBound = IntervalBounds.Closed, IntervalBounds maxBound = IntervalBounds.Closed) where T : struct, IComparable {
			// Both bounds default to Closed, so Build(0, 10) includes 0 and 10.
			return new Interval<T>(min, max, minBound, maxBound);
		}
	}
}
