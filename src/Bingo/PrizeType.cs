/*
 * Prize kinds, with UNKNOWN at 0, then buy card, chest and lucky ball.
 */
namespace Bingo {
	public enum PrizeType {
		UNKNOWN,
		BUY_CARD,
		CHEST,
		LUCKY_BALL
	}
}
