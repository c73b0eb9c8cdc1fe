/*
 * Shows a prize medal with a count label that can be switched into its activated look. The amount
 * is tracked so that a value set before Start is kept. ActivateMedal relies on the Animator
 * fetched in OnAwake, so it has to be called after the node has woken.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace Bingo
{
    public class WidgetPrizeMedal : Node
    {
        private const string ACTIVE_PRIZE_SPRITE_NAME = "IconBenefit_Medal_0";

        /// <summary>
        /// -1 marks "never set". OnStart uses it to decide whether to show a default of 0.
        /// </summary>
        private long amount = -1L;

        public tk2dTextMesh amountLabel;

        public tk2dSprite medalSprite;

        private Animator animator;

        protected override void OnAwake()
        {
            base.OnAwake();
            this.animator = base.GetComponent<Animator>();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Runs only when SetAmount was not called before Start, so an amount assigned early is
            // not overwritten by 0.
            if (this.amount == -1L)

            {
                this.SetAmount(0L);
            }
        }

        /// <summary>
        /// Fires the "Activate" animator trigger, swaps to the active medal sprite and plays the
        /// sound effect, all in one call.
        /// </summary>
        public void ActivateMedal()
        {
            this.animator.SetTrigger("Activate");
            this.medalSprite.SetSprite("IconBenefit_Medal_0");
            this.PlayMedalActivatedSound();
        }

        public void SetAmount(long amount)
        {
            this.amount = amount;
            this.amountLabel.text = amount.ToStringLocale();
        }

        public void PlayMedalActivatedSound()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonSFXKeys.SFX_005, null, -1f, false);
        }
    }
}
