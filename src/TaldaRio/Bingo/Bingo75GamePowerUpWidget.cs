/*
 * Runs one power-up slot button in the 75-ball game. It fades a shader alpha to show the enabled
 * or disabled state, keeps the use label and amount counter current, and owns a tooltip box. The
 * manager calls UpdatePowerUp with the player's power-up and the round state. That call decides
 * whether the slot is enabled and stores the manager that a later touch needs. A touch either
 * opens the tooltip through the manager or tries to spend currency, using the power-up on success
 * or flashing the price on failure.
 */
namespace TaldaRio.Bingo {
	using global::Bingo.SFX;
	using TaldaRio.Extensions;
	using System.Linq;

	class Bingo75GamePowerUpWidget : Bingo75GamePowerUpBase {
		public bool OpenPopup;

		private tk2dTextMesh labelUse;
		private tk2dTextMesh labelCounter;

		public Bingo75TooltipWidget TooltipBox { get; private set; }

		private Bingo75GamePowerUpsManager managerReference;
		CustomShader.CustomParam grayScaleControl;

		protected override void OnAwake() {
			base.OnAwake();
			// Takes the _Alpha parameter from the sprite's CustomShader when one exists; without
			// one, grayScaleControl is left unset.
			spriteItem.Map(sprite => {
				var customShader = sprite.GetComponent<CustomShader>();
				if (customShader != null) {
					grayScaleControl = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 1f));
				}
			});

			// The parameter is created at 1 but set to 0 straight away, so the slot starts faded
			// until Enable(true) raises it.
			grayScaleControl.Map(param => {
				float alpha = 0;
				param.FloatVal = alpha;
				return alpha;
			});

			labelUse = GetChildLabel("LabelUse");
			labelCounter = GetChildLabel("LabelCounterPowerUp");

			TooltipBox = GetChildWidget<Bingo75TooltipWidget>("TooltipBox");
		}

		public override void UpdatePowerUp(Bingo75PlayerPowerUp playerPowerUp, string state, bool waitingForPowerUp, Bingo75GamePowerUpsManager managerRef) {
			base.UpdatePowerUp(playerPowerUp, state, waitingForPowerUp, managerRef);

			TooltipBox.InitTooltip(powerUp);

			// OpenPopup alone enables the slot, since && binds tighter than ||. Otherwise every
			// condition must hold: Amount 2, Active, the state listed in UseWhen and
			// waitingForPowerUp false enables it, while the same values with waitingForPowerUp
			// true disable it.
			Enable(OpenPopup || playerPowerUp.Amount > 0 && powerUp != null && playerPowerUp.Active && powerUp.UseWhen.Contains(state) && !waitingForPowerUp);

			// Kept for OnPowerUpTouched, which sends popup-mode touches through this manager.
			managerReference = managerRef;
		}

		protected override void ChangePowerUp(Bingo75PlayerPowerUp playerPowerUp) {
			base.ChangePowerUp(playerPowerUp);

			// The use label appears only for power-ups that have no currency price.
			if (labelUse != null)
				labelUse.SetActive(playerPowerUp.CurrencyAmount == 0);

			if (labelCounter != null) {
				labelCounter.text = StringUtils.ToSafeString(playerPowerUp.Amount);
				labelCounter.SetActive(playerPowerUp.Amount > 0);
			}
		}

		void UsePowerUp() {
			(CurrentScene as Bingo75GameScene).Map(scene => scene.OnPowerUpPressed(powerUp));
			Bingo75SFX.PlayPowerUp(powerUp.Uid, Bingo75SFX.PowerUpSFX.Press);
		}

		public override void Enable(bool enable) {
			// Runs only when Disabled equals the requested value, so a request that matches the
			// current state as Disabled reports it skips both the base call and the alpha write;
			// alpha is 1 when enabled and 0 when disabled.
			if (Disabled == enable) {
				base.Enable(enable);

				grayScaleControl.Map(param => {
					float alpha = enable ? 1 : 0;
					param.FloatVal = alpha;
					return alpha;
				});
			}
		}

		protected override void OnActiveChanged(bool bEnable) {
			base.OnActiveChanged(bEnable);

			// Hiding the slot also closes its tooltip.
			if (!bEnable)
				HideTooltipBox();
		}

		protected override void OnPowerUpTouched() {
			base.OnPowerUpTouched();

			// In popup mode a non-store power-up opens its tooltip; store power-ups, and every
			// touch outside popup mode, go through currency spending instead.
			if (OpenPopup && !powerUp.StorePowerUp) {
				managerReference.ShowTooltip(powerUp);
			} else
				PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.TrySpendCurrency(currencyType, currencyAmount, () => {
					UsePowerUp();
				}, () => {
					this.WithScene<Bingo75GameScene>(s => {
						if (currencyType == CurrencyType.Coins) {
							s.CurrentRoom75Statistics.AttemptedItemBuyCoins = true;
						} else {
							s.CurrentRoom75Statistics.AttemptedItemBuyCredits = true;
						}
					});
					NodeAction action = NodeActionBlink.Create(0.5f, 1)
						.SetNumRepeats(3);

					// StopAllActions comes first so a repeated failed tap restarts the blink
					// rather than stacking it; both nodes receive the same action object.
					labelPrice.GetOrAddComponent<Node>().Map(o => {
						o.StopAllActions();
						o.RunAction(action);
					});

					spriteIconPrice.GetOrAddComponent<Node>().Map(o => {
						o.StopAllActions();
						o.RunAction(action);
					});

					Bingo75SFX.PlayPowerUpCantUse();
				});
		}

		public override void ShowTooltipBox() {
			base.ShowTooltipBox();

			// Works as a toggle, so calling it on an open box closes the box.
			if (TooltipBox.IsOpen)
				TooltipBox.Hide();
			else
				TooltipBox.Show();
		}

		public override void HideTooltipBox() {
			base.HideTooltipBox();

			TooltipBox.Hide();
		}

		public override bool IsTooltipOpen() {
			return TooltipBox.IsOpen;
		}
	}
}
