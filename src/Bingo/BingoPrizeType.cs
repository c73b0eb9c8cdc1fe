/*
 * Kinds of bingo prize, stored as a byte, with NONE and ALL at the ends.
 */
namespace Bingo {
	public enum BingoPrizeType : byte {
		NONE,
		COINS,
		POINTS,
		CREDITS,
		CARDS,
		ALL
	}
}
