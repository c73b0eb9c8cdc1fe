/*
 * Horizontal slider widget that maps a value between 0 and Max to a progress fraction in [0,1],
 * moves a draggable knob child along its bounds and can show the value in a label. SetValue clamps
 * a value and converts it to progress. SetProgress is the one place that stores progress, rounds
 * the value to Decimals, moves the knob, updates the label and raises OnValueChanged. Input comes
 * from SliderButton drags through OnKnobMoved, from touches on the track through OnTouchBegan, and
 * from optional left and right step buttons. Each update copies progress into the child shader's
 * _Alpha parameter.
 */
using System;

using UnityEngine;

using static TaldaRio.UI.UITypes;
using TaldaRio.UI.Shaders;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class Slider : Widget
    {
        /// <summary>
        /// oldValue and newValue are progress fractions and sanitizedValue is the rounded slider
        /// value, as SetProgress passes them.
        /// </summary>
        public delegate void OnValueChangedDelegate(float oldValue, float newValue, float sanitizedValue);

        public SliderButton ButtonKnob { get; private set; }
        public Button ButtonLeft { get; private set; }
        public Button ButtonRight { get; private set; }

        public tk2dTextMesh LabelValue { get; private set; }

        /// <summary>
        /// Both this and SliderValue start at -1 to mean never set, which lets OnAwake and Resfresh
        /// force the next update through.
        /// </summary>
        public float Progress { get { return prog; } set { prog = value; } }
        public float SliderValue { get { return val; } set { val = value; } }

        private CustomShader customShader;
        private CustomShader.CustomParam alphaParam;
        public float DefaultValue;
        public float Min;
        /// <summary>
        /// Fraction of the track per snap interval, and per button press when UnitIncrementButtons
        /// is off; 0.1 gives ten intervals, and values of 0 or less are reset to 0.1 in OnAwake.
        /// </summary>
        public float Step = 0.1f;
        /// <summary>
        /// Added at both ends of the knob's travel, so a positive value lets the knob reach past
        /// the inset edges.
        /// </summary>
        public float KnobOffset;
        public int Decimals;
        /// <summary>
        /// When true the knob follows the touch freely; when false, positions snap to Step
        /// intervals.
        /// </summary>
        public bool Continous = true;
        /// <summary>
        /// When true the buttons move by one whole unit of value, which is 1/Max of progress;
        /// otherwise they move by Step of progress.
        /// </summary>
        public bool UnitIncrementButtons = true;
        public OnValueChangedDelegate OnValueChanged;

        public bool IsSliding { get; private set; }

        /// <summary>
        /// Captured once in OnAwake, and its extents keep the knob inside the track.
        /// </summary>
        private Bounds knobBounds;
        private float prog = -1;
        private float val = -1;

        public float Max = 1;

        #region Widget overrides
        protected override void OnAwake()
        {
            base.OnAwake();
            GameController.RegisterUpdateCallback(this);

            customShader = GetComponentInChildren<CustomShader>();

            if (customShader)
            {
                // Kept so OnUpdate can push progress into the shader.
                alphaParam = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0f));
            }

            if (!customShader)
            {
                PSLog.W(CommonLogCategories.UI).Invoke(PSLog.Format("Slider needs a custom shader to be working, use the ProgressSpin shader."));
            }

            UseMaxBounds = false;
            PropagateTouchPassThrough = true;

            if (Step <= 0)
            {
                Step = 0.1f;
            }

            // The knob gets a back-reference so its drags reach OnKnobMoved; NullChain leaves the
            // property null when the child is missing.
            ButtonKnob = GetChildWidget<SliderButton>("ButtonKnob").NullChain((b) => { b.Init(this); return b; });

            if (ButtonKnob != null)
            {
                knobBounds = ButtonKnob.GetBounds();
            }

            ButtonLeft = GetChildButton("ButtonLeft").NullChain((b) => { b.OnTouched = delegate { OnLeftButtonClicked(); }; return b; });
            ButtonRight = GetChildButton("ButtonRight").NullChain((b) => { b.OnTouched = delegate { OnRightButtonClicked(); }; return b; });

            LabelValue = GetChildLabel("LabelValue");

            // SliderValue is still -1 unless it was set before Awake, in which case Resfresh
            // reapplies the preset value so the knob and label catch up; otherwise DefaultValue is
            // applied.
            if (SliderValue == -1)
            {
                SetValue(DefaultValue);
            }
            else
            {
                Resfresh();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }
        #endregion

        public void Resfresh()
        {
            float oldKnobPos = SliderValue;
            // Resetting both to -1 defeats the equality checks in SetValue and SetProgress, so the
            // same value runs through again and the knob, label and callback all update.
            SliderValue = -1;
            Progress = -1;

            SetValue(oldKnobPos);
        }

        public virtual void SetValue(float value)
        {
            // Min only bounds the value, and progress is value / Max: with Min 2, Max 10 and value
            // 5, progress is 0.5.
            value = Mathf.Clamp(value, Min, Max);

            if (value != SliderValue)
            {
                SetProgress(value / Max);
            }
        }

        public virtual void SetProgress(float progress)
        {
            // Re-enabled so OnUpdate pushes the new progress to the shader.
            enabled = true;

            progress = Mathf.Clamp01(progress);

            if (progress != Progress)
            {
                // The value is recomputed from progress and rounded to Decimals: with Max 10,
                // progress 0.456 and Decimals 1, Lerp gives 4.56, which becomes 4.6.
                SliderValue = (float)Math.Round(Mathf.Lerp(0, Max, progress), Decimals);

                // Captured before the overwrite so the callback receives the previous progress.
                var oldProg = Progress;
                Progress = progress;

                if (LabelValue != null)
                {
                    LabelValue.text = SliderValue.ToString();
                }

                if (ButtonKnob != null)
                {
                    UpdateKnobPosition(Progress);
                }

                if (OnValueChanged != null)
                {
                    OnValueChanged(oldProg, Progress, SliderValue);
                }
            }
        }

        #region Widget overrides
        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (alphaParam != null)
            {
                alphaParam.FloatVal = Progress;
            }
            else
            {
                // Without a shader parameter the widget disables itself, and it stays disabled
                // until SetProgress enables it again.
                enabled = false;
            }
        }
        #endregion

        float SnapPosition(float PosX, Pair<float, float> range)
        {
            // no snapping for you
            if (Continous)
            {
                return PosX;
            }

            // Snaps to the nearest multiple of Step times the track width, measured from the start
            // of the range: for a 0 to 10 range with Step 0.1 the interval is 1, so 3.4 becomes 3.
            var intervalSize = Mathf.Abs(range.Second - range.First) * Step;
            return range.First + (int)Math.Round((PosX - range.First) / intervalSize) * intervalSize;
        }

        void ApplyFixedStep(bool left)
        {
            // In unit mode with Max 10, each press changes progress by 0.1. SetProgress clamps the
            // result, so a press at either end changes nothing and raises no callback.
            var update = Progress + ((left ? -1 : 1) * (UnitIncrementButtons ? (1 / Max) : Step));
            if (update != Progress)
            {
                SetProgress(update);
            }
        }

        void OnLeftButtonClicked()
        {
            ApplyFixedStep(true);
        }

        void OnRightButtonClicked()
        {
            ApplyFixedStep(false);
        }

        public Pair<float, float> GetMovementRegion()
        {
            Bounds bounds = GetBounds();
            if (ButtonKnob == null)
            {
                return new Pair<float, float>(bounds.min.x, bounds.max.x);
            }

            // The ends are pulled in by half the knob's width so the knob stays inside the bounds,
            // then pushed out by KnobOffset: bounds 0 to 10, a knob half-width of 0.5 and an
            // offset of 0 give 0.5 to 9.5.
            return new Pair<float, float>(bounds.min.x + knobBounds.extents.x - KnobOffset, bounds.max.x - knobBounds.extents.x + KnobOffset);
        }

        public void OnKnobMoved(Vector2 point)
        {
            if (ButtonKnob == null)
            {
                return;
            }

            IsSliding = true;
            var range = GetMovementRegion();
            var newX = SnapPosition(Mathf.Clamp(point.x, range.First, range.Second), range);
            // Here the knob's y is set to the slider's own y, while UpdateKnobPosition keeps the
            // knob's current y.
            ButtonKnob.gameObject.transform.position = new Vector2(newX, gameObject.transform.position.y);

            // Converts x back to progress: in a 0.5 to 9.5 range, x 5 gives (5 - 0.5) / 9 = 0.5.
            var alpha = (newX - range.First) / Mathf.Abs(range.Second - range.First);
            SetProgress(alpha);
        }

        public void OnKnobReleased()
        {
            IsSliding = false;
        }

        protected void UpdateKnobPosition(float alpha)
        {
            if (ButtonKnob == null)
            {
                return;
            }

            var range = GetMovementRegion();
            var newX = SnapPosition(Mathf.Lerp(range.First, range.Second, alpha), range);
            ButtonKnob.gameObject.transform.position = new Vector2(newX, ButtonKnob.gameObject.transform.position.y);
        }

        #region Widget overrides
        public override void OnTouchBegan(InputData input)
        {
            base.OnTouchBegan(input);

            var range = GetMovementRegion();
            // Touches outside the knob's travel are ignored; inside it, progress jumps to the
            // snapped touch position.
            if (input.TouchPos.x >= range.First && input.TouchPos.x <= range.Second)
            {
                var alpha = (SnapPosition(input.TouchPos.x, range) - range.First) / Mathf.Abs(range.Second - range.First);
                SetProgress(alpha);
            }
        }

        public override bool ContainsPoint(Vector2 point)
        {
            // The track takes a touch only when a knob exists, the point is not on the knob and no
            // drag is running, so touches on the knob go to SliderButton instead.
            return ButtonKnob != null && base.ContainsPoint(point) && !ButtonKnob.ContainsPoint(point) && !IsSliding;
        }
        #endregion
    }
}
