using System;

namespace TaldaRio {
	// An inductive datatype with three implicit constructors GT, EQ, and LT.
	public struct Comparison {
		/// <summary>
		/// Only the sign is read: negative is LT, zero is EQ and positive is GT. The magnitude is
		/// kept but never inspected.
		/// </summary>
		public readonly int Ord;

		public Comparison(int ord) {
			Ord = ord;
		}

		public bool IsLT() {
			return Ord < 0;
		}

		public bool IsLE() {
			return Ord <= 0;
		}

		public bool IsEQ() {
			return Ord == 0;
		}

		public bool IsGE() {
			return Ord >= 0;
		}

		public bool IsGT() {
			return Ord > 0;
		}

		/// <summary>
		/// Inverts the comparison.
		///   - Converts LT => GT.
		///   - Converts EQ => EQ.
		///   - Converts GT => LT.
		/// </summary>
		public static Comparison operator ~(Comparison cmp) {
			// Negating int.MinValue gives int.MinValue, so ~ leaves that particular value as LT.
			return new Comparison(-cmp.Ord);
		}

		/// <summary>
		/// Composes two comparison values.
		///
		/// If the first comparison returns LT or GT then the result of that comparison is returned,
		/// else the second comparison is returned.
		/// </summary>
		public static Comparison operator |(Comparison cmp1, Comparison cmp2) {
			// Chains tie-breakers. For example, Of(a.X, b.X) | Of(a.Y, b.Y) decides on Y only when
			// X is equal. Both operands are evaluated before the call.
			return cmp1.Ord == 0 ? cmp2 : cmp1;
		}

		/// <summary>
		/// An implementation of the standard comparison function (a -> a -> Ordering)
		/// that uses the System.IComparable class interface to provide the appropriate
		/// comparison for types of kind *.
		/// </summary>
		public static Comparison Of<T>(T a, T b) where T : IComparable<T> {
			return new Comparison(a.CompareTo(b));
		}

		/// <summary>
		/// Compares two objects by comparison of a projection from them.
		/// </summary>
		/// <param name="key">A projection from objects into a comparable domain.</param>
		/// <typeparam name="T">The type of objects to compare.</typeparam>
		/// <typeparam name="TKey">The type of the projection.</typeparam>
		public static Func<T, T, Comparison> On<T, TKey>(Func<T, TKey> key) where TKey : IComparable<TKey> {
			// key is applied to both arguments on every comparison.
			return (x, y) => Of(key(x), key(y));
		}
	}
}
