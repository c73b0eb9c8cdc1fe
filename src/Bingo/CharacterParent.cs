/*
 * Where a character is placed: none, lower left or lower right.
 */
namespace Bingo {
	public enum CharacterParent {
		none,
		lowerLeft,
		lowerRight
	}
}
