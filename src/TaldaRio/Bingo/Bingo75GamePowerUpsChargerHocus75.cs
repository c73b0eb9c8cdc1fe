/*
 * Replaces the charger's piece animation with a Spine character. A new mark starts a one-shot
 * punch, and the punch's events fire a particle burst and then return the character to a looping
 * idle. isPunching keeps a punch from restarting while it plays, and the base piece animators
 * update only when the punch ends or the particles switch off. The multiplier flag picks between
 * the Idle1/Punch1 and Idle2/Punch2 variants.
 */
namespace TaldaRio.Bingo {
	using TaldaRio.Extensions;
	using Spine.Unity;
	using UnityEngine;
	using Spine;

	public class Bingo75GamePowerUpsChargerHocus75 : Bingo75GamePowerUpsCharger {

		public float TimeToDeactivateParticles = 1f;

		SkeletonAnimation characterAnimation;
		private Spine.AnimationState characterAnimationState;

		MoveParticles particlePunch;

		GameObject particleMagicSmokeBack;

		SkeletonAnimation multiplierAnimation;

		private bool isPunching;

		protected override void OnAwake() {
			base.OnAwake();

			characterAnimation = GetChildGameObject("SpineAnimationCharacter").GetComponent<SkeletonAnimation>();

			particlePunch = GetChildGameObject("ParticlePunch").GetComponent<MoveParticles>();
			particlePunch.SetActive(false);

			particleMagicSmokeBack = GetChildGameObject("ParticleMagicSmokeBack");

			multiplierAnimation = spineMultiplier.GetComponent<SkeletonAnimation>();
		}

		protected override void OnStart() {
			base.OnStart();

			// The animation state is read here in OnStart, and the event handler and animation
			// calls use it from then on.
			characterAnimationState = characterAnimation.AnimationState;
			characterAnimationState.Event += OnCharacterAnimationEvent;
		}

		private void OnCharacterAnimationEvent(TrackEntry trackEntry, Spine.Event evt) {
			OnAnimationEvent(evt.Data.Name);
		}

		protected void OnAnimationEvent(string eventName) {
			switch (eventName) {
				case "EventEndPunch":
					characterAnimationState.SetAnimation(0, multiplierActive ? "Idle2" : "Idle1", true);
					base.SetAnimationsState();
					break;

				case "EventParticleExplosion":
					particlePunch.SetActive(true);
					particlePunch.StartParticles();

					// Invoke finds the method by its name, so renaming DeactivateParticles would
					// break this timer.
					Invoke("DeactivateParticles", TimeToDeactivateParticles);
					break;
				case "Idle":
					break;
			}
		}

		protected override void SetAnimationsState() {
			// With no marks, the punch flag clears and the plain piece animations run; otherwise a
			// punch starts only when none is playing and the object is active.
			if (markedToPowerUp <= 0) {
				isPunching = false;

				base.SetAnimationsState();
			} else if (gameObject.activeInHierarchy && !isPunching) {
				isPunching = true;
				characterAnimationState.SetAnimation(0, multiplierActive ? "Punch2" : "Punch1", false);
			}
		}

		protected override void UpdateMultiplier(bool active) {
			// The comparison runs before the base stores the new flag. A change cancels any punch
			// and switches the idle variant; turning the multiplier off also hides the smoke and
			// plays the multiplier animation once.
			if (multiplierActive != active) {
				isPunching = false;
				characterAnimationState.SetAnimation(0, active ? "Idle2" : "Idle1", true);

				if (!active && particleMagicSmokeBack != null) {
					particleMagicSmokeBack.SetActive(false);
					multiplierAnimation.AnimationState.SetAnimation(0, "animation", false);
				}
			}

			base.UpdateMultiplier(active);
		}

		void DeactivateParticles() {
			particlePunch.SetActive(false);
			particlePunch.ResetPosition();
			// Clearing isPunching lets the next mark start another punch.
			isPunching = false;

			base.SetAnimationsState();
		}
	}
}
