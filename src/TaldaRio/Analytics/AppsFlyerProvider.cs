namespace TaldaRio.Analytics {
    using UnityEngine;
    using System.Collections.Generic;

    public class AppsFlyerProvider : AnalyticProvider<AppsFlyerProvider> {
        #region Options
        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Tracking;
        private const string DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";
        private const string EVENT_NAME_INVITE = "af_invite";
        private const string EVENT_NAME_TEST_ANDROID = "af_android_test";
        private const string EVENT_NAME_TEST_OTHER = "af_other_test";
        private const string EVENT_ARGUMENT_AMOUNT = "amount";
        #endregion

        #region State
        private bool started = false;
        private long prevId = 0;
        private TalsavikAnalytics handler;
        #endregion

        #region Implementation
        public override IAnalyticProvider Init(TalsavikAnalytics handler) {
            this.handler = handler;
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted += OnLoginCompleted;
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.OnFriendsInvited += OnFriendsInvited;
            try {
                StartSdk();
            }
            catch(System.Exception exc) {
                PSLog.E(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: Caught exception in login completed callback"));
                Debug.LogException(exc);
            }
            return this;
        }

        private void StartSdk() {
            if(started) return;

            bool debug = Debug.isDebugBuild;
            string key = DEV_KEY;
            string appid = Settings.AnalyticsServerSettings.Providers.Appsflyer.AppId;
            if(string.IsNullOrEmpty(appid)) return;
            InitializeSDK(debug, key, appid);
            UpdateServerDeviceId();
            started = true;
        }

        private void OnLoginCompleted() {
            long _id = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.GetPlayerTalsavikId();
            if(!started || _id == prevId) return;
            if(Check(_id)) {
                SetUserId(_id);
                prevId = _id;
                RegisterForUninstallTracking();
            }
        }

        private static void UpdateServerDeviceId() {
            DeviceIdentification.Instance.SetTalsaVikIdentifier("appsflyer", AppsFlyer.getAppsFlyerId(), (bool ok) => {
                if(!ok) PSLog.E(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: Error setting appsflyer identifier in server"));
            });
        }

        private void InitializeSDK(bool debug, string key, string appid) {
            AppsFlyer.init(key);
            AppsFlyer.loadConversionData(handler.gameObject.name);
            AppsFlyer.setAppID(appid);
            AppsFlyer.setIsDebug(debug);
            AppsFlyer.trackAppLaunch();
            PSLog.L(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: DebugMode = {0}", debug));
        }

        private void SetUserId(long id) {
            AppsFlyer.setCustomerUserID(string.Format("{0:d}", id));
        }

        private static void RegisterForUninstallTracking() {
            if(BaseSettings<ProjectSettings>.GetInstance().GameSettings.PushNotifications.GoogleConsoleProjectId == null) {
                PSLog.W(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: Google sender id is null, uninstalls will not be tracked"));
                return;
            }
            AppsFlyer.updateServerUninstallToken(BaseSettings<ProjectSettings>.GetInstance().GameSettings.PushNotifications.GoogleConsoleProjectId);
        }

        private void SendTestEvent() {
            PSLog.L(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: Sending test event"));
            Dictionary<string, string> dict = new Dictionary<string, string>();
#if UNITY_EDITOR || UNITY_IOS || UNITY_STANDALONE || UNITY_STANDALONE_OSX || UNITY_WSA || UNITY_WSA_8_1 || UNITY_WSA_10_0 || UNITY_WP8 || UNITY_WP10 || UNITY_BLACKBERRY
            string eventName = EVENT_NAME_TEST_OTHER;
#else
        string eventName = EVENT_NAME_TEST_ANDROID;
#endif
            AppsFlyer.trackRichEvent(eventName, dict);
        }

        private bool Check(long id) {
            if(id <= 0) {
                PSLog.W(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: TalsaVikId = {0}", id));
                return false;
            }
            return true;
        }

        private void OnFriendsInvited(int amount) {
            try {
                SendInviteEvent(amount);
            }
            catch(System.Exception exc) {
                PSLog.E(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: Caught exception in friends invited callback"));
                Debug.LogException(exc);
            }
        }

        private void SendInviteEvent(int amount) {
            PSLog.L(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: Sending invite event"));
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(EVENT_ARGUMENT_AMOUNT, string.Format("{0}", amount));
            AppsFlyer.trackRichEvent(EVENT_NAME_INVITE, dict);
        }

        void didReceiveConversionData(string conversionData) {
            PSLog.L(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: got conversion data = {0}", conversionData));
        }

        public void didReceiveConversionDataWithError(string error) {
            PSLog.L(CommonLogCategories.Tracking, true).Invoke(PSLog.Format(":AppsFlyer: got conversion data error = {0}", error));
        }
        #endregion
    }
}
