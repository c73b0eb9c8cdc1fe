/*
 * Runs server-driven campaigns at named decision points. A knock sends the point and its client
 * data to the campaign API, and a non-empty reply becomes a Campaign whose action decisions are
 * shown or resolved one after another until none is left. Knocks come from store purchase events,
 * scene travel, game end and exit, and public static entry points, and all of them pass through
 * KnockDecisionPoint on the singleton instance. Only one knock or campaign runs at a time; others
 * are queued, and EndCampaign, the common teardown, restores the scene, reports to the knock's
 * callback and starts the next queued knock. Travel to a new scene drops all of this state.
 */
using TalsaVik.Actors.Campaign;
using System.Collections;
using TaldaRio.Model.Campaign;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using TaldaRio.Analytics;
using TaldaRio.Connection;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using TaldaRio.Plugins.FirebaseIntegration;

namespace TaldaRio
{
    public class CampaignManager : PersistentSingleton<CampaignManager, ShowInHierarchy>
    {
        /// <summary>
        /// Only V2Property is named, in the warning logged when V2 campaigns are off; the flag
        /// itself is read from CampaignsServerSettings.
        /// </summary>
        public static readonly string V2Property = "game.conf.uses_campaigns_v2";
        public static readonly string TestABProperty = "game.conf.testab_campaigns_v2";

        /// <summary>
        /// One request to knock a decision point: the point, the client data sent with it and an
        /// optional callback. ParseCampaign sets campaignHandledKnock to true once a campaign is
        /// built, and EndKnock passes that flag to the callback, so callers get false for empty
        /// replies, request errors, disabled V2 campaigns and HTML failures.
        /// </summary>
        public class KnockData
        {
            public bool campaignHandledKnock = false;

            private Action<bool> onKnockCompleted;

            public KnockData(DecisionPoint decisionPoint, Hashtable clientData, Action<bool> onKnockCompleted)
            {
                DecisionPoint = decisionPoint;
                ClientData = clientData;
                this.onKnockCompleted = onKnockCompleted;
            }

            public DecisionPoint DecisionPoint { get; private set; }

            public Hashtable ClientData { get; private set; }

            public void EndKnock()
            {
                onKnockCompleted.SafeInvoke(campaignHandledKnock);
            }

            /// <summary>
            /// Placeholder with DecisionPoint.NONE, empty client data and no callback, used by
            /// HTML5CampaignFailed when no knock is current.
            /// </summary>
            public static KnockData EmptyKnockData()
            {
                return new KnockData(DecisionPoint.NONE, new Hashtable(), null);
            }
        }

        /// <summary>
        /// The only values LastGameResult accepts; any other value is stored as
        /// GAME_EXIT_NOT_STARTED.
        /// </summary>
        private static readonly CampaignManager.DecisionPoint[] LastGameResultAvailableDecisions =
        {
            DecisionPoint.GAME_EXIT_NOT_STARTED,
            DecisionPoint.GAME_EXIT_WIN,
            DecisionPoint.GAME_EXIT_LOSE,
            DecisionPoint.GAME_LEAVE
        };

        private static readonly Enum LOG_CATEGORY = CommonLogCategories.Campaigns;
        private static readonly Enum LOG_CATEGORY_VERBOSE = CommonLogCategories.CampaignsVerbose;

        /// <summary>
        /// Raised when a knock starts its request; CampaignFinished is raised only when a teardown
        /// leaves the queue empty.
        /// </summary>
        public class CampaignStarted : IEvent
        {
            public CampaignStarted() { }
        }
        public class CampaignFinished : IEvent
        {
            public CampaignFinished() { }
        }

        /// <summary>
        /// True from the start of a knock request until its reply is parsed or fails; while it is
        /// set, further knocks are queued or dropped.
        /// </summary>
        private bool alreadyKnocking = false;
        /// <summary>
        /// The knock whose request or campaign is in progress; EndCampaign invokes its callback and
        /// then clears it.
        /// </summary>
        private KnockData currentKnockData;

