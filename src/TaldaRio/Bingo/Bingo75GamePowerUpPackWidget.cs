/*
 * Power-up button bought with coins or credits. Updates enable it from the player's Active flag
 * and refresh a short localised title and an optional background sprite. A touch tries to spend
 * the stored price and fires the power-up through the scene on success. When the spend fails, it
 * records the attempted purchase in the room statistics, blinks the price label and icon three
 * times, and plays a can't-use sound.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
	internal class Bingo75GamePowerUpPackWidget : Bingo75GamePowerUpBase
	{
		private tk2dTextMesh labelTitleShort;

		public string prefix = string.Empty;

		protected override void OnAwake()
		{
			base.OnAwake();

			labelTitleShort = GetChildLabel("LabelPowerUpTitleShort");
		}

		private void UsePowerUp()
		{
			(CurrentScene as Bingo75GameScene).Map(scene => scene.OnPowerUpPressed(powerUp));

			global::Bingo.SFX.Bingo75SFX.PlayPowerUp(this.powerUp.Uid, global::Bingo.SFX.Bingo75SFX.PowerUpSFX.Press);
		}

		public override void UpdatePowerUp(Bingo75PlayerPowerUp playerPowerUp, string state,bool waitingForPowerUp, Bingo75GamePowerUpsManager managerRef)
		{
			base.UpdatePowerUp(playerPowerUp, state, waitingForPowerUp,managerRef);
			Enable(playerPowerUp.Active);
		}

		protected override void ChangePowerUp(Bingo75PlayerPowerUp playerPowerUp)
		{
			base.ChangePowerUp(playerPowerUp);

			if (labelTitleShort != null)
			{
				var room = GameClient.Instance as BingoGameClient;
				// The key combines the room name and the uid; the title is empty when the client
				// is not a BingoGameClient.
				labelTitleShort.text = room == null ? string.Empty : Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("Bingo75GameScene.PowerUp.{0}.{1}.TitleShort", room.GetRoomName(), playerPowerUp.Uid));
			}

			if (!string.IsNullOrEmpty(prefix))
				GetComponent<tk2dSprite>().SetSprite(prefix + playerPowerUp.Uid);
		}

		public override void Enable(bool enable)
		{
			base.Enable(enable);

			if (enable && !string.IsNullOrEmpty(prefix))
				GetComponent<tk2dSprite>().SetSprite(prefix + playerPowerUp.Uid);
		}

		protected override void OnPowerUpTouched()
		{
			base.OnPowerUpTouched();

			GameClient.Instance.Player.UserVariables.TrySpendCurrency(currencyType, currencyAmount, delegate
			{
				UsePowerUp();
			}, 
			delegate
			{
				this.WithScene<Bingo75GameScene>(s =>
				{
					if (currencyType == CurrencyType.Coins)
						s.CurrentRoom75Statistics.AttemptedItemBuyCoins = true;
					else
						s.CurrentRoom75Statistics.AttemptedItemBuyCredits = true;
				});

				var blink = NodeActionBlink.Create(0.5f, 1f).SetNumRepeats(3);

				var labelPriceNode = labelPrice.GetOrAddComponent<Node>();
				// Stopping running actions first keeps repeated failed taps from stacking blinks.
				labelPriceNode.StopAllActions();
				labelPriceNode.RunAction(blink);

				var spritePriceNode = spriteIconPrice.GetOrAddComponent<Node>();
				spritePriceNode.StopAllActions();
				spritePriceNode.RunAction(blink);

				global::Bingo.SFX.Bingo75SFX.PlayPowerUpCantUse();
			});
		}
	}
}
