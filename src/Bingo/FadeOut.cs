/*
 * Fade-out states: inactive or active, with no delayed state.
 */
namespace Bingo {
	public enum FadeOut {
		inactive,
		active
	}
}
