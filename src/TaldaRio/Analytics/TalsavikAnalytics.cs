/*
 * Collects game analytics and fans each event out to every registered provider. TalsavikAnalytics
 * is a persistent singleton. On awake it reads the analytics settings, starts crash reporting when
 * allowed, and subscribes to scene travel, back button and popup events. Each of those events
 * becomes a UIAnalyticsEvent through UIAnalyticsEventBuilder. Providers are only added by
 * OnReceivedGlobalProperties, so any Register call before it reaches an empty list and sends
 * nothing. Generic events go through AnalyticsEventBuilder, and the string-enum classes supply the
 * fixed action, time, type and offer values that providers send as text.
 */
using System;
using System.Collections.Generic;
using UnityEngine.CrashLog;
using TaldaRio.Analytics.Settings;
using TaldaRio.DeltaDNA;
using TaldaRio.Events;
using UnityEngine;
using SystemInfo = UnityEngine.SystemInfo;
using TaldaRio.Extensions;


namespace TaldaRio.Analytics
{
    public class AnalyticsEvent
    {
        public Dictionary<string, object> parameters;
        public string eventName;

        public AnalyticsEvent(string eventName, Dictionary<string, object> parameters)
        {
            this.eventName = eventName;
            this.parameters = parameters;
        }
    }

    public class AnalyticsEventBuilder
    {
        
        /// <summary>
        /// Created once per builder and passed as-is to every event it builds, so AddParameter
        /// calls made after Build also change events already built.
        /// </summary>
        private Dictionary<string, object> parameters;
        private string eventName;

        public AnalyticsEventBuilder()
        {
            parameters = new Dictionary<string, object>();
        }
        public AnalyticsEventBuilder AddParameter(string key, object value)
        {
            // A repeated key overwrites the earlier value: AddParameter("a", 1).AddParameter("a",
            // 2) leaves one entry with a = 2.
            if (parameters.ContainsKey(key))
                parameters[key] = value;
            else
                parameters.Add(key, value);
            return this;
        }

        public AnalyticsEventBuilder SetEventName(string eventName)
        {
            this.eventName = eventName;
            return this;
        }

        public AnalyticsEvent Build()
        {
            // eventName stays null if SetEventName was never called; Build does not check it.
            return new AnalyticsEvent(eventName, parameters);
        }

    }


    /// <summary>
    /// String-backed set of the four ways a player can interact with a special offer; the DeltaDNA
    /// provider sends the chosen value's ToString text.
    /// </summary>
    public class SpecialOfferInteraction : StringEnumBase
    {
        private SpecialOfferInteraction(string name) : base(name) {}

        public static readonly SpecialOfferInteraction SHOW = new SpecialOfferInteraction("SHOW");
        public static readonly SpecialOfferInteraction HIDE = new SpecialOfferInteraction("HIDE");
        public static readonly SpecialOfferInteraction PRESS = new SpecialOfferInteraction("PRESS");
        public static readonly SpecialOfferInteraction BUY = new SpecialOfferInteraction("BUY");
    }

    public class SpecialOfferEvent
    {
        public SpecialOfferInteraction InteractionType { get; private set; }

        public SpecialOfferEvent(SpecialOfferInteraction interactionType)
        {
            this.InteractionType = interactionType;
        }

    }

