/*
 * Keys for bingo sound shouts: background music variants, pickups, countdown, line and bingo wins,
 * and lucky ball and extra ball effects.
 */
namespace Bingo.SFX {
	public enum BingoShouterKeys {
		BackgroundMusicExtraBall,
		BackgroundMusicHotCard,
		Line,
		PickCoins,
		PickPoint,
		Pop,
		PowerUpCoins,
		Countdown,
		WinLine,
		Win2Lines,
		WinBingo,
		WinSuperBingo,
		LuckyBallBuy,
		LuckyBallChimes,
		LuckyBallSelect,
		LuckyBallWin,
		LuckyBallWinOpen,
		ExtraballLose,
		ExtraballWin1,
		ExtraballWin2
	}
}
