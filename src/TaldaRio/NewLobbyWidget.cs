/*
 * Drives the lobby buttons and two timed rewards: a daily bonus pushed by the server and a daily
 * gift polled over REST. OnAwake wires the quiz and create-game buttons and starts the gift poll.
 * InitButtons requests the daily bonus, binds the other buttons and can lock create-game behind a
 * level. OnReceivedDailyBonus either arms the bonus button or starts a one-second countdown that
 * asks for the bonus again at zero, while CheckForDailyGift reschedules itself every 60 seconds
 * and its REST reply enables the gift or starts a separate countdown. Unity Invoke timers carry
 * these loops, and OnDie cancels all three.
 */
using System;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.REST;

namespace TaldaRio {
    public class NewLobbyWidget : Node	{

        /// <summary>
        /// Seconds between REST checks for the daily gift; passed straight to Invoke.
        /// </summary>
        private const float CHECK_DAILY_GIFT_PERIOD = 60f;

        private Button buttonDailyGift = null;
        /// <summary>
        /// Time left until the daily bonus, set from the server's "ncc" value and reduced by one
        /// second on each DailyBonusCountdown tick.
        /// </summary>
        private TimeSpan dailyBonusTimeLeft;
        private Button dailyBonusButton = null;
        public tk2dTextMesh dailyBonusLabel = null;
        /// <summary>
        /// Next gift collection time in milliseconds, compared with AdjustedServerTime on every
        /// countdown tick.
        /// </summary>
        private long nextDailyGiftCollect;
        private TimeSpan dailyGiftTimeLeft;
        tk2dTextMesh dailyGiftLabel = null;

        protected override void OnAwake()
        {
            base.OnAwake();
            InitializeDailyGift();
            GetChildButton("ButtonMiniGame2").Map((b) => b.OnTouched = (_) => OnButtonMiniGame2Touched());

            Button buttonCreateGame = GetChildButton("ButtonCreateGame");

            // The create-game button starts unlocked and enabled; InitButtons may lock it later.
            if (buttonCreateGame != null) {
                var lockedLayer = buttonCreateGame.GetChildGameObject("LockedLayer");
                var unlockedLayer = buttonCreateGame.GetChildGameObject("UnlockedLayer");

                if (lockedLayer) {
                    lockedLayer.SetActive(false);
                }

                if (unlockedLayer) {
                    unlockedLayer.SetActive(true);
                }

                buttonCreateGame.Enable();
            }
        }

        private void InitializeDailyGift()
        {
            buttonDailyGift = GetChildButton("ButtonDailyGift");
            if (buttonDailyGift) {
                // Added with +=, so any other touch handlers on the button stay in place.
                buttonDailyGift.OnTouched += CollectDailyGift;

                // The gift starts disabled until the check below reports that it can be collected.
                EnableDailyGift(false);

                CheckForDailyGift();
            }
        }

        public virtual void CollectDailyGift(Button button)
        {
            // The open-popup guard stops repeated taps from stacking roulette popups; the gift is
            // disabled before the popup opens and receives this widget through Init.
            if (!IsPopupOpen<PopupDailyBonusRoulette>()) {
                EnableDailyGift(false);
                OpenPopup<PopupDailyBonusRoulette>((popup) => {
                    popup.Init(this);
                });
            }
        }

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            // Reward actions arrive through the extension channel, and the daily bonus arrives
            // through the event channel that OnReceivedDailyBonus reads.
            SubscribeToServerExtension("lobby.haveRewardAction", OnReceivedHaveRewardAction);
            SubscribeToServerExtension("lobby.onRewardAction", OnRewardAction);
            SubscribeToServerEvent("lobby.dailybonus", OnReceivedDailyBonus);
        }

