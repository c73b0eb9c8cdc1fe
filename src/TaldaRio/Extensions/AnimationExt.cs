using UnityEngine;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Legacy Animation helpers acting on every clip state of the component.
    /// </summary>
    public static class AnimationExt
    {
        public static void SetSpeed(this Animation animation, float speed)
        {
            foreach (AnimationState state in animation)
                state.speed = speed;
        }

        public static void SetNormalizedTime(this Animation animation, float normalizedTime)
        {
            foreach (AnimationState state in animation)
                state.normalizedTime = normalizedTime;
        }
    }
}
