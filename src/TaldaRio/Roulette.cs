/*
 * A physics-driven roulette wheel: FixedUpdate turns the RouletteBody's Rigidbody2D and tracks the
 * slice nearest the wheel's up direction. Spin runs three phases: an eased acceleration to a peak
 * scaled by power, a stable phase, and, after StopAt, an eased deceleration sized to land on the
 * chosen slice after some full turns. SetVelocity keeps a constant speed instead. Play and Stop
 * switch slice and flipper collisions and fire the spin events, and Stop reports CurrentSlice.
 */
namespace TaldaRio
{
	using UnityEngine;
	using System.Collections.Generic;
	using Extensions;

	[ExecuteInEditMode]
	public class Roulette : Node
	{
		private enum AnimationState
		{
			Acceleration,
			Stable,
			Deceleration
		}

		public delegate void OnSliceSelectedDelegate(RouletteSlice slice);

		public List<RouletteSlice> SliceList
		{
			get;
			private set;
		}

		public bool Playing { get; private set; }
		
		public bool IsPaused { get; private set; }

		public bool CWRotation = true;
		/// <summary>
		/// Must not exceed the number of RouletteSlice children, because OnAwake initialises this
		/// many entries of SliceList.
		/// </summary>
		public int Slices = 12;

		public bool PlayOnAwake;
		public float DefaultVelocity = 140.0f;

		public int MaxSlowDownTurns = 6;

		public float FlipperDrag = -200.0f;
		public float FlipperFriction = 0.99f;
		public float FlipperOffset = 0;
		
		public float FlipperLimit = 60.0f;

		private float oldFlipperOffset = 0;

		public float MaxVelocity = 140.0f;
		public float MinVelocity = 10.0f;
		private float flipperRotationThreeshold = 0.6f;

		private float degreesPerSlice;
		private AnimationState state;


		/// <summary>
		/// Peak speed of the current spin, which is MaxVelocity times the remapped power;
		/// deceleration also starts from this speed.
		/// </summary>
		private float maxVelocity;
		private float spinPower;
		/// <summary>
		/// Spin power mapped into 1..6; it also sets how many full turns the deceleration adds.
		/// </summary>
		private float remappedPower;
		public float Velocity;
		private float animStartTime;
		private float animaTime;

		public bool IsHighPowerSpin
		{
			get
			{
				return Velocity > MaxVelocity;
			}
		}

		private int targetSliceId;
		private float targetAngles;
		private float accumAngles;
		/// <summary>
		/// Set by StopAt so that the first deceleration step plans the target angle only once.
		/// </summary>
		private bool stopping;
		/// <summary>
		/// Limits UpdateCurrentSlice to one run per physics step; FixedUpdate and SnapTo reset it.
		/// </summary>
		private bool updatingSlice;

		public GameObject RouletteBody { get; private set; }
		public RouletteSlice CurrentSlice { get; private set; }
		public RouletteFlipper Flipper { get; private set; }
		private Rigidbody2D rouletteRb;

		public bool IsConsVelocity { get; private set; }

		public event OnSliceSelectedDelegate OnSliceSelected;

		public delegate void EndedSpinning();
		public event EndedSpinning OnEndedSpinning;


		public delegate void OnSpinMaxDelegate ();
		public event OnSpinMaxDelegate OnSpinMax;

		public delegate void OnSpinedDelegate ();
		public event OnSpinedDelegate OnSpined;
		

		public bool IsShowingPositions { get; private set; }

		protected override void OnAwake()
		{
			base.OnAwake ();

			RouletteBody = GetChildGameObject("RouletteBody");
			Flipper = GetChildWidget<RouletteFlipper>("RouletteFlipper");
			rouletteRb = RouletteBody.GetComponent<Rigidbody2D>();

			// For example, 12 slices give 30 degrees per slice.
			degreesPerSlice = 360.0f/Slices;

			// Slices and the update callback are set up only in play mode, because the component
			// also runs in the editor.
			if (Application.isPlaying) {
				SliceList = GetAllChildrenWidgetRecursive<RouletteSlice>(RouletteBody);

				for (int i = 0; i < Slices; ++i) {
					SliceList[i].Init(this, i);
				}
			}

			if (Flipper != null) {
				Flipper.Init(this);
			}

			if (Application.isPlaying) {
				GameController.RegisterUpdateCallback(this);
				UpdateCurrentSlice();

				if (PlayOnAwake) {
					SetVelocity (DefaultVelocity);
					Play ();
				}
			}
		}

		public void UpdateFlipperOffset()
		{
			if (FlipperOffset != oldFlipperOffset)
			{
				oldFlipperOffset = FlipperOffset;
				// Places the flipper on the body's top edge: half the body's height, plus half the
				// flipper's height, plus the offset.
				Flipper.transform.localPosition = new Vector3(0, RouletteBody.GetMaxBounds().extents.y + Flipper.GetBounds().size.y * 0.5f + FlipperOffset, 0);
			}
		}

