/*
 * Fade-in states; unlike FadeOut, this has an extra delayed state.
 */
namespace Bingo {
	public enum FadeIn {
		inactive,
		active,
		delayed
	}
}