        /// <summary>
        /// Built from the last non-empty reply; while it is non-null a campaign is running and new
        /// knocks are held back.
        /// </summary>
        private Campaign campaign;
        /// <summary>
        /// Webview popup used by HTML action decisions; StartCampaign finds it, and EndCampaign or
        /// scene travel closes it.
        /// </summary>
        private PopupCampaignWebview popupWebview;

        /// <summary>
        /// While true, knocks are queued and the queue is not resumed.
        /// </summary>
        private bool shouldWaitForAds = false;

        /// <summary>
        /// Cached on first use, so the same delegate instance is passed on every login or guest
        /// knock.
        /// </summary>
        private static Action<bool> onFirebasePendingActionComplete;
        private static Action<bool> onGuestCantMergeKnockResponse;
        private static Action<bool> onGuestPostMergeKnockResponse;

        /// <summary>
        /// Knocks that arrived while another was in progress; EndCampaign resumes them one at a
        /// time, in arrival order.
        /// </summary>
        private readonly Queue<KnockData> queuedDecisions = new Queue<KnockData>();

        public bool AlreadyKnocking
        {
            get
            {
                return alreadyKnocking;
            }
        }

        public KnockData CurrentKnockData
        {
            get
            {
                return currentKnockData;
            }
        }

        /// <summary>
        /// Returns a snapshot copy; changing the returned list does not touch the queue.
        /// </summary>
        public List<KnockData> PendingDecisions
        {
            get
            {
                return queuedDecisions.ToList();
            }
        }

        /// <summary>
        /// Both the server V2 option and the A/B gate must pass before any knock reaches the API.
        /// </summary>
        public static bool GameFeaturesV2Campaigns
        {
            get { return CampaignsServerSettings.Options.UseV2 && EntersTestAB; }
        }

        /// <summary>
        /// When the A/B test option is off, every player enters. When it is on, only a player for
        /// whom TestABIsPlayerA is true enters, and the GameClient instance must exist (Unity
        /// object truth test) for that check to run.
        /// </summary>
        private static bool EntersTestAB
        {
            get
            {
                var isTestABNotEnable = !CampaignsServerSettings.Options.TestAbV2;
                return isTestABNotEnable ||
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance &&
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.TestABIsPlayerA();
            }
        }

        private DecisionPoint _lastGameResult = DecisionPoint.GAME_EXIT_NOT_STARTED;