		protected virtual void NotifySliceCreated(RouletteSlice slice)
		{

		}

		protected override void OnUpdate ()
		{
			base.OnUpdate ();
		}

		private void FixedUpdate () {
			if (Playing && !IsPaused && Application.isPlaying) {
                
				// update offset
				if (FlipperOffset != oldFlipperOffset)
				{
					UpdateFlipperOffset();
				}

				// update rotations
				updatingSlice = false;
				UpdateRotation();
				UpdateCurrentSlice();
			}
		}

		private void UpdateRotation()
		{
			if (RouletteBody) {

				// Constant and stable phases turn by speed times the fixed step; at 140 deg/s with
				// a 0.02 s step, that is 2.8 degrees.
				if (IsConsVelocity || state == AnimationState.Stable) {
					RotateBody (Velocity * Time.fixedDeltaTime);
				} else if (state != AnimationState.Stable) {

					if (state == AnimationState.Acceleration) {
						// The peak check runs before easing, so the switch to Stable and OnSpinMax
						// come one step after the ease reaches maxVelocity.
						if (Velocity >= maxVelocity) {
							Velocity = maxVelocity;
							state = AnimationState.Stable;

							if (OnSpinMax != null) {
								OnSpinMax ();
							}
						} else {
							// Progress is real time since Spin, clamped to 0..1; the quintic
							// ease-out gives most of the speed early.
							float t = (Time.realtimeSinceStartup - animStartTime) / animaTime;
							t = Mathf.Clamp01 (t);
							Velocity = Mathf.Lerp (0, maxVelocity, Tweener.EaseOut (Tweener.EasingFunction.Quint, t));
							RotateBody (Velocity * Time.fixedDeltaTime);
						}
					}

					if (state == AnimationState.Deceleration) {
						if (stopping) {
							stopping = false;

							float angle = GetSliceAngle (targetSliceId);

							// Moves a negative angle into 0..360, so the wheel only turns forward
							// to reach the slice.
							if (angle < 0)
								angle += 360;

							// More power adds more full turns, from 1 at remapped power 1 up to
							// MaxSlowDownTurns at 6; with the default of 6 that is 6 * 360 = 2160
							// degrees.
							int turn = Mathf.RoundToInt(MiscExt.Remap (remappedPower, 1, 6, 1, MaxSlowDownTurns));
							targetAngles = (turn <= 0 ? 0 : turn * 360) + angle;
							// Adds up to a fifth of a slice in the spin direction (0..6 degrees
							// with 12 slices), so the stop point varies within the slice.
							float randomAngle = degreesPerSlice * 0.2f;
							targetAngles += (Random.Range (CWRotation ? 0 : -randomAngle, CWRotation ? randomAngle : 0));
							accumAngles = 0;
						}

						float t = (accumAngles / targetAngles);
						// Speed eases in cubically from maxVelocity towards MinVelocity as the
						// travelled fraction grows.
						Velocity = Mathf.Lerp (maxVelocity, MinVelocity, Tweener.EaseIn (Tweener.EasingFunction.Cubic, t));
						float deltaAngles = (Velocity) * Time.fixedDeltaTime;
						accumAngles += deltaAngles;

						// A zero target, or reaching the target, selects the slice now at the top
						// and stops the wheel.
						if (targetAngles <= 0 || accumAngles >= targetAngles) {
							UpdateCurrentSlice();
							Stop ();
						} else {
							RotateBody (deltaAngles);
						}
					}
				}
			}
		}

		private void UpdateCurrentSlice()
		{
			// Picks the slice whose up direction has the smallest absolute angle to the wheel's
			// up, and stops early on an exact 0.
			if (!updatingSlice) {
				updatingSlice = true;
				if (SliceList.Count > 0)
				{
					float minAngle = -1;
					var oldSlice = CurrentSlice;

					for (int i = 0; i < SliceList.Count; ++i)
					{
						if (minAngle == 0)
							break;

						float sliceAngle = Mathf.Abs(GetSliceAngle(i));

						if (minAngle == -1 || sliceAngle < minAngle)
						{
							minAngle = sliceAngle;

							CurrentSlice = SliceList[i];
						}
					}

					// Highlights switch only once a previous slice exists, so the call from
					// OnAwake just records the slice; clearing before setting keeps the highlight
					// when the slice is unchanged.
					if (CurrentSlice != null && oldSlice != null)
					{
						oldSlice.SetCurrent(false);
						CurrentSlice.SetCurrent(true);
					}
				}
			}
		}

		public float SignedAngle(Vector3 a, Vector3 b)
		{
			return Vector3.Angle(a, b) * Mathf.Sign(Vector3.Cross(a, b).z);
		}

