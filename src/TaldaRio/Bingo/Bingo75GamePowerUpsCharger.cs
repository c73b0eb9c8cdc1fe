/*
 * Shows a charge meter of NumPieces animated pieces that fill as the player marks numbers. Once
 * the marks reach the required count, it shows the first usable non-store power-up with its price,
 * which the player can then use or discard. UpdatePlayerStatus is the entry point: it sets
 * visibility and the multiplier flag, skips the work when nothing relevant changed, picks the
 * power-up, and then pushes the state to the animators through SetAnimationsState, which
 * subclasses override. Use sends the room power-up to the game scene; close asks the client to
 * reset the charge.
 */
namespace TaldaRio.Bingo {
	using global::Bingo.SFX;
	using TaldaRio.Extensions;
	using System.Collections.Generic;

	public class Bingo75GamePowerUpsCharger : Node {
		const string CLOSE_BUTTON_ANALYTICS_NAME = "DiscardPowerUp";

		private BingoGameClient bingoGameClient;

		/// <summary>
		/// Must be set before OnAwake, which looks up one Animator for each child AnimPiece1
		/// through AnimPieceN.
		/// </summary>
		public int NumPieces;

		private tk2dTextMesh labelPowerUpValue;

		private tk2dSprite spritePowerUpCurrency;

		private List<UnityEngine.Animator> animatorList;

		private Button buttonUse;
		private Button buttonClose;

		private Bingo75PowerUp powerUp;
		private tk2dSprite spritePowerUp;

		protected UnityEngine.GameObject spineMultiplier;

		private bool hasPowerUp;
		protected bool multiplierActive;
		/// <summary>
		/// Starts at -1 so the unchanged-count check does not skip the first status update.
		/// </summary>
		protected int markedToPowerUp = -1;

		protected override void OnAwake() {
			base.OnAwake();
			bingoGameClient = gameClient as BingoGameClient;

			labelPowerUpValue = GetChildLabel("LabelPowerUpValue");
			spritePowerUpCurrency = GetChildSprite("SpritePowerUpCurrency");

			animatorList = new List<UnityEngine.Animator>();
			for (int i = 0; i < NumPieces; ++i)
				animatorList.Add(GetChildGameObject("AnimPiece" + (i + 1)).GetComponent<UnityEngine.Animator>());

			spritePowerUp = GetChildSprite("SpritePowerUp");
			spineMultiplier = GetChildGameObject("SpineMultiplier");

			buttonClose = GetChildButton("ButtonClose");
			buttonClose.AnalyticsName = CLOSE_BUTTON_ANALYTICS_NAME;
			buttonClose.OnTouched = delegate {
				ResetPowerUpsCharger();
			};

			buttonUse = GetChildButton("ButtonUse");
			buttonUse.OnTouched = delegate {
				UsePowerUp();
			};
		}

		public void UpdatePlayerStatus(Bingo75PlayerStatus playerStatus) {
			// A requirement of 1 or less hides the whole charger.
			this.SetActive(playerStatus.RequiredMarkToPowerUp > 1);

			bool powerUpMarked = playerStatus.MarkedToPowerUp >= playerStatus.RequiredMarkToPowerUp;

			UpdateMultiplier(playerStatus.MarkedToPowerUpMultiplier > 1);

			// The multiplier effect shows only while the multiplier is on and the charge is not
			// yet full; SetActive is called only when that changes.
			if (spineMultiplier.IsActive() != (multiplierActive && !powerUpMarked))
				spineMultiplier.SetActive(multiplierActive && !powerUpMarked);

			// Returns early when the mark count is unchanged, unless the charge is full and no
			// power-up has been found yet, so a full charger searches again on each update.
			if (markedToPowerUp == playerStatus.MarkedToPowerUp && (!powerUpMarked || hasPowerUp))
				return;

			markedToPowerUp = playerStatus.MarkedToPowerUp;

			if (powerUpMarked) {
				// A candidate must be active, have Amount above 0, be present in the room cache
				// and not be a store power-up; the first match in list order wins. hasPowerUp is
				// reassigned only while the charge is full.
				var lstPowerUps = playerStatus.PlayerPowerUps.FindAll(t => t.Active && t.Amount > 0 && bingoGameClient.GetCachedRoomPowerUps().ContainsKey(t.Uid) && !bingoGameClient.GetCachedRoomPowerUps()[t.Uid].StorePowerUp);

				if (lstPowerUps != null && lstPowerUps.Count > 0) {
					UpdatePowerUp(lstPowerUps[0]);
					hasPowerUp = true;
				} else
					hasPowerUp = false;
			}

			SetAnimationsState();
		}

		virtual protected void UpdateMultiplier(bool active) {
			multiplierActive = active;
		}

		virtual protected void SetAnimationsState() {
			if (gameObject.activeInHierarchy) {
				for (int i = 0; i < animatorList.Count; ++i) {
					if (animatorList[i].gameObject.activeInHierarchy) {
						// Pieces fill from the start: with markedToPowerUp 2 and four pieces,
						// pieces 0 and 1 are launched and pieces 2 and 3 are not.
						animatorList[i].SetBool("launched", i < markedToPowerUp);
						animatorList[i].SetBool("hasPowerUp", hasPowerUp);
					}
				}
			}
		}

		private void UpdatePowerUp(Bingo75PlayerPowerUp powerUp) {
			// Refreshes the sprite and price only when the power-up id changes; the field holds
			// the room definition, while the parameter is the player's entry.
			if (this.powerUp == null || this.powerUp.Uid != powerUp.Uid) {
				this.powerUp = bingoGameClient.GetCachedRoomPowerUps()[powerUp.Uid];
				spritePowerUp.SetSprite("Booster-" + powerUp.Uid);

				if (labelPowerUpValue != null) {
					if (powerUp.CurrencyAmount > 0) {
						labelPowerUpValue.text = powerUp.CurrencyAmount.ToStringLocale();
						// Any currency type other than COINS shows the credits icon.
						spritePowerUpCurrency.SetSprite(powerUp.CurrencyType == "COINS" ? "iconCoin" : "iconCredits");
						labelPowerUpValue.SetActive(true);
					} else
						labelPowerUpValue.SetActive(false);
				}
			}
		}

		void ResetPowerUpsCharger() {
			// Tags the close-button analytics with the power-up being discarded before asking the
			// client to reset the charge.
			buttonClose.AnalyticsData = powerUp.Uid;
			bingoGameClient.RequestBingo75PowerUpReset();
		}

		void UsePowerUp() {
			(CurrentScene as Bingo75GameScene).Map(scene => scene.OnPowerUpPressed(powerUp));
			Bingo75SFX.PlayPowerUp(powerUp.Uid, Bingo75SFX.PowerUpSFX.Press);
		}
	}
}
