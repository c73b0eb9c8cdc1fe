/*
 * Knob button that forwards drags to its parent Slider, which calls Init from its own Awake. A
 * touch that begins on the knob starts a drag, and each move passes the touch position to
 * Slider.OnKnobMoved. The end of the touch clears the drag, calls OnKnobReleased on the slider and
 * untouches the button.
 */
using UnityEngine;

using static TaldaRio.UI.UITypes;

namespace TaldaRio
{
	public class SliderButton : Button
    {
		public Slider ParentSlider { get; private set; }

        private bool isSliding;

        #region Widget overrides
        protected override void OnAwake()
        {
            base.OnAwake();
            GameController.RegisterUpdateCallback(this);
        }
        #endregion

        public void Init(Slider slider)
        {
            ParentSlider = slider;
        }

        #region Button overrides
        public override void OnTouchBegan(InputData input)
        {
            base.OnTouchBegan(input);
            // Enabled only for the length of a drag; OnSlidingEnded turns it off again.
            enabled = true;
            isSliding = true;
            MoveEventInside = true;
            Selected = false;
        }

        public override void OnTouchMoved(InputData input)
        {
            base.OnTouchMoved(input);

            if (isSliding && ParentSlider != null)
            {
                ParentSlider.OnKnobMoved(input.TouchPos);
            }
        }

        public override void OnTouchEnded(InputData input)
        {
            base.OnTouchEnded(input);

            if (ParentSlider != null && isSliding)
            {
                OnSlidingEnded();
            }
        }
        #endregion

        private void OnSlidingEnded()
        {
            isSliding = false;
            enabled = false;
            ParentSlider.OnKnobReleased();
            UnTouch();
        }
    }
}
