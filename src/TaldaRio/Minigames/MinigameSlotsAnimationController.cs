/*
 * Wraps the Spine skeleton of the spin button. It plays a one-shot Push animation when a reward
 * arrives and loops Idle on reset. Every Spine event is forwarded through OnEvent together with
 * currentTarget, and a ShowReward event is raised when Push completes.
 */
using TaldaRio.REST.Minigames;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace TaldaRio.Minigames
{
    public class MinigameSlotsAnimationController : Node
    {

        /// <summary>
        /// The empty default handler lets OnEvent be invoked even when nothing has subscribed.
        /// </summary>
        public event AnimationEventHandler OnEvent = (eventName, currentTarget) => { };

        //Animations constants
        private const int NUMBER_OF_TARGETS = 0;
        private const float FADE_OUT_DURATION = 1.5f;
        
        private SkeletonAnimation spinAnimation;
        public int forceAnimation = -1;
    
        private Spine.AnimationState spinAnimationState;
    
        private bool initialized;
        private int currentTarget = -1;

        protected override void OnAwake()
        {        
            //Slot
            spinAnimation = GetChildGameObject("ButtonSpineAnimationMSMachine").GetComponent<SkeletonAnimation>();
        }
    
        protected override void OnStart()
        {
        
            spinAnimationState = spinAnimation.AnimationState;
            spinAnimationState.Event += OnSpinAnimationEvent;
            
            // ResetState does nothing until this flag is set, because spinAnimationState is only
            // assigned here.
            initialized = true;
        }   

        void OnSpinAnimationEvent(TrackEntry trackEntry, Spine.Event evt)
        {
            OnEvent(evt.Data.Name, currentTarget);
        }

        public void FireToTargetWithReward(MinigameReward reward)
        {
            // The non-looping Push replaces whatever is on track 0, and its Complete callback
            // raises ShowReward.
            spinAnimationState.SetAnimation(0, "Push", false).Complete += OnFireAnimationEnded;      
        }
    
        protected virtual void OnFireAnimationEnded(TrackEntry trackEntry)
        {
            OnEvent("ShowReward", currentTarget);
        }

        public void ResetState()
        {
            if(initialized)
            {
                // Loops Idle on track 0, replacing Push or anything else that is playing.
                spinAnimationState.SetAnimation(0, "Idle", true);
                currentTarget = -1;
            }
        }
    }
}