        /// <summary>
        /// Initializes buttons of lobby
        /// </summary>
        /// <param name="lockCreateButton">if true Lock CreateButton</param>
        public virtual void InitButtons(bool lockCreateButton)
        {
            // Only sends the request; the reply arrives later in OnReceivedDailyBonus.
            GameClient.Instance.RequestDailyBonus();

            // Create game button
            var createGameButton = GetChildButton("ButtonCreateGame");

            if (createGameButton != null) {
                var lockedLayer = createGameButton.GetChildGameObject("LockedLayer");
                var unlockedLayer = createGameButton.GetChildGameObject("UnlockedLayer");

                // Locking disables the button and shows the locked layer, whose label shows
                // gameClient.LevelRanges[1]; the touch handler is not changed in this branch.
                if (lockCreateButton) {
                    createGameButton.Disable();

                    if (unlockedLayer) {
                        unlockedLayer.SetActive(false);
                    }

                    if (lockedLayer) {
                        lockedLayer.SetActive(true);
                    }

                    tk2dTextMesh lockLabel = createGameButton.GetChildLabel("LockedLayer/LockLabel");

                    if (lockLabel) {
                        lockLabel.text = "{0}".Fmt(gameClient.LevelRanges[1]);
                    }
                }
                else {
                    if (unlockedLayer) {
                        unlockedLayer.SetActive(true);
                    }

                    if (lockedLayer) {
                        lockedLayer.SetActive(false);
                    }

                    // Only the unlocked branch binds the create-game request.
                    createGameButton.OnTouched = (_) => gameClient.RequestCreateGame();
                }
            }

            // Play now buttons
            GetChildButton("ButtonPlayNow").Map((b) => b.OnTouched = (_) => Node.CurrentScene.OnPlayNowRequest());
            GetChildButton("ButtonPlayNowClassicGame").Map((b) => b.OnTouched = (_) => Node.CurrentScene.OnPlayNowRequest());
            // The fast-game button goes through the campaign decision point instead of a play-now
            // request.
            GetChildButton("ButtonPlayNowFastGame").Map((b) => b.OnTouched = (_) => CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.LOBBY_PLAY));

            // Buy coins button
            GetChildButton("ButtonBuyCoins").Map((b) => b.OnTouched = (_) => gameClient.RequestCurrencyPacks(CurrencyType.Coins));

            // Match list
            GetChildButton("ButtonMatchList").Map((b) => b.OnTouched = (_) => {
                OpenPopup<MatchListing.PopupMatchListing>("Prefabs/Popups/MatchListing", (mg) => mg.Init());
            });

            // Friend list button
            GetChildButton("ButtonFriendList").Map((b) => b.OnTouched = (_) => FriendListManager.Instance.WidgetFriendList.ShowWidget());


            // Daily offer button
            Button buttonDailyOffer = GetChildButton("ButtonDailyOffer");