    public class DebugEvent
    {
        public string Message { get; private set; }
        public DebugEvent(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// Owns the provider list and wraps every provider call so a provider exception is logged
    /// instead of reaching the caller.
    /// </summary>
    public class TalsavikAnalytics : PersistentSingleton<TalsavikAnalytics, HideInHierarchy>
    {
        public ProjectSettings.AnalyticsSettingsEntry Settings { get; private set; }

        public string UPID { get; private set; }

        /// <summary>
        /// Written as the widget name of scene and back button events when GameController reports
        /// no current scene.
        /// </summary>
        private const string DESTROYED_SCENE_NAME = "destroyed_scene";
        /// <summary>
        /// Upper bound on the characters kept from each deep link URL by SanitizeUrl.
        /// </summary>
        private const int MAX_URL_LENGTH = 512;

        /// <summary>
        /// Empty until OnReceivedGlobalProperties runs; each Register method walks it in insertion
        /// order.
        /// </summary>
        private List<IAnalyticProvider> providers = new List<IAnalyticProvider>();

        /// <summary>
        /// base.OnAwake runs first, and Settings and UPID must be set before Init because Init
        /// reads both.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            Settings = BaseSettings<ProjectSettings>.GetInstance().GameSettings.AnalyticsSettings;
            UPID = ProjectSettings.GetUPID();

            Init();
        }


        private void Init()
        {
            // Crash reporting needs both the setting and a non-empty UPID; if either is missing it
            // only logs a warning, and the rest of Init still runs.
            if (Settings.EnableCrashReporting)
            {
                if (!string.IsNullOrEmpty(UPID))
                {
                    CrashReporting.Init(
                        UPID,
                        ProjectSettings.GetGameVersionLabel(),
                        SystemInfo.deviceUniqueIdentifier
                    );
                }
                else
                {
                    Debug.LogWarning(":TalsavikAnalytics: No 'UnityProjectID' defined in ProjectSettings, no crash reports will be logged.");
                }
            }
            else
            {
                Debug.LogWarning(":TalsavikAnalytics: CrashReporting disabled");
            }

            if (Settings.EnableAnalytics)
            {
            }

            // Subscriptions are made whatever EnableAnalytics says; with analytics off the
            // handlers still build events, but the provider list stays empty so nothing is sent.
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            PersistentEventManager<GlobalEventManager>.AddListener<AppLifeCycleTravelStartedEvent>(OnTravelToSceneStarted);
            PersistentEventManager<GlobalEventManager>.AddListener<AppLifeCycleTravelCompletedEvent>(OnTravelToSceneCompleted);
            PersistentEventManager<GlobalEventManager>.AddListener<AppLifeCycleBackButtonEvent>(OnBackButton);

            PersistentEventManager<GlobalEventManager>.AddListener<PopupOpenedEvent>(OnPopupOpened);
            PersistentEventManager<GlobalEventManager>.AddListener<PopupClosedEvent>(OnPopupClosed);
        }

        private void OnTravelToSceneStarted(AppLifeCycleTravelStartedEvent e)
        {
            RegisterExitScene(e.OldScene);
        }

        private void OnTravelToSceneCompleted(AppLifeCycleTravelCompletedEvent e)
        {
            RegisterEnterScene(e.NewScene);
        }

        private void OnBackButton(AppLifeCycleBackButtonEvent e)
        {
            RegisterBackButton();
        }

        private void OnPopupOpened(PopupOpenedEvent e)
        {
            // Popups whose SendsUIEvents returns false produce no analytics event.
            if (e.Popup.SendsUIEvents())
            {
                RegisterPopupOpen(e.Popup);
            }
        }

        private void OnPopupClosed(PopupClosedEvent e)
        {
            if (e.Popup.SendsUIEvents())
            {
                RegisterPopupClose(e.Popup);
            }
        }
        /// <summary>
        /// Appends the DeltaDNA and AppsFlyer providers when both the local EnableAnalytics setting
        /// and that provider's server flag allow it. Providers are appended, not replaced, so each
        /// call adds new instances.
        /// </summary>
        public void OnReceivedGlobalProperties()
        {
            if (Settings.EnableAnalytics)
            {
                if (AnalyticsServerSettings.Providers.DeltaDNA.Enabled)
                {
                    providers.Add(
                        DeltaDNAProvider.Create(this)
                    );
                }
                if (AnalyticsServerSettings.Providers.Appsflyer.Enabled)
                {
                    providers.Add(
                    AppsFlyerProvider.Create(this)
                    );
                }
            }
        }

        private void RegisterEnterScene(string scene)
        {
            var eventBuilder = new UIAnalyticsEventBuilder()
                               .SetUIAction(UIAction.SHOW)
                               .SetUIType(UIType.SCENE);

            // The scene name comes from GameController.GetCurrentScene at the time of the call.
            AddSceneNameParameter(eventBuilder);

            RegisterUIEvent(eventBuilder.Build());
        }

        private void RegisterExitScene(string scene)
        {
            var eventBuilder = new UIAnalyticsEventBuilder()
                               .SetUIAction(UIAction.HIDE)
                               .SetUIType(UIType.SCENE);

            AddSceneNameParameter(eventBuilder);

            RegisterUIEvent(eventBuilder.Build());
        }

        private void RegisterBackButton()
        {
            var eventBuilder = new UIAnalyticsEventBuilder()
                               .SetUIAction(UIAction.BACK_BUTTON)
                               .SetUIType(UIType.BUTTON)
                               .SetWidgetName("back_button");

            AddSceneNameParameter(eventBuilder);

            RegisterUIEvent(eventBuilder.Build());
        }

        private static void AddSceneNameParameter(UIAnalyticsEventBuilder eventBuilder)
        {
            var currentScene = GameController.GetCurrentScene();

            // With no current scene the widget name is overwritten with DESTROYED_SCENE_NAME, so a
            // back button event's "back_button" becomes "destroyed_scene".
            if (currentScene != null)
            {
                currentScene.AddEventSceneNameParameter(eventBuilder);
            }
            else
            {
                eventBuilder.SetWidgetName(DESTROYED_SCENE_NAME);
            }
        }

        private void RegisterPopupOpen(Popup popup)
        {
            // SetUIPath is marked obsolete but still stores the popup path as the location, which
            // Build later reduces with GetLocationFromPath.
            var eventBuilder = new UIAnalyticsEventBuilder()
                               .SetUIAction(UIAction.SHOW)
                               .SetUIType(UIType.POPUP)
                               .SetUIPath(popup.Path)
                               .SetWidgetName(popup.name);

            // The scene time parameter is added to this same builder through WithAnyScene's
            // callback before Build runs.
            this.WithAnyScene(currentScene =>
            {
                currentScene.AddEventSceneTimeParameter(eventBuilder);
            });

            RegisterUIEvent(eventBuilder.Build());
        }

        private void RegisterPopupClose(Popup popup)
        {
            var eventBuilder = new UIAnalyticsEventBuilder()
                               .SetUIAction(UIAction.HIDE)
                               .SetUIType(UIType.POPUP)
                               .SetUIPath(popup.Path)
                               .SetWidgetName(popup.name);

            this.WithAnyScene(currentScene =>
            {
                currentScene.AddEventSceneTimeParameter(eventBuilder);
            });

            RegisterUIEvent(eventBuilder.Build());
        }

        public void RegisterDeepLinkEvent(string originalUrl, string resolvedUrl)
        {
            // Both URLs are truncated before they are compared, so two URLs that differ only after
            // character 512 count as equal. Neither may be null, because SanitizeUrl reads Length.
            originalUrl = SanitizeUrl(originalUrl);
            resolvedUrl = SanitizeUrl(resolvedUrl);

            AnalyticsEventBuilder builder = new AnalyticsEventBuilder()
                                            .AddParameter("originalUrl", originalUrl)
                                            .AddParameter("resolvedUrl", resolvedUrl)
                                            .AddParameter("isShort", IsShortUrl(originalUrl))
                                            .AddParameter("areEqual", originalUrl.Equals(resolvedUrl))
                                            .SetEventName("deepLinkProcessed")
                                            ;

            RegisterEvent(builder.Build());
        }

        string SanitizeUrl(string url)
        {
            // Example: a 600-character URL is cut by Remove to its first 512 characters; a URL of
            // 512 characters or fewer passes unchanged.
            if(url.Length > MAX_URL_LENGTH)
            {
                url = url.Remove(MAX_URL_LENGTH);
            }
            return url;
        }

        bool IsShortUrl(string url)
        {
            // True when any of these shortener host names appears in the URL according to
            // ContainsIgnoreCase; the URL checked here has already been truncated.
            return url.ContainsIgnoreCase("bit.ly")
                   || url.ContainsIgnoreCase("goo.gl")
                   || url.ContainsIgnoreCase("tinyurl.com")
                   || url.ContainsIgnoreCase("t.co")
                   || url.ContainsIgnoreCase("youtu.be")
                   || url.ContainsIgnoreCase("ow.ly");
        } 

        /// <summary>
        /// A null event is ignored. Each provider call has its own try/catch, so a provider that
        /// throws is logged and the remaining providers still receive the event.
        /// </summary>
        public void RegisterEvent(AnalyticsEvent analyticsEvent)
        {
            if(analyticsEvent == null)
            {
                return;
            }

            foreach(var provider in providers)
            {
                try
                {
                    provider.RegisterEvent(analyticsEvent);
                }
                catch (Exception e)
                {
                    DebugUtils.LogException(e);
                }
            }
        }

        /// <summary>
        /// Null arrives here when UIAnalyticsEventBuilder.Build rejected the location, so events
        /// for a disabled path send nothing.
        /// </summary>
        public void RegisterUIEvent(UIAnalyticsEvent uiAnalyticsEvent)
        {
            if (uiAnalyticsEvent == null)
            {
                return;
            }

            foreach (var provider in providers)
            {
                try
                {
                    provider.RegisterUIEvent(uiAnalyticsEvent);
                }
                catch (Exception e)
                {
                    DebugUtils.LogException(e);
                }
            }
        }

        /// <summary>
        /// Same null guard and per-provider exception handling as RegisterEvent.
        /// </summary>
        public void RegisterSpecialOfferEvent(SpecialOfferEvent specialOfferEvent)
        {
            if(specialOfferEvent == null)
            {
                return;
            }

            foreach (var provider in providers)
            {
                try
                {
                    provider.RegisterSpecialOfferEvent(specialOfferEvent);
                }
                catch (Exception e)
                {
                    DebugUtils.LogException(e);
                }
            }
        }

        public void RegisterDebugEvent(DebugEvent debugEvent)
        {
            if (debugEvent == null)
            {
                return;
            }

            foreach (var provider in providers)
            {
                try
                {
                    provider.RegisterDebugEvent(debugEvent);
                }
                catch (Exception e)
                {
                    DebugUtils.LogException(e);
                }
            }
        }
    }


