/*
 * Where a bingo prize came from, stored as a byte, with NONE and ALL at the ends.
 */
namespace Bingo {
	public enum BingoPrizeOrigin : byte {
		NONE,
		GAMEPLAY,
		CHEST,
		LUCKY_BALL,
		BUY_CARD,
		ALL
	}
}
