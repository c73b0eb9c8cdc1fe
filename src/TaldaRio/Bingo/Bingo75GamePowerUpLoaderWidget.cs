/*
 * Base for power-up loaders that fill up over game events before their power-up can be used.
 * UpdatePowerUpLoader initialises once and recomputes completion until it is reached. At that
 * moment it plays the launch animation if LaunchAnimationOnComplete is set, then rechecks the
 * button. UpdatePowerUp separately supplies the player's power-up, its cached room definition and
 * the tooltip. The button fades into a new state only when that state changes, and one touch fires
 * the power-up through the scene and locks the button.
 */
using System.Linq;
using UnityEngine;
using Spine;
using Spine.Unity;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
	internal class Bingo75GamePowerUpLoaderWidget : Node
	{
		protected Spine.AnimationState powerUpAnimation;

		public Bingo75TooltipWidget TooltipBox { get; private set; }
		public bool LaunchAnimationOnComplete;

		protected bool progressCompleted;

		private BingoGameClient bingoGameClient;

		protected Bingo75PowerUp powerUpLoader;
		protected Bingo75PlayerPowerUp playerPowerUp;
		protected Bingo75PowerUp powerUp;
		private Bingo75GamePowerUpsManager managerReference;

		private CustomShader.CustomParam grayScaleControl;

		private Button buttonPowerUp;

		private bool buttonPressed ;

		protected override void OnAwake()
		{
			base.OnAwake();

			bingoGameClient = gameClient as BingoGameClient;

			TooltipBox = GetChildWidget<Bingo75TooltipWidget>("TooltipBox");
			buttonPowerUp = GetChildButton("ButtonPowerUp");

			if (buttonPowerUp)
			{
				buttonPowerUp.OnTouched = delegate
				{
					OnPowerUpTouched();
				};

				// The shader parameter handle is kept so that Enable can set _Alpha to 1 when the
				// button is usable and 0 otherwise.
				buttonPowerUp.Map(sprite =>
				{
					var customShader = sprite.GetComponent<CustomShader>();
					if (customShader != null)
						grayScaleControl = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 1f));
				});
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			InitAnimation();
		}

		protected virtual void InitAnimation()
		{
			var skeleton = GetChildWidget<SkeletonAnimation>("Animation");
			powerUpAnimation = skeleton == null ? null : skeleton.AnimationState;
		}

		protected virtual void InitPowerUp(Bingo75PowerUp powerUpLoader,Bingo75PlayerPowerUpGame playerPowerUpGame)
		{
			this.powerUpLoader = powerUpLoader;
			progressCompleted = false;
		}

		public virtual void UpdatePowerUpLoader(Bingo75PowerUp powerUpLoader, Bingo75PlayerPowerUpGame playerPowerUpGame, string state, bool waitingForPowerUp, Bingo75GamePowerUpsManager managerRef)
		{
			managerReference = managerRef;

			// InitPowerUp runs only on the first call, while powerUpLoader is still null.
			if(this.powerUpLoader == null)
				InitPowerUp(powerUpLoader, playerPowerUpGame);

			// Once completed, progress is no longer recomputed, so the launch check below fires
			// only on the call that reaches completion.
			if (!progressCompleted)
			{
				UpdateProgress(powerUpLoader, playerPowerUpGame);
				if (progressCompleted && LaunchAnimationOnComplete)
					LaunchAnimationCompleted();
			}

			CheckEnableButton(state, waitingForPowerUp);
		}

		protected virtual void LaunchAnimationCompleted()
		{
			if(powerUpAnimation != null)
				powerUpAnimation.SetAnimation(0, "Launch", false);
		}

		protected virtual void UpdateProgress(Bingo75PowerUp powerUpLoader, Bingo75PlayerPowerUpGame playerPowerUpGame)
		{
			this.powerUpLoader = powerUpLoader;

			// Complete when achieved events reach the required amount; for example, 5 required and
			// 5 achieved counts as complete.
			progressCompleted = (this.powerUpLoader.AmountOfEvents <= playerPowerUpGame.AmountOfEventsAchieved);
		}

		private void CheckEnableButton(string state,bool waitingForPowerUp)
		{
			if (buttonPowerUp != null)
				Enable(progressCompleted && powerUp != null && playerPowerUp.Amount > 0 && powerUp.UseWhen.Contains(state) && !waitingForPowerUp);
		}

		public void UpdatePowerUp(Bingo75PlayerPowerUp playerPowerUp, string state, bool waitingForPowerUp)
		{
			this.playerPowerUp = playerPowerUp;

			// A uid missing from the cache leaves powerUp and the tooltip as they were.
			if (bingoGameClient.GetCachedRoomPowerUps(false).ContainsKey(playerPowerUp.Uid))
			{
				this.powerUp = bingoGameClient.GetCachedRoomPowerUps(false)[playerPowerUp.Uid];
				TooltipBox.InitTooltip(powerUp);
			}

			CheckEnableButton(state, waitingForPowerUp);
		}

		private void UsePowerUp()
		{
			// Nothing in this class clears buttonPressed, so each loader fires its power-up at
			// most once.
			if (buttonPressed)
				return;

			(CurrentScene as Bingo75GameScene).Map(scene => scene.OnPowerUpPressed(powerUp));

			LaunchAnimationCompleted();

			global::Bingo.SFX.Bingo75SFX.PlayPowerUp(this.playerPowerUp.Uid, global::Bingo.SFX.Bingo75SFX.PowerUpSFX.Activate);

			buttonPressed = true;
			Enable(false);
		}

		public void Enable(bool enable)
		{
			// Disabled equal to enable means the button is not yet in the requested state;
			// otherwise nothing runs.
			if (buttonPowerUp.Disabled == enable)
			{
				NodeActionFadeOut fadeOut = NodeActionFadeOut.Create(0.5f, Interpolator.FadeInst);

				NodeActionInvoke doSetEnable = NodeActionInvoke.Create(delegate
				{
					// After a press the button stays disabled, even when enable is true.
					buttonPowerUp.Enable(enable && !buttonPressed);
					grayScaleControl.Map(param =>{var grayscale = (enable && !buttonPressed) ? 1f : 0f; param.FloatVal = grayscale; return grayscale;});
				});

				NodeActionFadeIn fadeIn = NodeActionFadeIn.Create(0.5f, Interpolator.FadeInst);

				buttonPowerUp.RunAction(NodeActionSequence.Create(fadeOut, doSetEnable, fadeIn));
			}
		}

		private void OnPowerUpTouched()
		{
			UsePowerUp();
		}

		public Bingo75PowerUp GetPowerUp()
		{
			return powerUpLoader;
		}

		public Bingo75PlayerPowerUp GetPlayerPowerUp()
		{
			return playerPowerUp;
		}

		public void ShowTooltipBox()
		{
			if (TooltipBox == null) return;
			if (TooltipBox.IsOpen)
				TooltipBox.Hide();
			else
				TooltipBox.Show();
		}

		public void HideTooltipBox()
		{
			if (TooltipBox == null) return;
			TooltipBox.Hide();
		}
	}
}