    /// <summary>
    /// String-backed UI action values; NONE is the builder's default, and the DeltaDNA provider
    /// leaves out any action, time or type equal to NONE.
    /// </summary>
    public class UIAction : StringEnumBase
    {
        private UIAction(string name) : base(name) {}

        public static readonly UIAction CLICK       = new UIAction("click");
        public static readonly UIAction SHOW        = new UIAction("show");
        public static readonly UIAction HIDE        = new UIAction("hide");
        public static readonly UIAction SCROLL      = new UIAction("scroll");
        public static readonly UIAction BACK_BUTTON = new UIAction("back_button");
        public static readonly UIAction UPDATE      = new UIAction("update");
        
        public static readonly UIAction NONE        = new UIAction("none");
    }

    public class UITime : StringEnumBase
    {
        private UITime(string name) : base(name) {}

        public static readonly UITime ENTRY         = new UITime("entry");
        public static readonly UITime LOGIN         = new UITime("login");
        public static readonly UITime LOBBY         = new UITime("lobby");
        public static readonly UITime GAME_WAITING  = new UITime("game_waiting");
        public static readonly UITime GAME_PLAYING  = new UITime("game_playing");
        public static readonly UITime GAME_ENDED    = new UITime("game_ended");
        
        public static readonly UITime NONE           = new UITime("none");
    }

