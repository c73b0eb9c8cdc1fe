using UnityEngine;
using System;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// Button that receive touches inside a Scrollable rect
    /// It will compare if is a movement or not to invoke OnPressed
    /// </summary>
    public class ButtonScrollBar : Button
    {
        /// <summary>
        /// A press must be held this long without moving before it counts as a button press rather
        /// than the start of a scroll.
        /// </summary>
        private static readonly float ELAPSED_TO_SELECT = 0.05f;
        /// <summary>
        /// Evaluated once, when the class loads; integer division, so a 1080-pixel-wide screen
        /// gives 10 pixels of allowed drift.
        /// </summary>
        private static readonly float MAX_DISTANCE_TO_MOVED = Screen.width / 100;

        protected float timePressed;
        protected bool touchBegan;
        protected TaldaRio.UI.UITypes.InputData touchPosBegan;

        protected override void OnAwake()
        {
            base.OnAwake();
            touchBegan = false;
            timePressed = 0;
            // Needed because the delayed press and move detection run in OnUpdate.
            GameController.RegisterUpdateCallback(this);
        }

        // after the base(widget) call we need to handle the touch input for this button
        // the base will push the first touch input while this component can augment it
        // by the first time it detects a touch moved
        protected override void OnUpdate()
        {
            base.OnUpdate();

            // Only the first touch is tracked, and it is polled every frame whether or not it is
            // over this button.
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    var input = WidgetContainer.GenerateInputData();
                    ScrollTouchMoved(input);
                }
            }

            if (touchBegan && !Selected)
            {
                timePressed += Time.deltaTime;

                // Stops repeating because OnContinuedTouch sets Selected, so the loop condition
                // turns false.
                if (timePressed >= ELAPSED_TO_SELECT)
                {
                    OnContinuedTouch();
                }
            }
        }

        public override void OnTouchBegan(TaldaRio.UI.UITypes.InputData input)
        {
            // The base press is deferred; OnUpdate applies it only once the hold time has passed.
            if (!IsTouched() && !Disabled)
            {
                timePressed = 0;
                touchBegan = true;
                touchPosBegan = input;
            }
        }

        protected virtual void OnContinuedTouch()
        {
            base.OnTouchBegan(touchPosBegan);
        }

        /// <summary>
        /// Touch moved in this position.
        /// </summary>
        protected void ScrollTouchMoved(TaldaRio.UI.UITypes.InputData input)
        {
            if (HasMoved(input.TouchPos) && IsTouched())
            {
                OnTouchMoved(input);
            }
        }

        public override void OnTouchMoved(TaldaRio.UI.UITypes.InputData input)
        {
            base.OnTouchMoved(input);
            // A move cancels the pending press, so a scroll gesture never becomes a click.
            touchBegan = false;
            timePressed = 0;
        }

        public override void OnTouchEnded(TaldaRio.UI.UITypes.InputData input)
        {
            if (IsTouched() && !Disabled)
            {
                base.OnTouchEnded(input);
                touchBegan = false;
                timePressed = 0;

                if (BlockInput)
                {
                    // Blocks for a fixed one second, separately from the BlockTime the base class
                    // applies.
                    GameController.GetCurrentScene().Map(currentScene => currentScene.BlockInput(1));
                }
            }
        }

        protected virtual bool IsTouched()
        {
            return ((touchBegan || Selected));
        }

        protected virtual bool HasMoved(Vector2 newPos)
        {
            // Counts as moved when the touch leaves the button or drifts more than
            // MAX_DISTANCE_TO_MOVED from where it began.
            return ((touchPosBegan != null &&
                     (!ContainsPoint(newPos) ||
                      Math.Abs(Vector2.Distance(newPos, touchPosBegan.TouchPos)) > MAX_DISTANCE_TO_MOVED)));
        }
    }
}
