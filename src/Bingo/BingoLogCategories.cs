/*
 * Log categories for the bingo code, one per area, from Game to Bingo75.
 */
namespace Bingo {
	public enum BingoLogCategories {
		Game,
		Lounge,
		Status,
		Buy,
		Timer,
		Bingo75
	}
}
