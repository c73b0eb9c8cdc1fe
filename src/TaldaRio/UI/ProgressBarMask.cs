/*
 * Shows value out of max by scaling the "Mask" child along x. Init must run first, because it
 * finds the mask and stores max.
 */
using UnityEngine;

namespace TaldaRio.UI
{
    /// <summary>
    /// Count bar (value of max) shown by scaling its "Mask" child along x, optionally animated.
    /// </summary>
    public class ProgressBarMask : Node
    {
        public float AnimationTime = 0.5f;

        Transform mask;
        int maxValue;

        public void Init(int max, int value)
        {
            mask = GetChildTransform("Mask");
            maxValue = max;
            UpdateProgress(value, false);
        }

        public void UpdateProgress(int value, bool animate)
        {
            // For example, 3 of 4 gives 0.75; values outside the range are clamped, and a max of
            // zero or less gives an empty bar.
            float fill = maxValue > 0 ? Mathf.Clamp01((float)value / maxValue) : 0f;
            StopAllActions();
            // Any running animation is stopped first; without animation, or when RunAction returns
            // false, the scale is set at once.
            if (!animate || !RunAction(NodeActionScaleTo.Create(AnimationTime, fill, mask.localScale.y, false, mask.localScale.z), mask))
            {
                mask.localScale = new Vector3(fill, mask.localScale.y, mask.localScale.z);
            }
        }
    }
}
