/*
 * Base for purchasable power-up buttons in the 75-ball game. UpdatePowerUp receives the player's
 * power-up data. When its uid, price, currency or amount differ from the stored data, it fades the
 * button out, swaps the sprite, price and title through ChangePowerUp, and fades the button back
 * in. Enable combines the caller's flag with the client's pending-response state and shows or
 * hides a disabled overlay to match. Touch handling and the tooltip methods are empty hooks for
 * subclasses.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
	internal class Bingo75GamePowerUpBase : Button
	{
		protected BingoGameClient bingoGameClient;
		protected Bingo75PlayerPowerUp playerPowerUp;
		protected Bingo75PowerUp powerUp;

		protected tk2dSprite spriteItem;
		protected tk2dTextMesh labelPrice;
		protected tk2dSprite spriteIconPrice;
		protected tk2dTextMesh labelTitle;

		protected tk2dSprite spritePowerUpDisabled;

		protected long currencyAmount;
		protected CurrencyType currencyType;

		protected override void OnAwake()
		{
			base.OnAwake();

			bingoGameClient = gameClient as BingoGameClient;

			spriteItem = GetChildSprite("SpritePowerUpItem");
			labelPrice = GetChildLabel("LabelPowerUpPrice");
			spriteIconPrice = GetChildSprite("SpriteIconPrice");
			labelTitle = GetChildLabel("LabelPowerUpTitle");

			spritePowerUpDisabled = GetChildSprite("SpriteDisabled");

			OnTouched = delegate { OnPowerUpTouched(); };
			// Buttons start disabled until an update enables them.
			Enable(false);
		}

		public virtual void UpdatePowerUp(Bingo75PlayerPowerUp playerPowerUp, string state,bool waitingForPowerUp, Bingo75GamePowerUpsManager managerRef)
		{
			// The first call always counts as a change, because no player power-up is stored yet.
			if ((this.playerPowerUp == null) || (this.playerPowerUp.Uid != playerPowerUp.Uid) || (this.playerPowerUp.CurrencyAmount != playerPowerUp.CurrencyAmount) || (this.playerPowerUp.CurrencyType != playerPowerUp.CurrencyType) || (this.playerPowerUp.Amount != playerPowerUp.Amount))
			{
				NodeActionFadeOut fadeOut = NodeActionFadeOut.Create(0.5f, Interpolator.FadeInst);
				// The swap runs between the two fades using the captured new data, so the old
				// content stays on screen until the fade-out ends.
				NodeActionInvoke doChange = NodeActionInvoke.Create(() => ChangePowerUp(playerPowerUp));
				NodeActionFadeIn fadeIn = NodeActionFadeIn.Create(1f, Interpolator.FadeInst);
                RunAction(NodeActionSequence.Create(fadeOut, doChange, fadeIn));

				// If the uid is not among the cached room power-ups, powerUp keeps its previous
				// value.
				if(bingoGameClient.GetCachedRoomPowerUps(false).ContainsKey(playerPowerUp.Uid))
					this.powerUp = bingoGameClient.GetCachedRoomPowerUps(false)[playerPowerUp.Uid];
			}

			this.playerPowerUp = playerPowerUp;
		}

		protected virtual void ChangePowerUp(Bingo75PlayerPowerUp playerPowerUp)
		{
			currencyAmount = playerPowerUp.CurrencyAmount;
			// Any currency string other than COINS is treated as credits.
			currencyType = playerPowerUp.CurrencyType == "COINS" ? CurrencyType.Coins : CurrencyType.Credits;

			if (spriteItem != null)
				spriteItem.SetSprite("Booster-" + playerPowerUp.AlternativeUid);

			if (labelPrice != null)
			{
				labelPrice.text = StringUtils.ToSafeString(playerPowerUp.CurrencyAmount);

				spriteIconPrice.SetSprite(playerPowerUp.CurrencyType == "COINS" ? "iconCoin" : "iconCredits");
				// A price of zero hides the price label.
				labelPrice.SetActive(playerPowerUp.CurrencyAmount > 0);
			}

			if (labelTitle != null)
				labelTitle.text = Bingo75GameScene.GetPowerUpName(playerPowerUp.Uid);
		}

		public override void Enable(bool enable)
		{
			// While the client is waiting for a power-up response, the button stays disabled
			// whatever enable says.
			base.Enable(enable && !bingoGameClient.WaitingForPowerUpResponse);

			spritePowerUpDisabled.SetActive(Disabled);
		}

		public Bingo75PowerUp GetPowerUp()
		{
			return powerUp;
		}

		protected virtual void OnPowerUpTouched()
		{}

		public virtual void ShowTooltipBox()
		{}

		public virtual void HideTooltipBox()
		{}

		public virtual bool IsTooltipOpen()
		{
			return false;
		}
	}
}
