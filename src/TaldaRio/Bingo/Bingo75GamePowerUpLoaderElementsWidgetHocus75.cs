/*
 * Loader variant that drives an Animator container and Spine track 0 alongside the element loader.
 * New items set newItem and play ItemSpecialRound. The EndAnimation event returns to an idle loop
 * chosen by completion, and completion sets winRound and plays WinSpecialRound.
 */
using Spine.Unity;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
	internal class Bingo75GamePowerUpLoaderElementsWidgetHocus75 : Bingo75GamePowerUpLoaderElementsWidget
	{
		private Animator animationContainer;
		private tk2dTextMesh labelCounterContent;

		protected override void OnAwake()
		{
			base.OnAwake();

			labelCounterContent = GetChildLabel("LabelCounterContent");
			animationContainer = GetChildWidget<Animator>("AnimationContainer");
		}

		protected override void InitPowerUp(Bingo75PowerUp powerUpLoader, Bingo75PlayerPowerUpGame playerPowerUpGame)
		{
			// Flags are reset before base.InitPowerUp, because restoring elements calls the
			// AddElement override, which sets newItem again.
			animationContainer.SetBool("newItem",false);
			animationContainer.SetBool("winRound",false);

			if(powerUpAnimation != null)
				powerUpAnimation.SetAnimation(0, "IdleSpecialRound", true);

			base.InitPowerUp(powerUpLoader, playerPowerUpGame);
		}

		protected override void SetCounter(int remaining)
		{
			base.SetCounter(remaining);
			labelCounterContent.text = remaining.ToString();
		}

		/// <summary>
		/// Empty override, so reaching completion never plays the base Launch animation.
		/// </summary>
		protected override void LaunchAnimationCompleted()
		{}

		protected override void OnPowerUpAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event evt)
		{
			// Replaces the base handler, so EmitParticle events show no particles in this variant.
			if (evt.Data.Name.EqualsIgnoreCase("EndAnimation"))
			{
				animationContainer.SetBool("newItem", false);
				if (powerUpAnimation != null)
					powerUpAnimation.SetAnimation(0, !progressCompleted ? "IdleSpecialRound" : "IdleWinSpecialRound", true);
			}
		}

		protected override void AddElement(int pos, int slotValue,bool anim)
		{
			base.AddElement(pos, slotValue, anim);
			animationContainer.SetBool("newItem",true);

			if(powerUpAnimation != null)
					powerUpAnimation.SetAnimation(0, "ItemSpecialRound", false);

			// The counter label is shown once an element is added.
			labelCounter.SetActive(true);
		}

		protected override void OnCompleted()
		{
			base.OnCompleted();
			animationContainer.SetBool("winRound", true);
			if (powerUpAnimation != null)
				powerUpAnimation.SetAnimation(0, "WinSpecialRound", false);
		}
	}
}
