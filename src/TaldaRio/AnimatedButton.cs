/*
 * A button that also drives an Animator bool. When a pending touch is notified and a touch handler
 * is attached, it sets the pressed parameter before the base notification runs, and UnpressButton
 * clears the parameter.
 */
using UnityEngine;

namespace TaldaRio
{
    public class AnimatedButton : Button
    {
        public string AnimParamName = "Pressed";

        private Animator animator;

        protected override void OnAwake()
        {
            base.OnAwake();

            // The Animator is looked up only here, and PressButton uses it, so press calls must
            // come after OnAwake.
            animator = GetComponent<Animator>();
        }

        protected override void NotifyTouched()
        {
            if ( TouchPending )
            {
                if ( OnTouched != null )
                    PressButton();
            }
            base.NotifyTouched();
        }

        public void PressButton( bool pressed = true )
        {
            animator.SetBool( AnimParamName, pressed );
        }

        public void UnpressButton()
        {
            PressButton( false );
        }
    }
}
