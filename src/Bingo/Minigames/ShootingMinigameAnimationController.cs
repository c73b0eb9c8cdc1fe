/*
 * Controls the Spine animation and the six reward targets of the shooting minigame.
 * InitializeTargetsWithRewards optionally shuffles the rewards and turns on the matching prize
 * child under each target, so index i in targetRewards always matches targetContents[i].
 * FireToTargetWithReward finds the target holding the server reward and plays that target's fire
 * animation. The "startFadeOut" Spine event fades every other target to transparent. Each Spine
 * event is passed on through OnEvent together with the current target. Animation calls depend on
 * OnStart having cached the animation state, and ResetState does nothing before that point.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Spine.Unity;
using Spine;
using TaldaRio.REST.Minigames;
using TaldaRio.Extensions;
using TaldaRio;

namespace Bingo.Minigames
{
    public class ShootingMinigameAnimationController : Node
    {
        /// <summary>
        /// Sets how many MiniGamePiece1..6 children OnAwake looks up; child names start at 1 while
        /// indexes start at 0.
        /// </summary>
        const int NUMBER_OF_TARGETS = 6;
        const float FADE_OUT_DURATION = 1.5f;

        /// <summary>
        /// Starts with an empty handler, so raising it never finds a null delegate.
        /// </summary>
        public event AnimationEventHandler OnEvent = (eventName, currentTarget) => {};

        SkeletonAnimation gameAnimation;
        AnimationState gameAnimationState;

        BenefitWrapper[] targetRewards;
        List<UnityEngine.Transform> targetContents;

        bool initialized;

        /// <summary>
        /// Zero-based index of the target being fired at; -1 means no shot, which leaves every
        /// target open to the fade.
        /// </summary>
        int currentTarget = -1;

        /// <summary>
        /// A value above zero skips the reward match: 3 picks index 2 and plays
        /// "AnimationMiniGame3". Zero or below is ignored.
        /// </summary>
        public int forceAnimation = -1;

        protected override void OnAwake()
        {
            // Get targets and targetContents
            targetContents = new List<UnityEngine.Transform>();
            for (int i = 0; i < NUMBER_OF_TARGETS; i++)
            {
                // Builds paths such as "MiniGamePiece1" and "Items1/ContentItem"; the content
                // transform is what gets faded and filled with prizes.
                Node targetNode = GetChildGameObject(string.Format("MiniGamePiece{0}", i + 1)).GetOrAddComponent<Node>();
                UnityEngine.Transform targetContent = targetNode.GetChildTransform(string.Format("Items{0}/ContentItem", i + 1));
                targetContents.Add(targetContent);
            }

            gameAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

        protected override void OnStart()
        {
            gameAnimationState = gameAnimation.AnimationState;
            // Must be cached here before FireToTargetWithReward or ResetState run; initialized
            // marks that it is ready.
            gameAnimationState.Event += OnGameAnimationEvent;

            initialized = true;
        }

        void OnGameAnimationEvent(TrackEntry trackEntry, Event evt)
        {
            // The name comparison ignores case, and the event is still sent on to OnEvent after
            // the fade starts.
            if (evt.Data.Name.EqualsIgnoreCase("startFadeOut"))
            {
                StartFadeOutOfOtherTargetItems();
            }

            OnEvent(evt.Data.Name, currentTarget);
        }

        void StartFadeOutOfOtherTargetItems()
        {
            for (int i = 0; i < targetContents.Count; i++)
            {
                // Leaves only the hit target visible; any running actions on the others are
                // stopped first so the fades do not pile up.
                if (i == currentTarget)
                {
                    continue;
                }

                UnityEngine.Transform targetToFade = targetContents[i];
                Node node = targetToFade.GetOrAddComponent<Node>();
                node.StopAllActions();
                node.RunAction(
                    NodeActionAlphaTo.Create(FADE_OUT_DURATION, 0).OnEnd(action =>
                    {
                        // Forces exactly zero at the end of the tween.
                        node.SetOpacity(0);
                    }));
            }
        }

        public void FireToTargetWithReward(MinigameReward reward)
        {
            // Returns -1 when no target matches; the first target is then used so the shot still plays.
            currentTarget = FindTargetWithReward(reward);
            if (currentTarget < 0)
            {
                PSLog.W(CommonLogCategories.Minigames).Invoke(PSLog.Format("No target matches reward! Amount: {0}, type: {1}", reward.Amount, reward.BenefitType));
                currentTarget = 0;
            }

            // The animation number is one-based, so index 0 plays "AnimationMiniGame1".
            string animationName = GetAnimationName(currentTarget + 1);
            // Clip on track 0, not looping; the Complete hook calls the overridable
            // OnFireAnimationEnded.
            gameAnimationState.SetAnimation(0, animationName, false).Complete += OnFireAnimationEnded;
        }

        protected virtual string GetAnimationName(int posTarget)
        {
            return string.Format("AnimationMiniGame{0}", posTarget);
        }

        protected virtual void OnFireAnimationEnded(TrackEntry trackEntry)
        {
        }

        int FindTargetWithReward(MinigameReward reward)
        {
            if ( forceAnimation > 0 )
                return forceAnimation - 1;
            
            // Returns null when no bet has set up targets yet; the caller then falls back to
            // target 0.
            if (targetRewards == null)
            {
                return -1;
            }

            for (int i = 0; i < targetRewards.Length; i++)
            {
                // Matches both amount and type, and the first match wins, so with duplicate
                // rewards the lower index is hit.
                if (targetRewards[i].Value == reward.Amount && targetRewards[i].BenefitType == reward.BenefitType)
                {
                    return i;
                }
            }

            return -1;
        }

        public void InitializeTargetsWithRewards(BenefitWrapper[] rewards, bool shuffle = true)
        {
            // Get list of random rewards
            targetRewards = shuffle ? EnumerableExt.Shuffle(rewards).ToArray() : rewards.ToArray();

            // Assign rewards to target contents
            int length = targetContents.Count;
            // The count checked is the unshuffled input, which has the same length. For example, 4
            // rewards on 6 targets fills targets 1 to 4 and leaves 5 and 6 showing their old
            // contents.
            if (rewards.Length != targetContents.Count)
            {
                PSLog.W(CommonLogCategories.Minigames).Invoke(PSLog.Format("Number of rewards does not match with number of targets! Number of rewards: {0}, number of targets: {1}", rewards.Length, targetContents.Count));
                length = Math.Min(targetContents.Count, targetRewards.Length);
            }

            for (int i = 0; i < length; i++)
            {
                // All prize children are turned off first so that only one stays visible per
                // target.
                targetContents[i].SetActiveAllChildren(false);

                // The child name comes from the reward type; an assumption here is that each
                // target has PrizeCoins, PrizeCredits and PrizeExperience children.
                targetContents[i].Find(GetRewardChildName(targetRewards[i])).gameObject.SetActive(true);
            }
        }

        string GetRewardChildName(BenefitWrapper benefitWrapper)
        {
            // Every type other than CREDITS and POINTS falls back to the coin prize.
            string childName = "PrizeCoins";
            switch (benefitWrapper.BenefitType)
            {
                case BenefitWrapper.BenefitTypes.CREDITS:
                    childName = "PrizeCredits";
                    break;
                case BenefitWrapper.BenefitTypes.POINTS:
                    childName = "PrizeExperience";
                    break;
            }
            
            return childName;
        }

        public void ResetState()
        {
            if (initialized)
            {
                // Track 0 loops "Waiting" until the next shot replaces it.
                gameAnimationState.SetAnimation(0, "Waiting", true);

                SetAllTargetsItemsAlpha(1);

                // Clearing the target after the opacity reset means the next fade only spares a
                // newly chosen target.
                currentTarget = -1;
            }
        }

        void SetAllTargetsItemsAlpha(float alpha)
        {
            foreach (UnityEngine.Transform targetContent in targetContents)
            {
                Node node = targetContent.GetOrAddComponent<Node>();
                node.SetOpacity(alpha);
            }
        }
    }

   
}