        public DecisionPoint LastGameResult
        {
            get
            {
                return _lastGameResult;
            }
            set
            {
                // Example: setting GAME_EXIT_WIN keeps it, while setting NONE or GAME_END_WIN
                // stores GAME_EXIT_NOT_STARTED.
                _lastGameResult = LastGameResultAvailableDecisions.Contains(value) ? value : DecisionPoint.GAME_EXIT_NOT_STARTED;
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Store purchase results and travel-outro completion are the events that knock
            // decision points automatically.
            RegisterEvents();
        }

        private void RegisterEvents()
        {
            GlobalEventManager.AddListener<StoreControllerOnPurchaseSuccessEvent>(OnStoreControllerPurchaseSuccess);
            GlobalEventManager.AddListener<StoreControllerOnPurchaseFailedEvent>(OnStoreControllerPurchaseFailed);
            GlobalEventManager.AddListener<StoreControllerOnPurchaseCancelledEvent>(OnStoreControllerPurchaseCancelled);
            GlobalEventManager.AddListener<AppLifeCycleTravelOutroCompletedEvent>(OnTravelOutroComplete);
        }


        private void OnStoreControllerPurchaseSuccess(StoreControllerOnPurchaseSuccessEvent e)
        {
            // Purchases from PaymentZone NONE or TICKET_RECOVER knock nothing. Other zones knock
            // an after-buy point with the zone name and the receipt id, which is null when there
            // is no receipt.
            if (e.PaymentZone == PaymentZone.NONE || e.PaymentZone == PaymentZone.TICKET_RECOVER)
            {
                return;
            }
            KnockDecisionPoint(DecisionPoint.AFTER_BUY_OK, BuildAfterBuyClientData(e.PaymentZone, e.Receipt?.Id));
        }
        private void OnStoreControllerPurchaseFailed(StoreControllerOnPurchaseFailedEvent e)
        {
            // Same zone filter as the success handler.
            if (e.PaymentZone == PaymentZone.NONE || e.PaymentZone == PaymentZone.TICKET_RECOVER)
            {
                return;
            }
            KnockDecisionPoint(DecisionPoint.AFTER_BUY_CANCEL, BuildAfterBuyClientData(e.PaymentZone, e.Receipt?.Id));
        }
        private void OnStoreControllerPurchaseCancelled(StoreControllerOnPurchaseCancelledEvent e)
        {
            // Same zone filter as the success handler.
            if (e.PaymentZone == PaymentZone.NONE || e.PaymentZone == PaymentZone.TICKET_RECOVER)
            {
                return;
            }
            KnockDecisionPoint(DecisionPoint.AFTER_BUY_ERROR, BuildAfterBuyClientData(e.PaymentZone, e.Receipt?.Id));
        }

        /// <summary>
        /// Starts the oldest queued knock only when the ads wait is off; the dequeued data goes
        /// back through KnockDecisionPoint, which checks every gate again.
        /// </summary>
        private void TryToResumeDecisionPointQueu()
        {
            if (queuedDecisions.Count > 0 && !shouldWaitForAds)
            {
                var data = queuedDecisions.Dequeue();
                KnockDecisionPoint(data);
            }
        }

        /// <summary>
        /// Wraps the arguments in a KnockData; clientData may stay null, and only non-null data is
        /// logged.
        /// </summary>
        public static void KnockDecisionPoint(DecisionPoint decisionPoint, Hashtable clientData = null, Action<bool> onKnockCompleted = null)
        {
            KnockDecisionPoint(new KnockData(decisionPoint, clientData, onKnockCompleted));
        }

        public static void KnockDecisionPoint(KnockData data)
        {
            PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format("({0}) Trying to knock decision point.", data.DecisionPoint));

            if (data.ClientData != null)
            {
                PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format("Knocking with clientData: {0}", data.ClientData.ToJSONString()));
            }

            // A missing singleton or the NONE point returns without calling EndKnock, so the
            // caller's callback never runs.
            if (PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance == null || data.DecisionPoint == DecisionPoint.NONE)
            {
                PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format("({0}) Tryied to knock an unsuported decision point.", data.DecisionPoint));
                return;
            }