		public float GetSliceAngle(int sliceId)
		{
			if (sliceId >= 0 && sliceId < SliceList.Count) {
				// Signed angle from the roulette's up to the slice's up in local space, negated
				// for counter-clockwise wheels; out-of-range ids give 0.
				return (CWRotation ? 1 : -1) * transform.InverseTransformDirection(transform.up).AngleSigned (transform.InverseTransformDirection (SliceList [sliceId].transform.up));
			}

			return 0;
		}

		private void RotateBody(float rotation)
		{
			if (RouletteBody != null)
			{
				// Rigidbody2D angles grow counter-clockwise, so a clockwise wheel subtracts the
				// rotation.
				rouletteRb.MoveRotation(rouletteRb.rotation + (CWRotation ? -rotation : rotation));
			}
		}

		public void SetVelocity (float velocity)
		{
			Velocity = velocity;
			IsConsVelocity = true;
		}

		public virtual void Play()
		{
			// Does nothing while already playing, so OnSpined fires once per run.
			if (!Playing)
			{
				Playing = true;
				IsPaused = false;
				enabled = true;

				for (int i = 0; i < SliceList.Count; ++i)
				{
					SliceList[i].ResetSlice();
					SliceList[i].SetKnobCollision(true);
				}

				if(Flipper != null)
				{
					Flipper.SetCollisions(true);
				}

				if (OnSpined != null) {
					OnSpined ();
				}
			}
		}

		public virtual void Stop()
		{
			// The slice is marked selected and collisions are turned off before OnSliceSelected
			// and then OnEndedSpinning fire.
			if (Playing)
			{
				Playing = false;
				IsPaused = false;

				if (CurrentSlice != null) {
					CurrentSlice.SetSelected ();
				}
				
				for (int i = 0; i < SliceList.Count; ++i)
				{
					SliceList[i].SetKnobCollision(false);
				}

				if (Flipper != null)
				{
					Flipper.SetCollisions(false);
				}

				if (OnSliceSelected != null) {
					OnSliceSelected (CurrentSlice);
				}

				if (OnEndedSpinning != null) {
					OnEndedSpinning ();
				}
			}
		}

		public void Pause()
		{
			if (Playing)
			{
				IsPaused = true;
			}
		}

		public void Resume()
		{
			if (Playing)
			{
				IsPaused = false;
			}
		}

		public void SetCollision(bool enable)
		{
			if (Flipper != null)
			{
				Flipper.SetCollisions(enable);
			}
		}

		public void SnapTo(int sliceId)
		{
			float angles = GetSliceAngle(sliceId);

			if (RouletteBody != null)
			{
				// Turns the body back by the slice's angle; clearing the guard then forces the
				// current slice to refresh.
				RotateBody(-angles);
			}

			updatingSlice = false;
			UpdateCurrentSlice();
		}

		public void SnapToCurrent()
		{
			if (CurrentSlice != null)
			{
				SnapTo(CurrentSlice.SliceId);
			}
		}

		public void SpinRandom(int min = 1, int max = 10)
		{
			// Unity's integer Random.Range excludes max, so the defaults give power 1..9 and an
			// acceleration time of 1.5..3 seconds.
			Spin (Random.Range (min, max), Random.Range(1.5f, 3.0f));
		}


		public void Spin(int power, float accTime = 2)
		{
			if (power > 0) {
				spinPower = power;

				// Remap 1-10 to 1-6
				remappedPower = MiscExt.Remap (spinPower, 1, 10, 1, 6);
				IsConsVelocity = false;
				stopping = false;
				state = AnimationState.Acceleration;
				// For example, power 10 remaps to 6, which gives a peak of 140 * 6 = 840 deg/s.
				maxVelocity = MaxVelocity * remappedPower;
				Velocity = 0;
				animaTime = accTime;
				animStartTime = Time.realtimeSinceStartup;

				Play ();
			}
		}

		public void StopAt(int sliceId)
		{
			if (sliceId >= 0 && sliceId < SliceList.Count) {

				// Accepted only while speeding up, at full speed or at constant speed; a second
				// call during deceleration is ignored.
				if (state == AnimationState.Stable || state == AnimationState.Acceleration || IsConsVelocity) {
					targetSliceId = sliceId;
					stopping = true;
					IsConsVelocity = false;
					state = AnimationState.Deceleration;
				}
			}
		}

		public void StopAtRandom()
		{
			if (SliceList.Count > 0)
			{
				StopAt(SliceList.PickRandom().SliceId);
			}
		}

		public void ShowPositions()
		{
			IsShowingPositions = true;
			UpdatePositions();
		}

		public void HidePositions()
		{
			IsShowingPositions = false;
			UpdatePositions();
		}

		public void TogglePositions()
		{
			IsShowingPositions = !IsShowingPositions;
			UpdatePositions();
		}

		private void UpdatePositions()
		{
			for (int i = 0; i < SliceList.Count; i++)
			{
				var slice = SliceList[i];

				if (slice != null)
				{
					slice.ShowPosition(IsShowingPositions);
				}
			}
		}
	}
}
