/*
 * Scales an object uniformly by a curve of its distance from world x = 0, measured in half screen
 * widths. The value is 0 at the centre and 1 at the screen edge, with the half width taken from
 * the main camera at Start.
 */
using UnityEngine;
using static TaldaRio.UI.UITypes;
using TaldaRio.Extensions;

namespace TaldaRio.UI
{
    public class ScaleablePosition : Node
    {
        public AnimationCurve ScalingCurve;

        private float screenHalfWidthInUnits;

        protected override void OnStart()
        {
            base.OnStart();
            var left = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, 0));
            var center = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0, 0));
            // World-space distance between the viewport's left edge and its centre.
            screenHalfWidthInUnits = (left - center).magnitude;
            GameController.RegisterUpdateCallback(this);
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            var screenCenterVariation = Mathf.Abs(transform.position.x) / screenHalfWidthInUnits;

            var curveEvaluation = this.ScalingCurve.Evaluate(screenCenterVariation);

            // The curve value becomes the scale on all three axes, replacing the previous scale
            // every frame.
            this.transform.localScale = Vector3.one * curveEvaluation;

        }

    }
}
