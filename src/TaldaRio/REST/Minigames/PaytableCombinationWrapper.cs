/*
 * One paytable row. The first three entries are symbol ids, and the fourth is a raw prize divided
 * by the prize divisor. Equality compares the multiplier and the symbol sequence.
 */
using System;
using System.Collections;
using System.Linq;

namespace TaldaRio.REST.Minigames
{
	public class PaytableCombinationWrapper
	{

		public int[] Symbols;

		public PaytableCombinationWrapper(ArrayList combination, int prizeDivisor)
		{
			// Rows with fewer than four entries leave Symbols null and Multiplier 0. Entries after
			// index 3 are ignored.
			if (combination.Count >= 4)
			{
				Symbols = new int[3];
				for (int i = 0; i < 3 ; i++)
				{
					Symbols [i] = Convert.ToInt32 (combination[i]);
				}
				// The division is done in floats. For example, [2,2,2,50] with a divisor of 10
				// gives a multiplier of 5.0.
				Multiplier = (float)Convert.ToInt32 (combination [3]) / (float)prizeDivisor;
			}
		}

		public float Multiplier { get; private set; }

		public override bool Equals (object obj)
		{
			return obj != null && Equals (obj as PaytableCombinationWrapper);
		}

		public override int GetHashCode ()
		{
			// Builds the hash from the same fields Equals compares, so equal rows hash alike.
			int hash = Multiplier.GetHashCode ();
			if (Symbols != null)
				foreach (int s in Symbols)
					hash = hash * 31 + s;
			return hash;
		}

		public bool Equals (PaytableCombinationWrapper other)
		{
			return other != null && this.Multiplier == other.Multiplier
				&& (this.Symbols == other.Symbols || (this.Symbols != null && other.Symbols != null && this.Symbols.SequenceEqual (other.Symbols)));
		}

	}
}
