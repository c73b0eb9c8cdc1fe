/*
 * Shared shout keys for background music, welcome sounds, button clicks, currency gains and quiz
 * results.
 */
namespace TaldaRio {
	
	public enum CommonShouterKeys {
		BackgroundMusic,
		BackgroundMusicGame,
		BackgroundMusicEntry,
		BackgroundDoubleOrNothing,
		Welcome,
		WelcomeGame,
        ButtonClick,
		CoinsAdded,
		CreditsAdded,
		ExpAdded,
		QuizSuccess,
		QuizFailure
	}

}