            if (buttonDailyOffer != null) {
                buttonDailyOffer.OnTouched = (_) => {
                    // A tap does nothing while a campaign is showing. With V2 campaigns it knocks
                    // the offers decision point; otherwise it waits one frame and checks again
                    // that no campaign appeared before requesting coin packs.
                    if (!CurrentScene.IsShowingCampaign) {

                        if (CampaignManager.GameFeaturesV2Campaigns) {
                            CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.OPEN_OFFERS_LOBBY);
                        }
                        else {
                            this.WaitForFramesAndExec(1, () => {
                                if (!CurrentScene.IsShowingCampaign) {
                                    gameClient.RequestCurrencyPacks(CurrencyType.Coins);
                                }
                            });
                        }
                    }
                };
            }
        }

        private void OnButtonMiniGame2Touched()
        {
            var lblQuizzTimeLeft = GetChildLabel("LabelQuizzTime");
            var quiz = QuizManager.Instance.NextQuizInfo;
            var cost = quiz.Quiz.Config.Cost;
            // Any cost currency other than "lobby.coins" is treated as credits.
            var currency = quiz.Quiz.Config.CostCurrency == "lobby.coins" ? CurrencyType.Coins : CurrencyType.Credits;

            // The visible quiz time label gates payment: when it is active the cost is charged, or
            // the currency shop opens if the player can't afford it; when it is hidden the quiz
            // opens with no charge.
            if (lblQuizzTimeLeft.IsActive() && !gameClient.Player.UserVariables.HasEnoughCurrency(currency, cost)) {
                gameClient.RequestCurrencyPacks(currency);
            }
            else {
                if (lblQuizzTimeLeft.IsActive()) {
                    // The cost is taken by incrementing by its negative before the popup opens.
                    gameClient.Player.UserVariables.IncrementCurrency(currency, -cost, true);
                }

                OpenPopup<PopupQuizz>((p) => p.Init());
            }
        }

        private void OnReceivedDailyBonus(ServerCommand command)
        {
            BaseEvent response = command.SmartFoxEvent;

            // The payload sits under "params"; "ncc" is compared with TimeUtils.CurrentTimeMillis,
            // so it is a millisecond timestamp.
            SFSObject parameters = (SFSObject)response.Params["params"];
            long nextBonus = parameters.GetLong("ncc");

            dailyBonusButton = GetChildButton("ButtonDailyBonus");
            var dailyBonusCollectedLabel = GetChildLabel("DailyBonusCollectedLabel");
            var dailyGiftImage = GetChildGameObject("DailyBonusImage");
            var dailyGiftImageDisabled = GetChildGameObject("DailyBonusImageDisabled");

            if (dailyBonusButton) {
                dailyBonusLabel = dailyBonusButton.GetChildLabel("NextDailyBonusLabel");

                // Collect available
                if (TimeUtils.CurrentTimeMillis() > nextBonus) {
                    dailyBonusButton.Enable(true);
                    dailyBonusLabel.text = string.Empty;
                    dailyBonusCollectedLabel.SetActive(false);
                    dailyGiftImage.SetActive(true);
                    dailyGiftImageDisabled.SetActive(false);
                    dailyGiftImage.GetComponent<Animation>().Map((anim) => {
                        anim.Rewind();
                        anim.Play();
                    });

                    // The whole parameter object is wrapped in a DailyBonus for the popup.
                    dailyBonusButton.OnTouched = (_) => OpenDailyBonusPopup(new DailyBonus(parameters));
                }
                else { //Collect used
                    dailyBonusButton.Disable();
                    // An empty handler replaces the collect action, so a tap does nothing in this
                    // state.
                    dailyBonusButton.OnTouched = (_) => {};
                    dailyBonusCollectedLabel.SetActive(true);
                    // Rewind, Sample and Stop return the animation to its first frame before the
                    // image is hidden.
                    dailyGiftImage.GetComponent<Animation>().Map((anim) => {
                        anim.Rewind();
                        anim.Sample();
                        anim.Stop();
                    });

                    dailyGiftImage.SetActive(false);
                    dailyGiftImageDisabled.SetActive(true);

                    // For example, 3,723,000 ms left gives 1 h 2 min 3 s, shown as 01:02:03.
                    dailyBonusTimeLeft = TimeSpan.FromMilliseconds(nextBonus - TimeUtils.CurrentTimeMillis());
                    dailyBonusLabel.text = GetTimeFormatted(dailyBonusTimeLeft);

                    // Cancelling first stops a repeated bonus event from running two countdowns at
                    // once.
                    CancelInvoke("DailyBonusCountdown");
                    Invoke("DailyBonusCountdown", 1);
                }
            }
        }

        protected virtual void OpenDailyBonusPopup(DailyBonus bonus)
        {
            OpenPopup<PopupDailyBonus>((popup) => popup.InitPopup(bonus));
        }

        private void DailyBonusCountdown()
        {
            // Each tick removes one second. The timer re-arms while hours, minutes or seconds
            // remain, and at zero it requests the bonus again so a new server event refreshes the
            // button.
            dailyBonusTimeLeft = dailyBonusTimeLeft.Subtract(TimeSpan.FromMilliseconds(1000));
            dailyBonusLabel.text = GetTimeFormatted(dailyBonusTimeLeft);

            if (dailyBonusTimeLeft.Hours + dailyBonusTimeLeft.Minutes + dailyBonusTimeLeft.Seconds > 0) {
                Invoke("DailyBonusCountdown", 1);
            }
            else {
                gameClient.RequestDailyBonus();
            }
        }

        /// <summary>
        /// Check if the server has a daily gift to collect
        /// </summary>
        public void CheckForDailyGift()
        {
            // Reschedule the periodic check
            CancelInvoke("CheckForDailyGift");
            // The next check is scheduled before the request, so polling continues every 60
            // seconds even when the REST call fails; DailyGiftCountdown reaching zero also
            // restarts this timer.
            Invoke("CheckForDailyGift", CHECK_DAILY_GIFT_PERIOD);

            if (buttonDailyGift) {
                REST.Minigames.Api.GetExtrabonus((success, response) => {
                    // A failed call or a null response leaves the gift disabled with no countdown.
                    if (success && response != null) {
                        if (response.CanCollect) {
                            EnableDailyGift(true);
                        }
                        else {
                            EnableDailyGift(false);
                            UpdateDailyGiftCountdown(response.NextCollect);
                        }
                    }
                    else {
                        EnableDailyGift(false);
                    }
                });
            }
        }

        private void UpdateDailyGiftCountdown(long nextCollection)
        {
            // Caches the label that DailyGiftCountdown writes to.
            dailyGiftLabel = buttonDailyGift.GetChildLabel("NextDailyGiftLabel");
            nextDailyGiftCollect = nextCollection;
            DailyGiftCountdown();
        }

        private void OnReceivedHaveRewardAction(ISFSObject obj)
        {
        }

        /// <summary>
        /// Daily gift countdown
        /// </summary>
        private void DailyGiftCountdown()
        {
            CancelInvoke("DailyGiftCountdown");

            // The remaining time is recomputed on each tick from the client's adjusted server
            // time, not reduced step by step.
            dailyGiftTimeLeft = TimeSpan.FromMilliseconds(nextDailyGiftCollect - GameClient.Instance.AdjustedServerTime);
            dailyGiftLabel.text = GetTimeFormatted(dailyGiftTimeLeft);

            // This shows the label again after EnableDailyGift(false) hid it, so CheckForDailyGift
            // must disable before it starts the countdown.
            dailyGiftLabel.SetActive(true);

            // At zero the REST check runs again, which either enables the gift or starts a new
            // countdown.
            if (dailyGiftTimeLeft.Hours + dailyGiftTimeLeft.Minutes + dailyGiftTimeLeft.Seconds > 0) {
                Invoke("DailyGiftCountdown", 1);
            }
            else {
                CheckForDailyGift();
            }
        }

        private void OnRewardAction(ISFSObject obj)
        {
            PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format("OnRewardAction => {0}", () => new string[] {obj.GetDump()}));

            // Only the "social.dailyGift" action is handled; it is answered with
            // RequestHaveRewardAction for the same key and 0.
            string descAction = obj.GetUtfString("d");

            // Daily Gift
            if (descAction.Equals("social.dailyGift")) {
                gameClient.RequestHaveRewardAction("social.dailyGift", 0);
            }
        }

        /// <summary>
        /// Enable/Disable Daily gift buttons
        /// <param name="enable">True to enable</param> 
        /// </summary>
        protected void EnableDailyGift(bool enable)
        {
            tk2dTextMesh dailyGiftCollectedLabel = GetChildLabel("DailyGiftCollectedLabel");
            GameObject giftImage = GetChildGameObject("DailyGiftImage");
            GameObject giftImageDisabled = GetChildGameObject("DailyGiftImageDisabled");
            tk2dTextMesh dailyGiftLabel = buttonDailyGift.GetChildLabel("NextDailyGiftLabel");

            // While disabled, the collected label shows; while enabled, it hides.
            dailyGiftCollectedLabel.Map((l) => l.SetActive(!enable));

            // Enabling clears any leftover countdown text before the label is shown.
            if (enable) {
                dailyGiftLabel.Map((l) => l.text = string.Empty);
            }

            // Disabling hides the countdown label; DailyGiftCountdown turns it back on when a
            // countdown starts.
            dailyGiftLabel.Map((l) => l.SetActive(enable));
            buttonDailyGift.Map((l) => l.Enable(enable));

            if (enable) {
                giftImageDisabled.Map((s) => s.SetActive(false));
                giftImage.Map((s) => {
                    s.SetActive(true);
                    s.GetComponent<Animation>().Map((anim) => {
                        anim.Rewind();
                        anim.Play();
                    });
                });
            }
            else {
                giftImage.Map((s) => {
                    // Rewind, Sample and Stop return the animation to its first frame before the
                    // image is hidden.
                    s.GetComponent<Animation>().Map((anim) => {
                        anim.Rewind();
                        anim.Sample();
                        anim.Stop();
                    });
                });

                giftImage.Map((s) => s.SetActive(false));
                giftImageDisabled.Map((s) => s.SetActive(true));
            }
        }

        private string GetTimeFormatted(TimeSpan time)
        {
            // Each part is padded to two digits. TimeSpan.Hours excludes whole days, so 26 hours
            // shows as 02:00:00.
            return $"{time.Hours.ToString("D2")}:{time.Minutes.ToString("D2")}:{time.Seconds.ToString("D2")}";
        }

        protected override void OnPauseChanged(bool bPaused)
        {
            base.OnPauseChanged(bPaused);

            if (bPaused) {
                // Asks for the bonus again each time the pause flag becomes true.
                gameClient.RequestDailyBonus();
            }
        }

        protected override void OnDie()
        {
            base.OnDie();
            // Stops all three Invoke loops so none of them fires after OnDie.
            CancelInvoke("DailyBonusCountdown");
            CancelInvoke("DailyGiftCountdown");
            CancelInvoke("CheckForDailyGift");
        }
    }
}
