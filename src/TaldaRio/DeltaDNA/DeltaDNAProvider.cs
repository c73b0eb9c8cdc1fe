/*
 * Sends analytics to DeltaDNA through a proxy singleton, with each session tied to the logged-in
 * player. Init hooks GameController's login and destroy callbacks. On each login StartSdk picks
 * the production or development key, validates the settings and the player ID, starts the SDK and
 * sends a clientDevice event. The started flag gates every send, so events that arrive before a
 * successful start or after StopSdk are dropped. The Register methods turn TalsavikAnalytics
 * events into EventBuilder parameters under the fixed names below, and SendEvent adds the platform
 * parameter before recording.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Analytics;
using TaldaRio.Analytics.Settings;
using TaldaRio.Extensions;

namespace TaldaRio.DeltaDNA
{
    public class DeltaDNAProvider : AnalyticProvider<DeltaDNAProvider>
    {

        /// <summary>
        /// Event names and parameter keys written to DeltaDNA; changing any of them changes what
        /// DeltaDNA receives.
        /// </summary>
        private const string UI_INTERACTION_EVENT_NAME = "uiInteraction";
        private const string CLIENT_DEVICE_EVENT_NAME = "clientDevice";
        private const string SPECIAL_OFFER_EVENT_NAME = "specialOfferButton";
        private const string DEBUG_EVENT_NAME = "debug";

        private const string ARGUMENT_UI_ACTION = "UIAction";
        private const string ARGUMENT_UI_TIME = "uiTime";
        private const string ARGUMENT_USER_TYPE = "userType";
        private const string ARGUMENT_USER_LEVEL = "userLevel";
        private const string ARGUMENT_UI_NAME = "UIName";
        private const string ARGUMENT_UI_LOCATION = "UILocation";
        private const string ARGUMENT_ID_OBJECT = "idObject";
        private const string ARGUMENT_DESC_OBJECT = "descObject";
        private const string ARGUMENT_UI_TYPE = "UIType";
        private const string ARGUMENT_USER_COINS = "userCoins";
        private const string ARGUMENT_USER_CREDITS = "userCredits";
        private const string ARGUMENT_PLATFORM = "platform";
        private const string ARGUMENT_USER_COUNTRY = "userCountry";
        private const string ARGUMENT_CLIENT_VERSION = "clientVersion";
        private const string ARGUMENT_PUSH_NOTIFICATION_TOKEN = "pushNotificationToken";
        private const string ARGUMENT_ANDROID_REGISTRATION_ID = "androidRegistrationID";
        private const string ARGUMENT_USER_LOCALE = "userLocale";
        private const string ARGUMENT_DEVICE_NAME = "deviceName";
        private const string ARGUMENT_DEVICE_TYPE = "deviceType";
        private const string ARGUMENT_HARDWARE_VERSION = "hardwareVersion";
        private const string ARGUMENT_OPERATING_SYSTEM = "operatingSystem";
        private const string ARGUMENT_OPERATING_SYSTEM_VERSION = "operatingSystemVersion";
        private const string ARGUMENT_MANUFACTURER = "manufacturer";
        private const string ARGUMENT_TIMEZONE_OFFSET = "timezoneOffset";
        private const string ARGUMENT_USER_LANGUAGE = "userLanguage";
        private const string ARGUMENT_SPECIAL_OFFER_INTERACTION = "specialOfferInteractionType";
        private const string ARGUMENT_DEBUG_MESSAGE = "debugMessage";

        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Tracking;

        /// <summary>
        /// Set only after a successful proxy.StartSdk and cleared by StopSdk; SendEvent and every
        /// Register method that checks it return early while it is false.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// Holds the Talsavik ID the SDK was last started with. It is compared on the next login
        /// and is never cleared by StopSdk.
        /// </summary>
        private long prevId;

        private TalsavikAnalytics handler;

        /// <summary>
        /// Taken from the singleton when this provider is constructed, and used for every start,
        /// stop and recorded event.
        /// </summary>
        private DeltaDNAProxy proxy = Singleton<DeltaDNAProxy, SingletonNoFeatures>.Instance;

        /// <summary>
        /// Subscribes before any login, so the first OnLoginCompleted after this call starts the
        /// SDK. Returns itself so the caller can add the result to its provider list.
        /// </summary>
        public override IAnalyticProvider Init(TalsavikAnalytics handler)
        {
            GameController.Instance.OnLoginCompleted += OnLoginCompleted;
            GameController.Instance.OnSingletonDestroyed += OnApplicationQuit;

            this.handler = handler;
            
            return this;
        }

        private void OnLoginCompleted() 
        {
            StartSdk();
        }

        private void OnApplicationQuit()
        {
            StopSdk();
        }

        private void StartSdk()
        {
            // The server flag is checked again on every login, not only when the provider is
            // created.
            bool enabled = AnalyticsServerSettings.Providers.DeltaDNA.Enabled;
            if (!enabled)
            {
                PSLog.L(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] Not starting because it is disabled by global properties", new object[] { proxy.Name }));
                return;
            }

            long currentPSId = GameController.Instance.Client.GetPlayerTalsavikId();

            // A repeat login with the same ID keeps the running session; a different ID stops the
            // SDK first so it restarts under the new user ID.
            if (started)
            {
                if (currentPSId == prevId) return;
                
                StopSdk();
            }

            // Debug builds and any non-production environment use the development key and debug
            // mode; only a non-debug build in Production uses the production key.
            bool debug = UnityEngine.Debug.isDebugBuild || !(ProjectSettings.GetEnvironment() == GameController.EnvironmentType.Production);

            var key = !debug 
                ? AnalyticsServerSettings.Providers.DeltaDNA.Keys.Production 
                : AnalyticsServerSettings.Providers.DeltaDNA.Keys.Development;

            var collectUrl = AnalyticsServerSettings.Providers.DeltaDNA.CollectUrl;
            var engageUrl = AnalyticsServerSettings.Providers.DeltaDNA.EngageUrl;

            // If a check fails nothing starts; when StopSdk ran just above, started stays false
            // and events are dropped until a later login passes.
            if (Check(debug, key, collectUrl, engageUrl, currentPSId))
            {
                proxy.DebugMode = debug;
                proxy.ClientVersion = BaseSettings<ProjectSettings>.GetInstance().GameSettings.BundleVersion;

                PSLog.L(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] DebugMode = {1}", new object[] { proxy.Name, proxy.DebugMode }));
                PSLog.L(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] ClientVersion = {1}", new object[] { proxy.Name, proxy.ClientVersion }));

                // The SDK's own automatic events are switched off, and the clientDevice event is
                // sent by TriggerDefaultEvents instead, with the parameters built in
                // SendClientDeviceEvent.
                proxy.OnFirstRunSendNewPlayerEvent = false;
                proxy.OnInitSendGameStartedEvent = false;
                proxy.OnInitSendClientDeviceEvent = false;

                proxy.StartSdk(key, collectUrl, engageUrl, currentPSId.ToString());

                PSLog.L(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] SDK started", new object[] { proxy.Name }));

                started = true;
                // Records this ID for the comparison on the next login.
                prevId = currentPSId;

                TriggerDefaultEvents();
            }
        }

        private void StopSdk()
        {
            // Does nothing if the SDK was never started.
            if (started)
            {
                proxy.Map(instance =>
                {
                    instance.StopSdk();

                    PSLog.L(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] SDK stopped", new object[] { proxy.Name }));
                });

                started = false;
            }
        }

        private bool Check(bool debug, string key, string collectUrl, string engageUrl, long id)
        {
            // The checks run in order and stop at the first failure, so an ID of 0 or less fails
            // before the key is examined.
            if (id <= 0)
            {
                PSLog.W(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] Invalid Talsavik ID: {1}", new object[] { proxy.Name, id }));
                return false;
            }

            if (string.IsNullOrEmpty(key))
            {
                PSLog.W(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] {1} key not found", new object[] { proxy.Name, !debug ? "production" : "development" }));
                return false;
            }

            if (string.IsNullOrEmpty(collectUrl))
            {
                PSLog.W(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] collect_url not found", new object[] { proxy.Name }));
                return false;
            }

            if (string.IsNullOrEmpty(engageUrl))
            {
                PSLog.W(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] engage_url not found", new object[] { proxy.Name }));
                return false;
            }

            PSLog.L(CommonLogCategories.Tracking, true)(PSLog.Format("[{0}] All checks OK, SDK can start", new object[] { proxy.Name }));

            return true;
        }

        public void SendEvent(string name, EventBuilder eventBuilder = null)
        {
            // Every send path ends here, so this check also covers RegisterEvent, which has no
            // started check of its own.
            if (!started) return;
            
            if (eventBuilder == null)
            {
                eventBuilder = new EventBuilder();
            }


            // Every event, clientDevice included, gets platform set to "ANDROID".
            AddPlatformParameter(eventBuilder);

            proxy.Map(instance => instance.RecordEvent(name, eventBuilder));
        }

        private void AddPlatformParameter(EventBuilder eventBuilder)
        {
            eventBuilder.AddParam(ARGUMENT_PLATFORM, "ANDROID");
        }

        private static readonly string PF_KEY_FIRST_RUN = "DDSDK_FIRST_RUN";

        private void TriggerDefaultEvents()
        {
            // The first-run flag defaults to 1 and is set to 0 after the first start; the
            // clientDevice event below is sent on every start whatever its value.
            var firstRun = Prefs.Get(PF_KEY_FIRST_RUN, 1, false, false);
            if (firstRun > 0)
            {
                Prefs.Set(PF_KEY_FIRST_RUN, 0, false, true, false);
            }

            SendClientDeviceEvent();
        }

        private void SendClientDeviceEvent()
        {
            EventBuilder eventParams = new EventBuilder()
                                        .AddParam(ARGUMENT_DEVICE_NAME, proxy.DeviceName)
                                        .AddParam(ARGUMENT_DEVICE_TYPE, proxy.DeviceType)
                                        .AddParam(ARGUMENT_HARDWARE_VERSION, proxy.DeviceModel)
                                        .AddParam(ARGUMENT_OPERATING_SYSTEM, proxy.OperatingSystem)
                                        .AddParam(ARGUMENT_OPERATING_SYSTEM_VERSION, proxy.OperatingSystemVersion)
                                        .AddParam(ARGUMENT_MANUFACTURER, proxy.Manufacturer)
                                        .AddParam(ARGUMENT_TIMEZONE_OFFSET, proxy.TimezoneOffset)
                                        .AddParam(ARGUMENT_USER_LANGUAGE, proxy.LanguageCode)
                                        .AddParam(ARGUMENT_CLIENT_VERSION, ProjectSettings.GetBundleVersion());


            // Coins and credits are added only when GameClient.Instance exists.
            AddUserCreditsAndCoinsParameters(eventParams);

            SendEvent(CLIENT_DEVICE_EVENT_NAME, eventParams);
        }

        public override void RegisterUIEvent(UIAnalyticsEvent uiAnalyticsEvent)
        {
            if (!started) return;
            
            var eventBuilder = new EventBuilder();
            AddUIEventParameters(uiAnalyticsEvent, eventBuilder);
            // Parameters are added in this order: UI fields, then user type and level, then coins
            // and credits.
            AddUserTypeAndLevelParameters(eventBuilder);
            AddUserCreditsAndCoinsParameters(eventBuilder);
            
            SendEvent(UI_INTERACTION_EVENT_NAME, eventBuilder);
        }

        /// <summary>
        /// Each field is added only when it holds a value, leaving out null or empty strings and
        /// NONE values. An event with only a type and an action sends just UIType and UIAction.
        /// </summary>
        private void AddUIEventParameters(UIAnalyticsEvent uiAnalyticsEvent, EventBuilder builder)
        {
            if (!string.IsNullOrEmpty(uiAnalyticsEvent.WidgetName))
            {
                builder.AddParam(ARGUMENT_UI_NAME, uiAnalyticsEvent.WidgetName);
            }

            if (uiAnalyticsEvent.Type != UIType.NONE)
            {
                builder.AddParam(ARGUMENT_UI_TYPE, uiAnalyticsEvent.Type.ToString());
            }

            if (uiAnalyticsEvent.Action != UIAction.NONE)
            {
                builder.AddParam(ARGUMENT_UI_ACTION, uiAnalyticsEvent.Action.ToString());
            }

            if (!string.IsNullOrEmpty(uiAnalyticsEvent.Location))
            {
                builder.AddParam(ARGUMENT_UI_LOCATION, uiAnalyticsEvent.Location);
            }

            if (uiAnalyticsEvent.Time != UITime.NONE)
            {
                builder.AddParam(ARGUMENT_UI_TIME, uiAnalyticsEvent.Time.ToString());
            }

            if (!string.IsNullOrEmpty(uiAnalyticsEvent.ObjectId))
            {
                builder.AddParam(ARGUMENT_ID_OBJECT, uiAnalyticsEvent.ObjectId);
            }

            if (!string.IsNullOrEmpty(uiAnalyticsEvent.ObjectDesc))
            {
                builder.AddParam(ARGUMENT_DESC_OBJECT, uiAnalyticsEvent.ObjectDesc);
            }
        }

        private void AddUserCreditsAndCoinsParameters(EventBuilder builder)
        {
            if (GameClient.Instance == null)
            {
                return;
            }

            var userVariables = GameClient.Instance.Player.UserVariables;
            
            builder.AddParam(ARGUMENT_USER_COINS, userVariables.Coins)
                   .AddParam(ARGUMENT_USER_CREDITS, userVariables.Credits);
        }

        private void AddUserTypeAndLevelParameters(EventBuilder builder)
        {
            // Requires GameClient.Instance to be set; unlike AddUserCreditsAndCoinsParameters,
            // there is no null guard here.
            var userVariables = GameClient.Instance.Player.UserVariables;

            // userType is "A" when TestABIsPlayerA returns true, otherwise "B".
            builder.AddParam(ARGUMENT_USER_TYPE, userVariables.TestABIsPlayerA() ? "A" : "B")
                   .AddParam(ARGUMENT_USER_LEVEL, userVariables.Level);
        }

        public override void RegisterSpecialOfferEvent(SpecialOfferEvent specialOfferEvent)
        {
            if (!started) return;

            var eventBuilder = new EventBuilder()
                                .AddParam(ARGUMENT_SPECIAL_OFFER_INTERACTION, specialOfferEvent.InteractionType.ToString());
            
            AddUserTypeAndLevelParameters(eventBuilder);
            
            SendEvent(SPECIAL_OFFER_EVENT_NAME, eventBuilder);
        }

        public override void RegisterDebugEvent(DebugEvent debugEvent)
        {
            if (!started) return;

            var eventBuilder = new EventBuilder()
                                .AddParam(ARGUMENT_DEBUG_MESSAGE, debugEvent.Message);
            
            SendEvent(DEBUG_EVENT_NAME, eventBuilder);
        }

        /// <summary>
        /// Copies every parameter key and value unchanged and records them under the event's own
        /// name. A null event never arrives here, because TalsavikAnalytics drops null events
        /// first.
        /// </summary>
        public override void RegisterEvent(AnalyticsEvent analyticsEvent)
        {
            EventBuilder eventBuilder = new EventBuilder();

            foreach (KeyValuePair<string, object> entry in analyticsEvent.parameters)
            {
                eventBuilder.AddParam(entry.Key, entry.Value);
            }
            SendEvent(analyticsEvent.eventName, eventBuilder);
        }
    }
}