    public class UIType : StringEnumBase
    {
        private UIType(string name) : base(name) {}

        public static readonly UIType BUTTON        = new UIType("button");
        public static readonly UIType SCENE         = new UIType("scene");
        public static readonly UIType POPUP         = new UIType("popup");
        public static readonly UIType WEBVIEW       = new UIType("webview");
        public static readonly UIType AVATAR        = new UIType("avatar");
        public static readonly UIType SCROLL        = new UIType("scroll");
        public static readonly UIType CAMPAIGN      = new UIType("campaign");
        public static readonly UIType UNLOCK        = new UIType("unlock");
        public static readonly UIType TUTORIAL      = new UIType("tutorial");
        
        public static readonly UIType NONE          = new UIType("none");

        public static readonly UIType[] AvoidPathBlock = {
													CAMPAIGN,
													UNLOCK,
													TUTORIAL
												};
    }

    /// <summary>
    /// Plain data passed from UIAnalyticsEventBuilder to providers; the string fields are null when
    /// their setters were never called.
    /// </summary>
    public class UIAnalyticsEvent
    {
        public UIAction Action;
        public UITime Time;
        public string Location;
        public UIType Type;
        public string WidgetName;
        public string ObjectId;
        public string ObjectDesc;
    }

    /// <summary>
    /// Starts with NONE for action, time and type and null for every string, and Build checks the
    /// location against server settings before producing an event.
    /// </summary>
    public class UIAnalyticsEventBuilder
    {
        private UIAction action = UIAction.NONE;
        private UITime time = UITime.NONE;
        private string location;
        private UIType uiType = UIType.NONE;
        private string widgetName;
        private string objectId;
        private string objectDesc;

