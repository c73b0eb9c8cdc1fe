/*
 * Slice knob whose collider starts off until RouletteSlice.SetKnobCollision enables it.
 */
using UnityEngine;

namespace TaldaRio
{
    public class RouletteKnob : Node
    {
        protected override void OnAwake()
        {
            base.OnAwake();

            // Deactivate knob collider
            SetCollisions(false);
        }
    }
}
