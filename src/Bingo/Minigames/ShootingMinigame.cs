/*
 * Runs a bet-then-shoot minigame by linking the base minigame flow to a
 * ShootingMinigameAnimationController on the same object and to the bingo scene's "TimerWidget".
 * When a bet is chosen, it asks the client for that bet index's benefits and places them on the
 * targets. When the play response arrives, it fires at the target that holds the reward. Once the
 * reward is shown, it waits 1.5 seconds and then resets the UI and the animation. When the scene
 * timer reaches two seconds or fewer, the bet buttons are hidden.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Minigames;
using TaldaRio.REST.Minigames;
using TaldaRio.Bingo;

namespace Bingo.Minigames
{
    public class ShootingMinigame : Minigame
    {
        ShootingMinigameAnimationController animationController;

        /// <summary>
        /// Null until the scene lookup succeeds; OnActiveChanged uses that null to decide whether
        /// to retry the subscription.
        /// </summary>
        TimerWidget buyTimerWidget;

        protected override void OnAwake()
        {
            base.OnAwake();

            animationController = GetComponent<ShootingMinigameAnimationController>();
            SubscribeToTimerWidgetEvent();
        }

        void SubscribeToTimerWidgetEvent()
        {
            this.WithGameScene(
                scene =>
                {
                    // Only a BingoBaseGameScene has the timer widget; in any other scene this
                    // quietly does nothing.
                    var bingoBaseGameScene = scene as BingoBaseGameScene;
                    if (bingoBaseGameScene == null)
                    {
                        return;
                    }

                    buyTimerWidget = bingoBaseGameScene.GetChildWidget<TimerWidget>("TimerWidget");
                    if (buyTimerWidget == null)
                    {
                        return;
                    }

                    buyTimerWidget.OnUpdateSec += OnTimerWidgetUpdateSec;
                });
        }

        void OnTimerWidgetUpdateSec(long secs)
        {
            // Runs on every tick of 2, 1 or 0 seconds; this handler only hides the buttons and
            // never shows them again.
            if (secs <= 2)
            {
                ui.SetButtonsActive(false);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Subscribed in OnStart, not OnAwake, since the controller's animation state only
            // becomes usable in its own OnStart.
            animationController.OnEvent += OnAnimationEvent;
        }

        protected virtual void OnAnimationEvent(string eventName, int currentTarget)
        {
            PSLog.L(CommonLogCategories.Minigames).Invoke(PSLog.Format("Animation event: {0}", eventName));
        }

        protected override void ResetState()
        {
            // The UI is made active before the base reset runs.
            ui.SetActive(true);

            base.ResetState();

            animationController.ResetState();
        }

        protected override void OnActiveChanged(bool active)
        {
            base.OnActiveChanged(active);

            // The initialized check skips the reset on an activation that happens before the base
            // has finished setting up.
            if (active && initialized)
            {
                ResetState();

                // Retries the lookup on each activation until a timer widget is found, because the
                // OnAwake attempt returns early when the scene or widget is missing.
                if (buyTimerWidget == null)
                {
                    SubscribeToTimerWidgetEvent();
                }
            }
        }

        protected override void OnPlayWithBetResponse(MinigameReward reward)
        {
            base.OnPlayWithBetResponse(reward);
            // A null reward plays no shot, so the animation stays in its current state.
            if (reward != null)
                animationController.FireToTargetWithReward(reward);
        }

        protected override void OnUserSelectedBet(int bet, bool shuffle)
        {
            base.OnUserSelectedBet(bet, shuffle);

            BetBenefits betBenefits = client.GetBenefitsForBetIndex(bet);
            // A null benefit set turns into an empty array, so the controller always gets an
            // array; it then logs a count mismatch and fills no targets.
            animationController.InitializeTargetsWithRewards(betBenefits == null ? new BenefitWrapper[0] : betBenefits.Benefits, shuffle);
        }

        protected override void OnRewardShown()
        {
            base.OnRewardShown();

            // After 1.5 seconds, ResetState puts the animation back to looping "Waiting" and
            // restores full target opacity.
            this.WaitForSecondsAndExec(1.5f, ResetState);
        }
    }
}
