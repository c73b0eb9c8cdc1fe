/*
 * Lets the user step a float position between MinValue and MaxValue by Step with left and right
 * child buttons, jumping to the opposite bound when a button is pressed at an end. The position is
 * shown through GetRealValue, which picks an entry of ValuesArray when the list is long enough and
 * otherwise shows the truncated position itself. UpdateValue is the one place the position
 * changes: it asks OnPreValueChanged for a veto, raises OnValueChanged, then stores the position,
 * updates the label and refreshes the buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class RankWidget : Widget {

		public delegate void OnValueChangedDelegate(long oldValue, long newValue);
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private OnValueChangedDelegate OnValueChangedInternal;

		public event OnValueChangedDelegate OnValueChanged { add { OnValueChangedInternal += value; } remove { OnValueChangedInternal -= value; } }
		
		public delegate bool OnPreValueChangedDelegate(long oldValue, long newValue);
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private OnPreValueChangedDelegate OnPreValueChangedInternal;
		
		public event OnPreValueChangedDelegate OnPreValueChanged { add { OnPreValueChangedInternal += value; } remove { OnPreValueChangedInternal -= value; } }

		public Button ButtonLeft {get; private set;}
		public Button ButtonRight {get; private set;}
		public tk2dTextMesh LabelValue {get; private set;}

		public bool CycleRight;
		public bool CycleLeft;

		public bool EnableOnAwake = true;
		public float MinValue = 0;	// if the values array is not empty this is used as the index in that array
		public float MaxValue = 1;	// if the values array is not empty this is used as the index in that array
		public float Step = 1;

		private float value;	// if the values array is not empty this is used as the index in that array
		public List<int> ValuesArray;

		/// <summary>
		/// ValuesArray is replaced by an empty list here, so any list assigned before awake (for
		/// example from the inspector) is lost and must be filled afterwards.
		/// </summary>
		protected override void OnAwake ()
		{
			base.OnAwake();

			ButtonLeft = GetChildButton("ButtonLeft").NullChain(b => {
				b.OnTouched = delegate(Button button) {
					OnLeftButtonClicked();
				};
				return b;
			});
			ButtonRight = GetChildButton("ButtonRight").NullChain(b => {
				b.OnTouched = delegate(Button button) {
					OnRightButtonClicked();
				};
				return b;
			});

			LabelValue = GetChildLabel("LabelValue");

			ValuesArray = new List<int>();
		}

		/// <summary>
		/// Steps down by Step, clamped at MinValue; at or below MinValue it jumps to MaxValue
		/// whatever CycleLeft says. With Min 0, Max 4, Step 3: 2 goes to 0, and 0 goes to 4.
		/// </summary>
		private void OnLeftButtonClicked()
		{
			if (value > MinValue) {
				UpdateValue( Math.Max(value - Step, MinValue) );
			} else {
				UpdateValue(MaxValue);
			}
		}

		/// <summary>
		/// Steps up by Step, clamped at MaxValue; at or above MaxValue it jumps to MinValue.
		/// CycleRight only decides whether the button stays enabled.
		/// </summary>
		private void OnRightButtonClicked()
		{
			if ( value < MaxValue ) {
				UpdateValue( Math.Min(value + Step, MaxValue) );
			} else {
				UpdateValue(MinValue);
			}
		}

		public void UpdateValue(float newValue)
		{
			// The comparison is on the raw float position, so two positions that map to the same
			// real value still count as a change.
			if (newValue == this.value) {
				return;
			}
			var oldRealValue = GetRealValue(value);
			var newRealValue = GetRealValue(newValue);

			// When several handlers are subscribed, only the last handler's return value decides
			// the veto.
			if (OnPreValueChangedInternal != null)
			{
				if (!OnPreValueChangedInternal(oldRealValue, newRealValue))
				{
					return;
				}
			}

			// Handlers run before this.value is written, so a call to GetValue inside them still
			// returns the old value.
			if (OnValueChangedInternal != null)
			{
				OnValueChangedInternal(oldRealValue, newRealValue);
			}

			this.value = newValue;
			LabelValue.text = newRealValue.ToStringLocale();
			UpdateNavigationButtons();
		}

		private void UpdateNavigationButtons()
		{
			// With cycling on, a button stays enabled even at its bound, because pressing it wraps
			// around.
			if (!this.CycleLeft) {
				ButtonLeft.Enable(value > MinValue);
			} else {
				ButtonLeft.Enable(true);
			}
			if (!this.CycleRight) {
				ButtonRight.Enable(value < MaxValue);
			} else {
				ButtonRight.Enable(true);
			}
		}

		public long GetRealValue(float value)
		{
			// With ValuesArray {10, 20, 30}, position 1.7 gives index 1 and returns 20. Position 3
			// fails the Count check and returns 3 itself.
			if ( ValuesArray.Count > value ) {
				return ValuesArray[((int)value)];
			}
			return ((long)value);
		}

		public long GetValue()
		{
			return GetRealValue(value);
		}

		public void EnableButtons()
		{
			UpdateNavigationButtons();
		}

		public void DisableButtons()
		{
			ButtonLeft.Disable();
			ButtonRight.Disable();
		}
	}
}
