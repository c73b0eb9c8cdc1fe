/*
 * Loader that shows progress on a ProgressMaskBar. InitPowerUp sizes the bar to the required event
 * count and sets the current count. Later updates advance the bar and play a progress sound, but
 * only when achieved events grow.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
	internal class Bingo75GamePowerUpLoaderMaskWidget : Bingo75GamePowerUpLoaderWidget
	{
		protected ProgressMaskBar progressMaskBar;
		private int previousProgress = 0;

		protected override void OnAwake()
		{
			base.OnAwake();
			progressMaskBar = GetChildGameObject("ProgressMaskBar").GetComponent<ProgressMaskBar>();
		}

		protected override void InitPowerUp(Bingo75PowerUp powerUpLoader, Bingo75PlayerPowerUpGame playerPowerUpGame)
		{
			base.InitPowerUp(powerUpLoader, playerPowerUpGame);

			progressMaskBar.Init(powerUpLoader.AmountOfEvents);
			progressMaskBar.UpdateProgress(playerPowerUpGame.AmountOfEventsAchieved);
		}

		protected override void UpdateProgress(Bingo75PowerUp powerUpLoader, Bingo75PlayerPowerUpGame playerPowerUpGame)
		{
			base.UpdateProgress(powerUpLoader, playerPowerUpGame);

			// Only growth past previousProgress, which starts at 0, moves the bar and plays a
			// sound.
			if (previousProgress < playerPowerUpGame.AmountOfEventsAchieved)
			{
				progressMaskBar.UpdateProgress(playerPowerUpGame.AmountOfEventsAchieved);
				PlayProgressSound(powerUpLoader, playerPowerUpGame.AmountOfEventsAchieved);
				previousProgress = playerPowerUpGame.AmountOfEventsAchieved;
			}
		}

		protected virtual void PlayProgressSound(Bingo75PowerUp powerUpLoader, int progress)
		{
			var powerUpType = powerUpLoader.Uid;
			// DIRECT_MARK_AFTER_MARK_5 uses the DIRECT_MARK sounds.
			if(powerUpLoader.Uid == "DIRECT_MARK_AFTER_MARK_5")
				powerUpType = "DIRECT_MARK";
			// The sound index is progress + 2, so progress 1 plays index 3 and progress 2 plays
			// index 4.
			global::Bingo.SFX.Bingo75SFX.PlayPowerUp(powerUpType, 3 + progress - 1);
		}

		private void UsePowerUp()
		{
			(CurrentScene as Bingo75GameScene).Map(scene => scene.OnPowerUpPressed(powerUp));

			powerUpAnimation.SetAnimation(0, "Launch", false);

			var powerUpType = powerUpLoader.Uid;
			if(powerUpLoader.Uid == "DIRECT_MARK_AFTER_MARK_5")
				powerUpType = "DIRECT_MARK";
			global::Bingo.SFX.Bingo75SFX.PlayPowerUp(powerUpType, global::Bingo.SFX.Bingo75SFX.PowerUpSFX.Choose);
		}
	}
}