            // With V2 campaigns off, the knock ends at once and the callback receives
            // campaignHandledKnock, which is false unless the caller set it.
            if (!GameFeaturesV2Campaigns)
            {
                PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format("({0}) Game does not feature campaignsV2. Check {1} property.", data.DecisionPoint, V2Property));
                data.EndKnock();
                return;
            }

            // Busy means a campaign is running, an ads wait is on or a request is in flight. The
            // new knock is queued only when a current knock exists for a different point and no
            // queued knock has the same point; otherwise it is dropped without its callback.
            // Example: during an INIT_CONFIG request, a LOGIN knock is queued, but a second LOGIN
            // knock or another INIT_CONFIG knock is dropped.
            if ((PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.campaign != null) || PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.shouldWaitForAds || PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.alreadyKnocking)
            {
                var exists = PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.queuedDecisions.Any(anyData => anyData.DecisionPoint == data.DecisionPoint);
                if (PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.currentKnockData != null && PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.currentKnockData.DecisionPoint != data.DecisionPoint && !exists)
                {
                    PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.queuedDecisions.Enqueue(data);
                }
                return;
            }

            // Camera and mini game stay frozen and hidden until EndCampaign restores them.
            Scene.FreezeCam();
            Scene.HideMiniGame();

            GlobalEventManager.TriggerEvent(new CampaignStarted());

            // Marked busy before the request so that knocks raised meanwhile take the queue branch
            // above.
            PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.alreadyKnocking = true;
            PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.currentKnockData = data;

            var built = new UIAnalyticsEventBuilder()
                .SetUIAction(UIAction.SHOW)
                .SetUIType(UIType.CAMPAIGN)
                .SetUITime(UITime.NONE)
                .SetUILocation(data.DecisionPoint.ToString())
                .SetWidgetName("CAMPAIGN_KNOCK_START")
                .SetObjectId(string.Empty)
                .SetObjectDesc(string.Empty);
            PersistentSingleton<TalsavikAnalytics, HideInHierarchy>.Instance.RegisterUIEvent(built.Build());

            // On success the raw reply text goes to ParseCampaign. On failure the busy flag is
            // cleared first, and teardown goes through EndCampaign, whose EndKnock reports false.
            CampaignApiRequests.GetCampaign(data.DecisionPoint, data.ClientData, result =>
            {
                PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.ParseCampaign(data, result);

            }, error =>
            {
                PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.alreadyKnocking = false;
                PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.EndCampaign();
                PSLog.E(LOG_CATEGORY).Invoke(PSLog.Format("({0}) Failed to request campaign. Error: {1}", data.DecisionPoint, error));
            });
        }

        /// <summary>
        /// Stores the win or loss as GAME_EXIT_WIN or GAME_EXIT_LOSE for the later exit knock, then
        /// knocks GAME_END_WIN or GAME_END_LOSE now, using the game's default client data when none
        /// is given.
        /// </summary>
        public static void KnocGameEndDecisionPoint(bool imWinner, Hashtable clientData = null, Action<bool> onCompleted = null)
        {
            PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.LastGameResult = imWinner ? DecisionPoint.GAME_EXIT_WIN : DecisionPoint.GAME_EXIT_LOSE;

            var decisionPoint = imWinner ? DecisionPoint.GAME_END_WIN : DecisionPoint.GAME_END_LOSE;

            KnockDecisionPoint(new KnockData(decisionPoint, clientData ?? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameDefaultClientData(), onCompleted));
        }

        /// <summary>
        /// Knocks whatever LastGameResult holds and then resets it; NONE is not an accepted value,
        /// so the reset stores GAME_EXIT_NOT_STARTED. Example: after a win, the first exit knocks
        /// GAME_EXIT_WIN, and a later exit without a new game end knocks GAME_EXIT_NOT_STARTED.
        /// </summary>
        public static void KnockGameExitDecisionPoint(Hashtable clientData = null)
        {
            var decisionPoint = PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.LastGameResult;
            PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.LastGameResult = DecisionPoint.NONE;
            KnockDecisionPoint(decisionPoint, clientData ?? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameDefaultClientData());
        }

        public static void KnockLobbyModes()
        {
            KnockDecisionPoint(DecisionPoint.LOBBY_MODES, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameDefaultClientData());
        }

        /// <summary>
        /// Knocks LINK when the current deep link has a PsCampaign, sending it as uidCampaign, and
        /// LOGIN otherwise; a pending Firebase messaging action is handled first.
        /// </summary>
        private static void KnockLoginDecisionPoint()
        {
            var firebasePlugin = FirebasePlugin.GetInstance();
            var firebaseMessaging = firebasePlugin.GetFeature<FirebaseMessaging>();

            if (onFirebasePendingActionComplete == null)
            {
                onFirebasePendingActionComplete = result =>
                {
                    DeepLink deepLink = GameController.Instance.Connection.CurrentDeepLink;

                    if (deepLink != null && deepLink.PsCampaign != null)
                    {
                        var data = new Hashtable();
                        data["uidCampaign"] = deepLink.PsCampaign;

                        KnockDecisionPoint(DecisionPoint.LINK, data);
                    }
                    else
                    {
                        KnockDecisionPoint(DecisionPoint.LOGIN);
                    }
                };
            }

            Action<bool> completeCallback = onFirebasePendingActionComplete;

            // A pending action with its own campaign gets no callback, so neither LOGIN nor LINK
            // is knocked from here. Other pending actions trigger the knock when they call back,
            // and with no pending action the knock happens at once.
            if (firebaseMessaging != null && firebaseMessaging.PendingAction != null)
            {
                if (firebaseMessaging.PendingAction.HasCampaign)
                {
                    firebaseMessaging.PendingAction.CallToAction(null);
                }
                else
                {
                    firebaseMessaging.PendingAction.CallToAction(completeCallback);
                }
            }
            else
            {
                completeCallback(true);
            }
        }

        private static void KnockInitConfigDecisionPoint()
        {
            KnockDecisionPoint(DecisionPoint.INIT_CONFIG);
        }

        private static void KnockGuestDecisionPoint()
        {
            // The cant-merge knock takes precedence; post-merge is checked only when cant-merge is
            // not flagged.
            if (TalsavikConnection.CurrentGuestInfo.ShouldKnockCantMergeCampaign)
            {
                var dp = (int)CampaignManager.DecisionPoint.GUEST_CANT_MERGE;
                if (onGuestCantMergeKnockResponse == null)
                {
                    // Runs through EndKnock whatever the outcome. It clears and saves the flag so
                    // the knock is not repeated on the next lobby arrival, then refreshes avatars.
                    onGuestCantMergeKnockResponse = (processed) =>
                    {
                        PSLog.E(CommonLogCategories.RESTClient).Invoke(PSLog.Format("ShouldKnockCantMergeCampaign --- CurrentGuestInfo: '{0}'", TalsavikConnection.CurrentGuestInfo.Id));
                        TalsavikConnection.CurrentGuestInfo.ShouldKnockCantMergeCampaign = false;
                        TalsavikConnection.CurrentGuestInfo.Save();
                        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.SearchAndRefreshAvatars();
                    };
                }
                KnockDecisionPoint((CampaignManager.DecisionPoint)dp, null, onGuestCantMergeKnockResponse);
            }
            else if (TalsavikConnection.CurrentGuestInfo.ShouldKnockPostMergeCampaign)
            {
                var data = new Hashtable();
                data["guestId"] = TalsavikConnection.CurrentGuestInfo.Id;
                // The merge result is sent as its enum name in lowercase.
                data["userExistsResponse"] = TalsavikConnection.CurrentGuestInfo.LastMergeResult.ToString().ToLowerInvariant();
                var dp = (int)CampaignManager.DecisionPoint.GUEST_POST_MERGE;

                if (onGuestPostMergeKnockResponse == null)
                {
                    onGuestPostMergeKnockResponse = (processed) =>
                    {
                        PSLog.E(CommonLogCategories.RESTClient).Invoke(PSLog.Format("ShouldKnockPostMergeCampaign --- CurrentGuestInfo: '{0}'", TalsavikConnection.CurrentGuestInfo.Id));
                        TalsavikConnection.CurrentGuestInfo.ShouldKnockPostMergeCampaign = false;
                        TalsavikConnection.CurrentGuestInfo.Save();
                        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.SearchAndRefreshAvatars();
                    };
                }

                KnockDecisionPoint((CampaignManager.DecisionPoint)dp, data, onGuestPostMergeKnockResponse);
            }
        }


        public static void KnockGameEventDecisionPoint(string eventName, Hashtable clientData = null)
        {
            // A supplied clientData table is changed in place: its event key is set, or
            // overwritten, with eventName.
            if (clientData == null)
            {
                clientData = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameDefaultClientData();
            }
            clientData["event"] = eventName;
            KnockDecisionPoint(DecisionPoint.GAME_EVENT, clientData);
        }

        /// <summary>
        /// Called when the request succeeds. It clears the busy flag, logs analytics, and then
        /// either runs the fallback for an empty reply or builds and starts the campaign.
        /// </summary>
        private void ParseCampaign(KnockData data, string text)
        {
            currentKnockData = data;

            PSLog.L(LOG_CATEGORY_VERBOSE).Invoke(PSLog.Format("Received campaign data for decisionPoint {0}: {1}", data.DecisionPoint, text));

            alreadyKnocking = false;

            var built = new UIAnalyticsEventBuilder()
                .SetUIAction(UIAction.SHOW)
                .SetUIType(UIType.CAMPAIGN)
                .SetUITime(UITime.NONE)
                .SetUILocation(data.DecisionPoint.ToString())
                .SetWidgetName("CAMPAIGN_KNOCK_RECEIVED")
                .SetObjectId(string.Empty)
                .SetObjectDesc(string.Empty);
            PersistentSingleton<TalsavikAnalytics, HideInHierarchy>.Instance.RegisterUIEvent(built.Build());

            // Only the exact text {} counts as empty; the point's fallback runs and the knock ends
            // with campaignHandledKnock still false.
            if (text == "{}")
            {
                PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format("DecisionPoint {0} came empty.", data.DecisionPoint));
                ProcessFallbackDecision(data.DecisionPoint);
                EndCampaign();
                return;
            }

            var model = text.FromJSONString();
            campaign = new Campaign(SFSObjectWrapper<CampaignData>.CreateOrNull(model), data);
            // Set before the campaign starts, so EndKnock later reports true even if the campaign
            // ends without the player acting.
            data.campaignHandledKnock = true;
            StartCoroutine(StartCampaign(campaign));
        }

        /// <summary>
        /// For campaigns with HTML decisions, opens the HTML campaign and polls once per frame
        /// until its webview can be retrieved, so that ProcessHtmlActionDecision has a popup to
        /// use; it then processes the campaign's current decision.
        /// </summary>
        private IEnumerator StartCampaign(Campaign campaign)
        {
            if (campaign.HasHtmlActionDecisions)
            {
                Utils.OpenHtmlCampaign(campaign);

                while (popupWebview == null)
                {
                    popupWebview = Utils.RetrieveHtmlCampaignWebview();
                    yield return new WaitForEndOfFrame();
                }
            }

            var actionDecision = campaign.CurrentDecision;
            ProcessActionDecision(actionDecision);
        }

        /// <summary>
        /// Common teardown for errors, empty replies, and finished or failed campaigns. It restores
        /// the scene, reports the knock's result, drops the campaign and popup, and then starts the
        /// next queued knock or, if the queue is empty, raises CampaignFinished.
        /// </summary>
        private void EndCampaign()
        {
            // Exceptions from the scene calls are swallowed so that the callback and the state
            // reset still run.
            try
            {
                Scene.UnfreezeCamera();
                Scene.ShowMiniGame();
            }
            catch { }

            if (currentKnockData != null)
            {
                // The callback runs before the fields below are cleared.
                currentKnockData.EndKnock();
            }
            currentKnockData = null;
            campaign = null;

            if (popupWebview != null)
            {
                popupWebview.CleanUpAndClose();
                popupWebview = null;
            }

            // Only one queued knock is resumed here; when the ads wait blocks it, neither that
            // knock nor CampaignFinished follows.
            if (queuedDecisions.Count > 0)
            {
                TryToResumeDecisionPointQueu();
            }
            else
            {
                GlobalEventManager.TriggerEvent(new CampaignFinished());
            }
        }

        /// <summary>
        /// Makes the current knock report false, then tears down the same way as any other end.
        /// </summary>
        public static void HTML5CampaignFailed()
        {
            var knockData = PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.currentKnockData ??
                            KnockData.EmptyKnockData();

            knockData.campaignHandledKnock = false;
            PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.EndCampaign();
        }

        /// <summary>
        /// Records a decision on the identified action. A missing campaign or an unknown id ends
        /// the campaign; otherwise the decision is posted to the API, the campaign picks the next
        /// action decision, and a null next decision ends the campaign.
        /// </summary>
        public void DecisionWasMade(int idActionDecision, ActionDecisionType decisionType, Hashtable decisionData = null)
        {
            if (campaign == null)
            {
                EndCampaign();
                return;
            }

            var actionDecision = campaign.FindActionDecisionById(idActionDecision);
            if (actionDecision == null)
            {
                EndCampaign();
                return;
            }

            CampaignApiRequests.PostDecision(actionDecision, decisionType);

            var newDecision = campaign.DecisionWasMade(decisionType, decisionData);
            if (newDecision != null)
            {
                ProcessActionDecision(newDecision);
            }
            else
            {
                EndCampaign();
            }
        }

        private void ProcessActionDecision(ActionDecision actionDecision)
        {
            PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format("Processing new decisionPoint. Id: {0}, Type: {1}.", actionDecision.Id, actionDecision.Type));

            // NATIVE decisions are rejected and COMMAND decisions accepted at once; each goes back
            // through DecisionWasMade, so chains of them resolve in one call. HTML waits on the
            // webview, and UNDEFINED ends the campaign. A type that matches no case does nothing
            // here.
            switch (actionDecision.Type)
            {
                case ActionType.NATIVE:
                    {
                        ProcessNativeActionDecision(actionDecision);
                        break;
                    }
                case ActionType.HTML:
                    {
                        ProcessHtmlActionDecision(actionDecision);
                        break;
                    }
                case ActionType.COMMAND:
                    {
                        ProcessCommandActionDecision(actionDecision);
                        break;
                    }
                case ActionType.UNDEFINED:
                    {
                        EndCampaign();
                        break;
                    }
            }
        }

        private void ProcessNativeActionDecision(ActionDecision actionDecision)
        {
            DecisionWasMade(actionDecision.Id, ActionDecisionType.REJECT);
        }

        /// <summary>
        /// When the webview shows the decision, only a show is posted, and the campaign waits for a
        /// later DecisionWasMade call; when it cannot be shown, the decision is rejected.
        /// </summary>
        private void ProcessHtmlActionDecision(ActionDecision actionDecision)
        {
            popupWebview.ShowActionDecision(actionDecision, result =>
            {
                if (result)
                {
                    CampaignApiRequests.PostShow(actionDecision);
                }
                else
                {
                    DecisionWasMade(actionDecision.Id, ActionDecisionType.REJECT);
                }
            });
        }

        private void ProcessCommandActionDecision(ActionDecision actionDecision)
        {
            DecisionWasMade(actionDecision.Id, ActionDecisionType.ACCEPT);
        }

        /// <summary>
        /// On arrival in the lobby, INIT_CONFIG is knocked first and guest, login or exit knocks
        /// follow; with V2 on, those later knocks are queued behind the INIT_CONFIG request when
        /// their points differ. When there is no current scene, any running campaign is ended.
        /// </summary>
        private void OnTravelOutroComplete(AppLifeCycleTravelOutroCompletedEvent e)
        {
            var prevSceneType = GameController.Instance.PreviousSceneType;
            var currentScene = GameController.GetCurrentScene();

            if (currentScene == null)
            {
                EndCampaign();
                return;
            }

            var scene = currentScene.GetSceneType();
            switch (scene)
            {
                case Scene.SceneType.Lobby:
                    KnockInitConfigDecisionPoint();
                    KnockGuestDecisionPoint();
                    break;
            }

            switch (prevSceneType)
            {
                // Coming from login or entry into the lobby knocks LOGIN or LINK; coming from a
                // game into the lobby knocks the stored exit result.
                case Scene.SceneType.Login:
                case Scene.SceneType.Entry:
                    if (scene == Scene.SceneType.Lobby)
                    {
                        KnockLoginDecisionPoint();
                    }
                    break;
                case Scene.SceneType.Game:
                    if (scene == Scene.SceneType.Lobby)
                    {
                        KnockGameExitDecisionPoint();
                    }
                    break;
            }
        }

        protected Hashtable BuildGameClientData(string roomName)
        {
            var data = new Hashtable();
            data.Add("roomName", roomName);
            return data;
        }

        protected Hashtable BuildAfterBuyClientData(PaymentZone zone, string skuId)
        {
            // The zone's enum name in lowercase; for example, TICKET_RECOVER would give
            // ticket_recover. sku_id may be null.
            var paymentZoneName = Enum.GetName(typeof(PaymentZone), zone).ToLower();
            var data = new Hashtable();
            data.Add("buy_started_from", paymentZoneName);
            data.Add("sku_id", skuId);

            return data;
        }

        private void TestModel(string text)
        {
            PSLog.D(LOG_CATEGORY).Invoke(PSLog.Format("Testing campaign model: {0}", text));

            var json = text.FromJSONString();
            var model = SFSObjectWrapper<CampaignData>.CreateOrNull(json);
            PSLog.D(LOG_CATEGORY).Invoke(PSLog.Format("{0}", model.ToString()));
        }

        /// <summary>
        /// Travel resets all campaign state: the popup is closed, and the current and queued knocks
        /// are discarded without their callbacks and without CampaignFinished. The camera freeze is
        /// not undone here.
        /// </summary>
        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            base.OnTravelToSceneStarted(prevScene, newScene);

            if (popupWebview != null)
            {
                popupWebview.Close();
            }
            popupWebview = null;

            campaign = null;

            currentKnockData = null;

            alreadyKnocking = false;

            queuedDecisions.Clear();
        }

        /// <summary>
        /// Each value is sent as the knock's decision point, and its name is used as the analytics
        /// location; KnockDecisionPoint refuses NONE.
        /// </summary>
        public enum DecisionPoint
        {
            PUSH,

            LOGIN,
            LINK,

            GAME_JOIN,
            GAME_JOIN_LONG_WAIT,
            GAME_START,
            GAME_EVENT,

            GAME_EXIT,
            GAME_EXIT_NOT_STARTED,
            GAME_EXIT_ENDED,
            GAME_EXIT_WIN,
            GAME_EXIT_LOSE,
            GAME_LEAVE,

            GAME_END,
            GAME_END_WIN,
            GAME_END_LOSE,

            GAME_RUNNING,
            GAME_RUNNING_OTHER_TURN,
            GAME_RUNNING_CHANCE_TO_WIN,

            NO_COINS,
            NO_CREDITS,
            NO_POWERUPS,
            MAX_COINS,

            OPEN_COINS_STORE,
            OPEN_CREDITS_STORE,
            OPEN_POWERUPS_STORE,
            OPEN_OFFERS_LOBBY,
            LOBBY_MODES,
            LOBBY_PLAY,

            CLOSE_COINS_STORE,
            CLOSE_CREDITS_STORE,
            CLOSE_POWERUPS_STORE,

            AFTER_BUY,
            AFTER_BUY_OK,
            AFTER_BUY_CANCEL,
            AFTER_BUY_ERROR,

            DISCOUNT_CODE,

            INIT_CONFIG,

            GUEST_FORBIDDEN_ACTION,
            GUEST_POST_MERGE,
            GUEST_CANT_MERGE,

            EXTRA_ACTION,
            CLOSE_EXTRA_BONUS,
            CLOSE_EXTRA_BONUS_PAYMENT,
            OPEN_EXTRA_BONUS_PAYMENT,

            HELP,
            GAMEUI_LOBBY_0,
            GAMEUI_LOBBY_1,
            GAMEUI_LOBBY_2,
            GAMEUI_LOBBY_3,
            GAMEUI_LOBBY_4,
            GAMEUI_LOBBY_5,

            NONE,

            POWER_UP_BUY_CARDS_STORE_NO_COINS,
            POWER_UP_BUY_CARDS_STORE_NO_COINS_XP
        }

        /// <summary>
        /// Runs for an empty campaign reply; only the listed points have a fallback, and all others
        /// do nothing.
        /// </summary>
        public static void ProcessFallbackDecision(DecisionPoint decisionPoint)
        {
            switch (decisionPoint)
            {
                case DecisionPoint.NO_COINS:
                case DecisionPoint.OPEN_OFFERS_LOBBY:
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCurrencyPacks(CurrencyType.Coins);
                    break;
                case DecisionPoint.NO_CREDITS:
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCurrencyPacks(CurrencyType.Credits);
                    break;
                case DecisionPoint.NO_POWERUPS:
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCurrencyPacks(CurrencyType.PowerUps);
                    break;
                case DecisionPoint.CLOSE_COINS_STORE:
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.OpenPopupFreeCoins();
                    break;
                case DecisionPoint.LOBBY_PLAY:
                    LobbyPlayFallback();
                    break;
            }
        }

        /// <summary>
        /// Asks GameClient to play a room using a fixed request: call room.play, a turnGame with
        /// numUsers 2 and coinsl 6000, and an extraParams entry special set to vip.
        /// </summary>
        private static void LobbyPlayFallback()
        {
            var room = new Hashtable();
            room.Add("call", "room.play");

            var turnGame = new Hashtable();
            turnGame.Add("numUsers", 2);
            turnGame.Add("coinsl", 6000);

            var extraParams = new Hashtable();
            extraParams.Add("special", "vip");

            turnGame.Add("extraParams", extraParams);
            room.Add("turnGame", turnGame);

            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RoomPlay(room);
        }


    }
}
