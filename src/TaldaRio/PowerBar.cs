/*
 * A power meter whose knob ping-pongs between a start transform and an end transform. DoAction
 * gives the action button a two-press cycle: the first press starts the knob, and the second
 * reports the knob action's Percent through OnPowerChoosen, stops the knob and hides both buttons.
 * A separate unlock button loops along a spline and is shown or hidden with a scale tween.
 */
namespace TaldaRio
{
	using UnityEngine;
	using Extensions;

	public class PowerBar : Node
	{
		public float AnimationTime = 1.0f;
		protected Button buttonUnlockSuperPower;
		protected Button buttonAction;
		protected tk2dSprite spriteKnob;
		public bool PlayOnAwake;

		public delegate void OnPowerChoosenDelegate (float power);
		public event OnPowerChoosenDelegate OnPowerChoosen;

		/// <summary>
		/// The unlock button's running scale tween, kept so that a new show or hide can stop it
		/// first.
		/// </summary>
		protected NodeAction powerButtonAction;
		/// <summary>
		/// Play sets this and Stop clears it, so DoAction treats a non-null value as the second
		/// press.
		/// </summary>
		protected NodeActionMoveBetween knobAction;
		protected Transform knobStart;
		protected Transform knobEnd;

		protected override void OnAwake ()
		{
			base.OnAwake ();

			buttonUnlockSuperPower = GetChildButton ("ButtonUnlockSuperPower");
			buttonUnlockSuperPower.Map (button => button.OnBeginTouch = (b) => UnlockSuperForce ());

			buttonAction = GetChildButton ("ButtonAction");
			buttonAction.Map (button => button.OnTouched = (b) => DoAction ());

			spriteKnob = GetChildSprite ("SpriteKnob");
			knobStart = GetChildTransform ("KnobStart");
			// The default end is the KnobEndLow child; subclasses can return a different end from
			// GetKnobEnd.
			knobEnd = GetChildTransform ("KnobEndLow");
			ResetKnob ();
		}

		protected override void OnStart ()
		{
			base.OnStart ();

			if (PlayOnAwake) {
				Play ();
			}

			// make button unlock rotate around spline
			var splineUnlock = GetChildWidget <BSpline> ("UnlockSpline");
			if (splineUnlock && buttonUnlockSuperPower) {
				buttonUnlockSuperPower.transform.localRotation = Quaternion.Euler (0, 0, -5);
				// Follows the spline once per second while rocking between -5 and +5 degrees,
				// repeating forever.
				buttonUnlockSuperPower.RunAction (NodeActionParallel.Create (
					NodeActionFollowSpline.Create (1, splineUnlock, false),
					NodeActionRotateToQuat.Create (1, Quaternion.Euler (0, 0, 5)).SetPingPong (true)
				).Repeat (true));

				// Starts disabled at half scale; ShowUnlockForceButton enables it after its tween
				// finishes.
				buttonUnlockSuperPower.Disable ();
				buttonUnlockSuperPower.transform.localScale = new Vector3 (0.5f, 0.5f, 1f);
				buttonUnlockSuperPower.ScaleOnTouch = false;

				ShowUnlockForceButton (true);
			}
		}

		protected virtual void UnlockSuperForce ()
		{

		}

		public void ShowUnlockForceButton (bool show)
		{
			if (buttonUnlockSuperPower) {
				if (powerButtonAction != null)
					buttonUnlockSuperPower.StopAction (powerButtonAction);

				// Disabled during the tween, and the finish callback enables it only when showing,
				// so a hidden button stays disabled.
				buttonUnlockSuperPower.Disable ();

				// Scales to 0.5 when showing and to 0 when hiding, over half a second.
				powerButtonAction = NodeActionScaleTo.Create (0.5f, !show ? 0 : 0.5f)
					.OnFinish (delegate(NodeAction a) {
					buttonUnlockSuperPower.Enable (show);
				});

				buttonUnlockSuperPower.RunAction (powerButtonAction);
			}
		}

		public virtual void DoAction ()
		{
			if (spriteKnob != null && knobStart != null && knobEnd != null) {

				if (knobAction != null) {
					NotifyPowerChoosen(knobAction.Percent);
					Stop ();

					buttonAction.Map (b => b.Disable ());
					ShowUnlockForceButton (false);
				} else {
					Play ();
				}
			} else {
				PSLog.W (CommonLogCategories.UI).Invoke(PSLog.Format("Failed to find knob or start/end transforms."));
			}
		}

		protected virtual void NotifyPowerChoosen(float power)
		{
			if (OnPowerChoosen != null) {
				OnPowerChoosen (power);
			}
		}

		protected void Play ()
		{
			// Stops any running knob action first, so repeated calls never leave two actions on
			// the knob.
			Stop ();

			if (spriteKnob != null && knobStart != null && GetKnobEnd () != null) {
				knobAction = NodeActionMoveBetween.Create (AnimationTime, knobStart, GetKnobEnd ())
					.Repeat (true).SetPingPong (true) as NodeActionMoveBetween;
				RunAction (knobAction, spriteKnob.gameObject);
			} else {
				PSLog.W (CommonLogCategories.UI).Invoke(PSLog.Format("Failed to find knob or start/end transforms."));
			}
		}

		protected virtual Transform GetKnobEnd ()
		{
			return knobEnd;
		}

		public void Stop ()
		{
			if (knobAction != null) {
				StopAction (knobAction);
				// Clearing the reference makes the next DoAction start a new run instead of
				// reporting power.
				knobAction = null;
			}
		}

		public void ResetKnob ()
		{
			if (knobStart != null && spriteKnob != null) {
				spriteKnob.transform.position = knobStart.position;
			}
		}
	}
}