        /// <summary>
        /// Maximum location length that GetLocationFromPath keeps when no anchor name is found.
        /// </summary>
        private const int MAX_LOCATION_LENGTH = 72;

        public UIAnalyticsEventBuilder SetUIAction(UIAction action)
        {
            this.action = action;
            return this;
        }

        public UIAnalyticsEventBuilder SetUITime(UITime time)
        {
            this.time = time;
            return this;
        }

        public UIAnalyticsEventBuilder SetUILocation(string location)
        {
            this.location = location;
            return this;
        }

        [Obsolete("Please use the SetUILocation instead")]
        public UIAnalyticsEventBuilder SetUIPath(string path)
        {
            this.location = path;
            return this;
        }

        /// <summary>
        /// Returns the text inside the first "Anchor (...)" group, made of letters and spaces only.
        /// Example: "Root/Anchor (Top Bar)/Buy" gives "Top Bar", while an 80-character path with no
        /// such group is cut to its first 72 characters. A path that StringUtils.IsValid rejects is
        /// returned unchanged.
        /// </summary>
        private string GetLocationFromPath(string path)
        {
            if (StringUtils.IsValid(path))
            {
                // Only a successful match returns the anchor name. Otherwise the path falls
                // through to the length cut below.
                var match = System.Text.RegularExpressions.Regex.Match(path, @"Anchor [(]([a-zA-Z ]*)[)]");

                if (match.Success)
                {
                    return match.Groups[1].Value;
                }

                if (path.Length > MAX_LOCATION_LENGTH)
                {
                    return path.Substring(0, MAX_LOCATION_LENGTH);
                }

                return path;
            }

            return path;
        }

        public UIAnalyticsEventBuilder SetUIType(UIType uiType)
        {
            this.uiType = uiType;
            return this;
        }

        public UIAnalyticsEventBuilder SetWidgetName(string widgetName)
        {
            this.widgetName = widgetName;
            return this;
        }

        public UIAnalyticsEventBuilder SetObjectId(string objectId)
        {
            this.objectId = objectId;
            return this;
        }

        public UIAnalyticsEventBuilder SetObjectDesc(string objectDesc)
        {
            this.objectDesc = objectDesc;
            return this;
        }

        public UIAnalyticsEvent Build()
        {
            // IsPathEnabled checks the raw location before GetLocationFromPath reduces it; a false
            // result makes Build return null.
            if (!AnalyticsServerSettings.IsPathEnabled(location, uiType))
            {
                return null;
            }

            return new UIAnalyticsEvent()
            {
                Action = this.action,
                Time = this.time,
                Location = GetLocationFromPath(location),
                Type = this.uiType,
                WidgetName = this.widgetName,
                ObjectId = this.objectId,
                ObjectDesc = this.objectDesc
            };
        }
    }
}
