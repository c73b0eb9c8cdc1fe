using UnityEngine;
using System;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// Steps through a fixed array of values by index; a validator may veto any value, and stepping
    /// past either end wraps only when the matching Cycle flag is set.
    /// </summary>
    public class RangeSpinnerWidget : Widget
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OnValueChangedDelegate OnValueChangedInternal;
        public event OnValueChangedDelegate OnValueChanged { add { OnValueChangedInternal += value; } remove { OnValueChangedInternal -= value; } }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NewValueValidatorDelegate mNewValueValidatorInternal;
        public event NewValueValidatorDelegate NewValueValidator { add { mNewValueValidatorInternal += value; } remove { mNewValueValidatorInternal -= value; } }

        public Button ButtonLeft { get; private set; }
        public Button ButtonRight { get; private set; }
        public tk2dTextMesh LabelValue { get; private set; }

        public int MaxValue
        {
            // Throws when Values is empty; CurrentValue is the only accessor here that guards the
            // empty case.
            get { return Values [Values.Length - 1]; }
        }

        public int MinValue
        {
            get { return Values [0]; }
        }

        public int CurrentValue {
            get { return Values.Length > 0 ? Values [CurrentValueIndex] : 0; }
        }
            
        /// <summary>
        /// Always an index into Values, never the value itself; starts at 0 even when Values[0]
        /// would fail the validator.
        /// </summary>
        public int CurrentValueIndex { get; private set; }
        public bool CycleLeft;
        public bool CycleRight;
        private bool inited = false;
        public int[] Values = new int[0];

        protected override void OnAwake()
        {
            base.OnAwake();
            Init();
        }

        private void Init()
        {
            // Guards against a second run if Init is reached again, so the button handlers are not
            // attached twice.
            if (inited) {
                return;
            }

            ButtonLeft = GetChildButton("ButtonLeft").Map(b => 
                b.OnTouched = delegate { 
                    TryUpdateValue(false);
                }
            );
            ButtonRight = GetChildButton("ButtonRight").Map(b => b.OnTouched = delegate {
                    TryUpdateValue(true);
                }
            );

            LabelValue = GetChildLabel("LabelValue");
            inited = true;
            CurrentValueIndex = 0;

            // we need to propagate events if we are not a prefab, this is just for safety
            PropagateTouch = true;
            PropagateTouchPassThrough = true;
        }

        // increment/decrement the value by a single step
        public bool TryUpdateValue(bool right)
        {
            var newIndex = GetNextPosibleStep(right);
            return TryUpdateValue(newIndex);
        }

        //@param newIndex the index of the Value to set.
        public bool TryUpdateValue(int newIndex)
        {
            // Both bounds are checked, so the -1 from GetNextPosibleStep is rejected here.
            if (newIndex < 0 || newIndex >= this.Values.Length)
            {
                return false;
            }
            var newValue = this.Values[newIndex];

            // Every subscribed validator runs, but only the last one's result decides, as with any
            // multicast delegate that returns a value.
            if (mNewValueValidatorInternal != null) {
                if (!mNewValueValidatorInternal(newValue)) {
                    return false;
                }
            }

            // The index is stored before the button states are refreshed, because they are
            // computed from CurrentValueIndex.
            CurrentValueIndex = newIndex;
            FetchNavigationButtonState(false);
            FetchNavigationButtonState(true);
            LabelValue.text = newValue.ToStringLocale();

            OnValueChangedInternal.Map (deleg => deleg(newValue));

            return true;
        }

        // this will try to update the value until it hits some limit 
        public void TryUpdateMaxPossibleValue()
        {
            // The loop only caps the number of attempts; each pass steps right from the current
            // index, so it stops at the first veto or at the last index, without wrapping back
            // to the start.
            for (int i = this.CurrentValueIndex; i < this.Values.Length; i++) {
                if (this.CurrentValueIndex >= this.Values.Length - 1 || !TryUpdateValue(true)) {
                    break;
                }
            }
        }

        // call this function after we set the display value. It will evaluate if we should display the navigation buttons or not. 
        public void TryEnableButtons()
        {
            FetchNavigationButtonState(false);
            FetchNavigationButtonState(true);
        }

        public void DisableButtons()
        {
            ButtonLeft.Disable();
            ButtonRight.Disable();
        }

        #region Helpers
        private void FetchNavigationButtonState(bool right)
        {
            var nextStep = GetNextPosibleStep(right);
            var button = right ? ButtonRight : ButtonLeft;
            // A step that lands on the current index, or -1, means there is nowhere to go in that
            // direction.
            var enable = nextStep != CurrentValueIndex && nextStep != -1;
            button.Enable(enable);
        }

        // finds the first possible value from the bottom of the list
        private int FindFirstPossibleFromBottom()
        {
            for (int i = 0; i < Values.Length; i++) {
                var newValue = Values [i];

                if (mNewValueValidatorInternal != null && !mNewValueValidatorInternal(newValue)) {
                    continue;
                }

                return i;
            }

            return -1;
        }

        // finds the first possible value from the top of the list
        private int FindFirstPossibleFromTop()
        {
            // Tests every index down to 0; -1 comes back only when no value passes.
            for (var i = Values.Length - 1; i >= 0; i--) {
                var newValue = Values [i];

                if (mNewValueValidatorInternal != null && !mNewValueValidatorInternal(newValue)) {
                    continue;
                }

                return i;
            }

            return -1;
        }

        // returns the index of next possible step based based on the NewValueValidator.
        // @returns -1 if we can not walk any farther
        private int GetNextPosibleStep(bool right)
        {
            var move = right ? 1 : -1;
            var nextIndex = CurrentValueIndex + move;
            int newValue;

            // Past the right end: wrap to the first accepted value, or to the last index when none
            // is accepted.
            if (right && nextIndex >= Values.Length ){
                if (!CycleRight) {
                    return CurrentValueIndex;
                }
                var searchResult = FindFirstPossibleFromBottom();
                return searchResult == -1 ? Values.Length - 1 : searchResult;
            }

            // Past the left end: wrap to the last accepted value from the top, or to index 0 when
            // none is found.
            if (!right && nextIndex < 0) {
                if (!CycleLeft) {
                    return CurrentValueIndex;
                }
                var searchResult = FindFirstPossibleFromTop();
                return searchResult == -1 ? 0 : searchResult;
            }

            newValue = Values [nextIndex];

            // try to evaluate the newValue and to conditionally update the display.
            if (mNewValueValidatorInternal != null) {
                if (!mNewValueValidatorInternal(newValue)) {
                    // the new number do not satisfy our validation function. Try to see if we can move farther with this function
                    return right ? FindFirstPossibleFromTop() : FindFirstPossibleFromBottom();
                }
            }

            return nextIndex;
        }
        #endregion

        #region Delegate declarations
        public delegate void OnValueChangedDelegate(long newValue);
        public delegate bool NewValueValidatorDelegate(long newValue);
        #endregion
    }
}
