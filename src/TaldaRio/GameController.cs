/*
 * Runs the game at runtime as one persistent controller. At startup it reads environment settings,
 * creates the Facebook, gift and download components and the server connection. It passes
 * connection, login, travel, gift and app-lifecycle changes to its own C# events and to the global
 * event manager. It also calls objects that implement IUpdateHandler once per frame: hash sets
 * record which handlers are registered, and list copies of those sets are iterated, rebuilt and
 * optionally sorted at the start of the next Update or LateUpdate after any change. LateUpdate
 * then advances actions on registered nodes, and static helpers reach the single instance for
 * scene access, host routing and device reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

using PriroVio;
using TaldaRio.FacebookSDK;
using TaldaRio.Settings;
using TaldaRio.Analytics;
using TaldaRio.Events;
using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;

namespace TaldaRio
{
    public class GameController : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>
    {
		public const float PS_WWW_TIMEOUT = 30f;

        public enum EnvironmentType {
            Dev = 0,
            Demo,
            Production
        }

        public enum BuildType {
            Develop = 0,
            Release
        }

        public delegate void OnLoginCompletedDelegate();
        public delegate void OnLogoutCompletedDelegate ();
        public delegate void OnTravelDelegate(string prevScene, string newScene);

        public delegate void OnNotificationsMutedDelegate();
        public delegate void OnNotificationsUnMutedDelegate();

        /// <summary>
        /// Travel events are static, so listeners can subscribe before the controller instance
        /// exists; the login and logout events are per instance.
        /// </summary>
        public static event OnTravelDelegate OnTravelComplete;
        public static event OnTravelDelegate OnTravelStart;
        public event OnLoginCompletedDelegate OnLoginCompleted;
        public event OnLogoutCompletedDelegate OnLogoutCompleted;

        /// <summary>
        /// Orders handlers by descending GetUpdateOrder, because b is compared to a; handlers with
        /// orders 1, 5 and 3 end up as 5, 3, 1.
        /// </summary>
        public class UpdateHandlerSorter : IComparer<IUpdateHandler> {
            public int Compare(IUpdateHandler a, IUpdateHandler b) {
                return b.GetUpdateOrder().CompareTo(a.GetUpdateOrder());
            }
        }

        /// <summary>
        /// Sorts Hashtables by their "code" entry, ignoring case and in descending order, because
        /// the second code is compared to the first. An entry without "code" counts as an empty
        /// string and sorts last. For example, codes "a", "B" and "c" sort to "c", "B", "a". Both
        /// items are cast with as Hashtable, so the comparison expects Hashtable items.
        /// </summary>
        public class myReverserClass : IComparer {
            int IComparer.Compare(object x, object y) {
                var first = x as Hashtable;
                var second = y as Hashtable;
                var firstCode = !first.ContainsKey("code") ? string.Empty : (string)first["code"];
                var secondCode = !second.ContainsKey("code") ? string.Empty : (string)second["code"];
                return new CaseInsensitiveComparer().Compare(secondCode, firstCode);
            }
        }

        /// <summary>
        /// One shared comparer instance, reused by every handler-list sort instead of allocating
        /// one per sort.
        /// </summary>
        public static UpdateHandlerSorter updateHandlerSorter = new UpdateHandlerSorter();

        /// <summary>
        /// Always forwards to the GameClient singleton; nothing is stored on this controller.
        /// </summary>
        public GameClient Client {
			get { return GameClient.Instance;}
        }

        public TalsavikConnection Connection {
            get;
            private set;
        }

        public FacebookController FBController {
            get;
            private set;
        }

        public GiftController GiftController {
            get;
            private set;
        }

        public DownloadController DownloadController {
            get;
            private set;
        }

        public bool BlockInputForAd {
            get;
            set;
        }

        /// <summary>
        /// Returns false while no scene is assigned, for example between scenes; IsLobby and IsGame
        /// below follow the same rule.
        /// </summary>
        public bool IsLogin {
            get {
                return this.CurrentScene != null && this.CurrentScene.IsLogin; 
            }
        }

        public bool IsLobby {
            get {
                return this.CurrentScene != null && this.CurrentScene.IsLobby; 
            } 
        }

        public bool IsGame {
            get {
                return this.CurrentScene != null && this.CurrentScene.IsGame;
            }
        }

        /// <summary>
        /// Any exception raised while reading the singleton or its scene is logged and turned into
        /// null, so callers only ever need to check for null.
        /// </summary>
        public static Scene GetCurrentScene()
        {
            try
            {
                return (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance == null) ? null : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene; 
            }
            catch {
                PSLog.L(CommonLogCategories.Scene).Invoke(PSLog.Format("Trying to access invalid current scene. Are you traveling?"));
                return null;
            }
        }

        /// <summary>
        /// Does nothing when there is no instance, and logs instead of throwing if the assignment
        /// fails.
        /// </summary>
        public static void SetCurrentScene(Scene newScene)
        {
            try
            {
                if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null)
                {
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene = newScene; 
                }
            }
            catch
            {
                PSLog.L(CommonLogCategories.Scene).Invoke(PSLog.Format("Trying to set invalid current scene. Are you traveling?"));
            }
        }

        public Scene.SceneType PreviousSceneType {
            get;
            set;
        }

        public GameController.EnvironmentType Env {
            get;
            private set;
        }

        [HideInInspector]
        public string GameHost {
            get;
            private set;
        }

        [HideInInspector]
        public string FacebookAppId {
            get;
            private set;
        }

        [HideInInspector] public Scene CurrentScene;

        /// <summary>
        /// Always returns 1, whatever the platform.
        /// </summary>
        public int DeviceType {
            get {
                var type = 1;
                return type;
            }
        }

		/// <summary>
		/// Reaches the Android advertising identifier client through Unity's Java bridge, using the
		/// current Unity activity as the context. Any exception along the way is logged as a
		/// warning and gives null, so callers must handle a null identifier.
		/// </summary>
		public string FindAdvertisingId() {
			try {
				var unityPlayerClass = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
				var unityActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

				var advertisingIdClientClass = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
				var advertisingIdInfo = advertisingIdClientClass.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", unityActivity);

				var adverstingId = advertisingIdInfo.Call<String>("getId");

				return adverstingId;
			} catch (Exception e) {
				Debug.LogWarning("Error ocurred while trying to retrieve AdvertisingId: " + e);
				return null;
			}
		}

		/// <summary>
		/// Builds a multi-line plain-text report with a GENERAL block (environment, build and user)
		/// and a DEVICE block (screen and hardware). It reads the GameController, Locales and
		/// GameClient singletons directly, so it relies on all of them being in place.
		/// </summary>
		public static string GetDeviceInfo() {
			var deviceInfoBuilder = new StringBuilder();

			deviceInfoBuilder.Append("\nGENERAL:");
			deviceInfoBuilder.AppendFormat("\n - Env: {0}", GameController.Instance.Env);
            deviceInfoBuilder.AppendFormat("\n - Platform: {0}", ProjectSettings.GetPlatformLabel());
            deviceInfoBuilder.AppendFormat("\n - Locale: {0}", Locales.Instance.LocaleCode);
            deviceInfoBuilder.AppendFormat("\n - Game: {0}", ProjectSettings.GetGameName());
            deviceInfoBuilder.AppendFormat("\n - ParentGame: {0}", ProjectSettings.GetParentName());
			deviceInfoBuilder.AppendFormat("\n - Version: v{0} [{1}]", GameClient.Instance.GameVersionLabel, GameClient.Instance.GameVersion);
			deviceInfoBuilder.AppendFormat("\n - IdUser: {0}", GameClient.Instance.IdUser);

			deviceInfoBuilder.Append("\n\nDEVICE:");
			deviceInfoBuilder.AppendFormat("\n - DPI: {0}", Screen.dpi);
			deviceInfoBuilder.AppendFormat("\n - Resolution: {0}x{1}", Screen.width, Screen.height);
			deviceInfoBuilder.AppendFormat("\n - ttk2d Platform: {0}", tk2dSystem.CurrentPlatform);
			deviceInfoBuilder.AppendFormat("\n - Memory: {0}", SystemInfo.systemMemorySize);
			deviceInfoBuilder.AppendFormat("\n - GPU Memory: {0}", SystemInfo.graphicsMemorySize);
			deviceInfoBuilder.AppendFormat("\n - CPU: {0} ({1})", SystemInfo.processorType, SystemInfo.processorCount);
			deviceInfoBuilder.AppendFormat("\n - Model: {0} ({1} - {2})", SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceType);
			deviceInfoBuilder.AppendFormat("\n - UID: {0}", SystemInfo.deviceUniqueIdentifier);
			deviceInfoBuilder.AppendFormat("\n - OS: {0}", SystemInfo.operatingSystem);

			return deviceInfoBuilder.ToString();
		}

        /// <summary>
        /// Environment values are loaded before locales are initialised and before the Facebook
        /// controller is added, so Env, GameHost and FacebookAppId are set by the time those
        /// components are created.
        /// </summary>
        protected override void OnAwake() {
            base.OnAwake();

            PSPluginController.GetInstance();

            this.SetupEnvironment();
            Locales.GetInstance().InitLocales();            
            
            this.FBController = this.GetOrAddComponent<FacebookController>();
        }

        // Use this for initialization
        protected override void OnStart() {            
            this.GiftController = this.GetOrAddComponent<GiftController>();
            // Each gift event is wrapped in a lambda that calls the virtual handler, so overrides
            // in subclasses receive the gift events.
            this.GiftController.OnGiftsReceived += delegate(List<Gift> pendingGifts) { OnGiftsReceived(pendingGifts); };
            this.GiftController.OnGiftAccepted += delegate(Gift gift) { OnGiftAccepted(gift); };
            this.GiftController.OnGiftRejected += delegate(Gift gift) { OnGiftRejected(gift); };
			
			var projectSettings = ProjectSettings.GetInstance ();
			
            this.DownloadController = this.GetOrAddComponent<DownloadController>();
            // The download limits and cache size come from the project's game settings, not from
            // defaults.
            this.DownloadController.MaxActiveDownloads = projectSettings.GameSettings.MaxActiveDownloads;
            this.DownloadController.PurgeRate = projectSettings.GameSettings.PurgeRate;
            this.DownloadController.MemCacheSize = projectSettings.GameSettings.MaxDownloadCacheSize;

            // Removing the handler before adding it means a repeated OnStart cannot subscribe
            // NotifyConnectionChanged twice.
            HTTPClient.Instance.OnConnectionChanged -= this.NotifyConnectionChanged;
            HTTPClient.Instance.OnConnectionChanged += this.NotifyConnectionChanged;

            // SetupCallbacks must run on the new connection before anything depends on its
            // callbacks.
            this.Connection = new TalsavikConnection();
			this.Connection.SetupCallbacks();

            // The friend list is initialised only when the client reports both the friends feature
            // and the friend list widget.
            if (this.Client.FeaturesFriends() && this.Client.FriendListWidget()) {
                FriendListManager.Instance.Init();
            }

            // Raises a travel-complete notice with an empty previous scene for the first scene.
            // This requires CurrentScene to be assigned already.
            NotifyTravelComplete(string.Empty, this.CurrentScene.name);
        }

        protected override void OnPause(bool pauseStatus) {
            base.OnPause(pauseStatus);
            
            // Preferences are saved only when the app pauses, but the lifecycle event below fires
            // for both pausing and resuming.
            if (pauseStatus) {
                Prefs.Save();
            }

            PersistentEventManager<GlobalEventManager>.TriggerEvent( new AppLifeCyclePauseEvent( pauseStatus ) );
        }

        protected override void OnAppQuit() {
            // This save blocks and runs before the base quit logic.
            Prefs.Save(blocking: true);
            base.OnAppQuit();
        }

        /// <summary>
        /// For each phase (Update and LateUpdate) and each tier (priority and normal), a hash set
        /// records the registered handlers and a list holds the copy that is iterated. The refresh
        /// flag marks the set as changed. The sort flag decides whether the rebuilt list is ordered
        /// by updateHandlerSorter.
        /// </summary>
        private bool refreshUpdateHandlersList = false;
        private bool sortUpdateHandlersList = false;
        private bool refreshUpdateHandlersPriorityList = false;
        private bool sortUpdateHandlersPriorityList = false;
        private HashSet<IUpdateHandler> updateHandlers = new HashSet<IUpdateHandler>();
        private List<IUpdateHandler> updateHandlersList = new List<IUpdateHandler>();
        private HashSet<IUpdateHandler> updateHandlersPriority = new HashSet<IUpdateHandler>();
        private List<IUpdateHandler> updateHandlersPriorityList = new List<IUpdateHandler>();
        void Update() {
            if (Application.isPlaying) {
                // Rebuilding happens at the top of the frame. Registration during this frame's
                // handler calls therefore changes only the set, and the list being iterated is
                // replaced on the next frame rather than modified.
                if (this.refreshUpdateHandlersList) {
                    this.refreshUpdateHandlersList = false;
                    // A null key is dropped before the set is copied, so the rebuilt list holds no
                    // null entries.
                    this.updateHandlers.Remove(null);
                    this.updateHandlersList = !this.sortUpdateHandlersList ? this.updateHandlers.ToList() : this.SortUpdateHandlers(this.updateHandlers.ToList());
                    this.sortUpdateHandlersList = false;
                }
                if (this.refreshUpdateHandlersPriorityList) {
                    this.refreshUpdateHandlersPriorityList = false;
                    this.updateHandlersPriority.Remove(null);
                    this.updateHandlersPriorityList = !this.sortUpdateHandlersPriorityList ? this.updateHandlersPriority.ToList() : this.SortUpdateHandlers(this.updateHandlersPriority.ToList());
                    this.sortUpdateHandlersPriorityList = false;
                }
                // All priority handlers run before any normal handler.
                this.HandleUpdates(this.updateHandlersPriorityList, this.updateHandlersList);
            }
        }

        private bool refreshLateUpdateHandlersList = false;
        private bool sortLateUpdateHandlersList = false;
        private bool refreshLateUpdateHandlersPriorityList = false;
        private bool sortLateUpdateHandlersPriorityList = false;
        private HashSet<IUpdateHandler> lateUpdateHandlers = new HashSet<IUpdateHandler>();
        private List<IUpdateHandler> lateUpdateHandlersList = new List<IUpdateHandler>();
        private HashSet<IUpdateHandler> lateUpdateHandlersPriority = new HashSet<IUpdateHandler>();
        private List<IUpdateHandler> lateUpdateHandlersPriorityList = new List<IUpdateHandler>();
        void LateUpdate() {
            if (Application.isPlaying) {
                if (this.refreshLateUpdateHandlersList) {
                    this.refreshLateUpdateHandlersList = false;
                    this.lateUpdateHandlers.Remove(null);
                    this.lateUpdateHandlersList = !this.sortLateUpdateHandlersList ? this.lateUpdateHandlers.ToList() : this.SortUpdateHandlers(this.lateUpdateHandlers.ToList());
                    this.sortLateUpdateHandlersList = false;
                }
                if (this.refreshLateUpdateHandlersPriorityList) {
                    this.refreshLateUpdateHandlersPriorityList = false;
                    this.lateUpdateHandlersPriority.Remove(null);
                    this.lateUpdateHandlersPriorityList = !this.sortLateUpdateHandlersPriorityList ? this.lateUpdateHandlersPriority.ToList() : this.SortUpdateHandlers(this.lateUpdateHandlersPriority.ToList());
                    this.sortLateUpdateHandlersPriorityList = false;
                }
                // Late handlers use the same rebuild rules as Update. Node actions advance after
                // all late handlers.
                this.HandleUpdates(this.lateUpdateHandlersPriorityList, this.lateUpdateHandlersList, late: true);

                this.UpdateActions();
            }
        }

        private void HandleUpdates(List<IUpdateHandler> prioHandlers, List<IUpdateHandler> handlers, bool late = false) {
            this.ProcessUpdateHandlers(prioHandlers, late);
            this.ProcessUpdateHandlers(handlers, late);
        }

        /// <summary>
        /// Sorts the given list in place and returns that same list.
        /// </summary>
        private List<IUpdateHandler> SortUpdateHandlers(List<IUpdateHandler> handlers) {
            handlers.Sort(updateHandlerSorter);
            return handlers;
        }

        /// <summary>
        /// A handler that throws is logged and the loop moves on to the next handler. If the
        /// failing handler is null, or is a Component whose game object is no longer valid, it is
        /// unregistered from both phases. The removal changes only the sets, so the list stays the
        /// same until the next rebuild. The throw statements in the check only route those two
        /// cases into the removal branch.
        /// </summary>
        private void ProcessUpdateHandlers(List<IUpdateHandler> handlers, bool late = false) {
            for (int i = 0; i < handlers.Count; i++) {
                try {
                    if (handlers[i] != null && handlers[i].CanUpdate()) {
                        try {
                            if (late) {
                                handlers[i].HandleLateUpdate();
                            } else {
                                handlers[i].HandleUpdate();
                            }
                        } finally {}
                    }
                } catch (Exception e) {
                    PSLog.W(CommonLogCategories.Core).Invoke(PSLog.Format("UpdateHandler broken: Error: {0}", e));
                    try {
                        PSLog.W(CommonLogCategories.Core).Invoke(PSLog.Format("Checking if handler is alife {0}", handlers[i]));
                        if (handlers[i] == null) {
                            throw new Exception("handler is null");
                        } else if (handlers[i] is Component && !(handlers[i] as Component).ValidGameObject()) {
                            throw new Exception("handler has invalid game object");
                        }
                    } catch(Exception e2) {
                        PSLog.W(CommonLogCategories.Core).Invoke(PSLog.Format("Dead man tell no tales, removing handler. Reason: {0}", e2));
                        if (handlers[i] != null) {
                            UnregisterUpdateCallback(handlers[i]);
                        }
                    }
                    // The original exception is always logged in full, whether or not the handler
                    // was removed.
                    Debug.LogException(e);
                }
            }
        }

        public static void RegisterUpdateCallbackPriotity(IUpdateHandler handler, bool late = false, bool sort = false) {
            RegisterUpdateCallbackInternal(handler, late: late, priority: true, sort: sort);
        }

        public static void RegisterUpdateCallback(IUpdateHandler handler, bool late = false, bool sort = false) {
            RegisterUpdateCallbackInternal(handler, late: late, priority: false, sort: sort);
        }

        /// <summary>
        /// Does nothing outside play mode or when no instance exists. Within one phase, a handler
        /// is kept in at most one tier: registering with priority moves it into the priority set
        /// and out of the normal set, and registering without priority does the reverse.
        /// </summary>
        private static void RegisterUpdateCallbackInternal(IUpdateHandler handler, bool late = false, bool priority = false, bool sort = false) {
            var inst = !Application.isPlaying ? null : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
            if (inst) {
                if (late) {
                    var remove = false;
                    var add = false;
                    // The first flag records whether the priority set changed and the second
                    // whether the normal set changed. Each HashSet call returns true only if the
                    // set actually changed, so registering the same handler twice in the same way
                    // triggers no rebuild. For example, moving a normal handler to priority sets
                    // both flags, and both lists are rebuilt next frame.
                    if (priority) {
                        add = inst.lateUpdateHandlersPriority.Add(handler);
                        remove = inst.lateUpdateHandlers.Remove(handler);
                    } else {
                        add = inst.lateUpdateHandlersPriority.Remove(handler);
                        remove = inst.lateUpdateHandlers.Add(handler);
                    }
                    inst.refreshLateUpdateHandlersPriorityList |= add;
                    // The refresh flags only accumulate, but the sort flag is overwritten on every
                    // call while a refresh is pending. The last registration before the next frame
                    // therefore decides whether the rebuilt list is sorted.
                    inst.sortLateUpdateHandlersPriorityList = !inst.refreshLateUpdateHandlersPriorityList ? false : sort;
                    inst.refreshLateUpdateHandlersList |= remove;
                    inst.sortLateUpdateHandlersList = !inst.refreshLateUpdateHandlersList ? false : sort;
                } else {
                    var remove = false;
                    var add = false;
                    if (priority) {
                        add = inst.updateHandlersPriority.Add(handler);
                        remove = inst.updateHandlers.Remove(handler);
                    } else {
                        add = inst.updateHandlersPriority.Remove(handler);
                        remove = inst.updateHandlers.Add(handler);
                    }
                    inst.refreshUpdateHandlersPriorityList |= add;
                    inst.sortUpdateHandlersPriorityList = !inst.refreshUpdateHandlersPriorityList ? false : sort;
                    inst.refreshUpdateHandlersList |= remove;
                    inst.sortUpdateHandlersList = !inst.refreshUpdateHandlersList ? false : sort;
                }
            }
        }

        /// <summary>
        /// Removes the handler from both tiers of both phases.
        /// </summary>
        public static void UnregisterUpdateCallback(IUpdateHandler handler) {
            UnregisterUpdateCallback(handler, late: true);
            UnregisterUpdateCallback(handler, late: false);
        }

        /// <summary>
        /// Each Remove returns whether the set changed, so a rebuild is scheduled only when the
        /// handler was actually registered in that tier.
        /// </summary>
        public static void UnregisterUpdateCallback(IUpdateHandler handler, bool late) {
            var inst = !Application.isPlaying ? null : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
            if (inst) {
                if (late) {
                    inst.refreshLateUpdateHandlersPriorityList |= inst.lateUpdateHandlersPriority.Remove(handler);
                    inst.refreshLateUpdateHandlersList |= inst.lateUpdateHandlers.Remove(handler);
                } else {
                    inst.refreshUpdateHandlersPriorityList |= inst.updateHandlersPriority.Remove(handler);
                    inst.refreshUpdateHandlersList |= inst.updateHandlers.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Only a loss of connection is passed on; regaining the connection is not handled here.
        /// </summary>
        public virtual void NotifyConnectionChanged(bool isConnected) {
            if (!isConnected) {
                Connection.HintConnectionLost();
            }
        }

        /// <summary>
        /// Set on every login and cleared only by ConsumeInitialConnection, so the first consumer
        /// after a login sees true exactly once unless another login follows.
        /// </summary>
        private bool initialLoginFlag;
        private bool mecagoEnEnBraneliaPeroEstoyLogeado;
        /// <summary>
        /// Runs whenever the connection job state changes. Login events fire each time no job is
        /// running and the connection is ready. Logout events fire only after at least one login,
        /// because mecagoEnEnBraneliaPeroEstoyLogeado is set only on login and never cleared here.
        /// </summary>
        public virtual void OnConnectionJobChanged() { 
            
			// The current scene is told about the job change before any login or logout event
			// fires.
			if(CurrentScene != null)
			{
				CurrentScene.OnConnectionJobChanged();
			}
			if(!Connection.HasRunningJob())
			{
				if (Connection.IsConnectionReady())
				{
                    PSLog.L(CommonLogCategories.Connection).Invoke(PSLog.Format("Firing GameController.OnLoginCompleted()"));
                    initialLoginFlag = true;

                    mecagoEnEnBraneliaPeroEstoyLogeado = true;
					try
					{ 
						if(OnLoginCompleted != null) {
							OnLoginCompleted.Invoke();
						}
					}
					catch(Exception e)
					{
						// A listener that throws is logged and does not stop the global login
						// event below.
						PSLog.F(CommonLogCategories.GameController, true, e).Invoke(PSLog.Format("OnLoginCompleted failed"));
					}
                    PersistentEventManager<GlobalEventManager>.TriggerEvent( new AppLoginEvent() );
                } else if (mecagoEnEnBraneliaPeroEstoyLogeado) {
                    PSLog.L(CommonLogCategories.Connection).Invoke(PSLog.Format("Firing GameController.OnLogoutCompleted()"));
                    try { 
                        if(OnLogoutCompleted != null) {
							OnLogoutCompleted.Invoke();
						}
					}
					catch(Exception e)
					{
						PSLog.F(CommonLogCategories.GameController, true, e).Invoke(PSLog.Format("OnLogoutCompleted failed"));
					}
                    PersistentEventManager<GlobalEventManager>.TriggerEvent( new AppLogoutEvent() );
                }
            }
        }

        /// <summary>
        /// Read together with ConsumeInitialConnection: check whether a login happened, then clear
        /// the flag so the same login is not acted on twice.
        /// </summary>
        public bool IsInitialConnection() {
            return this.initialLoginFlag;
        }

        public void ConsumeInitialConnection() {
            this.initialLoginFlag = false;
        }

        /// <summary>
        /// Exceptions thrown by static listeners are logged, so the global travel-start event is
        /// still raised.
        /// </summary>
        public void NotifyTravelStart(string prevScene, string newScene) {
            try
            {
                if(OnTravelStart != null) {
					OnTravelStart.Invoke(prevScene, newScene);
				}
            }
            catch(Exception e)
            {
                PSLog.F(CommonLogCategories.GameController, true, e).Invoke(PSLog.Format("OnTravelStart failed"));
            }
            PersistentEventManager<GlobalEventManager>.TriggerEvent( new AppLifeCycleTravelStartedEvent(prevScene, newScene) );
        }

        public void NotifyTravelPreLoadScene(string prevScene, string newScene) {
            PersistentEventManager<GlobalEventManager>.TriggerEvent( new AppLifeCycleTravelPreLoadSceneEvent(prevScene, newScene) );
        }

        public void NotifyTravelNewSceneLoaded(string prevScene, string newScene) {
            PersistentEventManager<GlobalEventManager>.TriggerEvent( new AppLifeCycleTravelNewSceneLoadedEvent(prevScene, newScene) );
        }

        /// <summary>
        /// Static listeners run first, with their exceptions logged, then the global event fires.
        /// Preferences are saved after every completed travel.
        /// </summary>
        public void NotifyTravelComplete(string prevScene, string newScene) {
            try
            {
                if(OnTravelComplete != null) {
					OnTravelComplete.Invoke(prevScene, newScene);
				}
            }
            catch(Exception e)
            {
                PSLog.F(CommonLogCategories.GameController, true, e).Invoke(PSLog.Format("OnTravelComplete failed"));
            }
            PersistentEventManager<GlobalEventManager>.TriggerEvent( new AppLifeCycleTravelCompletedEvent(prevScene, newScene) );

            Prefs.Save();
        }

        public void NotifyTravelOutroComplete(string prevScene, string newScene)
        {
            PersistentEventManager<GlobalEventManager>.TriggerEvent( new AppLifeCycleTravelOutroCompletedEvent(prevScene, newScene) );            
        }

		/// <summary>
		/// The client receives the pending gifts first; after that they are passed to the current
		/// scene through Map.
		/// </summary>
		protected virtual void OnGiftsReceived(List<Gift> pendingGifts) {
			PSLog.L(CommonLogCategories.Gifts).Invoke(PSLog.Format("OnGiftsReceived"));
			this.Client.OnGiftsReceived(pendingGifts);
            this.CurrentScene.Map(currentScene => currentScene.OnGiftsReceived(pendingGifts));
		}

		protected virtual void OnGiftAccepted(Gift gift) {
			PSLog.L(CommonLogCategories.Gifts).Invoke(PSLog.Format("OnGiftAccepted"));
		}

		protected virtual void OnGiftRejected(Gift gift) {
			PSLog.L(CommonLogCategories.Gifts).Invoke(PSLog.Format("OnGiftRejected"));
		}

        /// <summary>
        /// Reads all three values from ProjectSettings and logs them. The Facebook app id and game
        /// host are public properties read elsewhere after this runs.
        /// </summary>
        public void SetupEnvironment() {
            this.Env = ProjectSettings.GetEnvironment();
            this.GameHost = ProjectSettings.GetGameHost();
            this.FacebookAppId = ProjectSettings.GetFacebookAppId();
            PSLog.L(CommonLogCategories.GameController).Invoke(PSLog.Format("Env:{0}, GameHost:{1}, FacebookAppId:{2}", this.Env, this.GameHost, this.FacebookAppId));
        }

        private void RequestFacebookAppInfo() {
            this.FBController.RequestFacebookAppInfo();
        }

        public void OnConnection() {
            PSPluginController.Instance.OnConnection();
        }

        public void OnConnectionLost() {
            PSPluginController.Instance.OnConnectionLost();
        }
        public static void AppExit() {
            Application.Quit();
        }

        /// <summary>
        /// Starts the global services, which does nothing after the first call, then copies the
        /// configured host routes with keys in lowercase. Dictionary.Add throws on a repeated key,
        /// so a route whose key is already present, including one from an earlier call, is logged
        /// and skipped, and the existing value is kept.
        /// </summary>
        public void OnReceivedGlobalProperties() {
            InitGlobalServices();

            Hashtable routeTable = DefaultGameServerSettings.Configuration.HostRoutes;
            if(routeTable != null && routeTable.Count > 0) {
                foreach (DictionaryEntry entry in routeTable) {
                    try {
                        this.hostRoutingTable.Add(entry.Key.ToString().ToLowerInvariant(), entry.Value.ToString());
                    } catch(Exception e) {
                        PSLog.W(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format("Failed to add host route item: {0} -> {1}. Error: {2}", entry.Key, entry.Value, e));
                    }
                }
            }
        }

        public bool globalSerivicesStarted = false;
        /// <summary>
        /// The started flag is set before the download controller and analytics are initialised, so
        /// a nested call during that work returns immediately.
        /// </summary>
        public void InitGlobalServices() {
            if (this.globalSerivicesStarted) {
                return;
            }
            PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format("Init Global Services for {0} [{1}]", ProjectSettings.GetPlatformLabel(), DateTime.Now));
            StoreController.GetInstance();
            
            this.globalSerivicesStarted = true;

            if (this.DownloadController != null) {
                // The download controller is initialised with the name of the active Unity scene
                // and is skipped if OnStart has not created it yet.
                this.DownloadController.Initialize(SceneManager.GetActiveScene().name);
            }

            TalsavikAnalytics.Instance.OnReceivedGlobalProperties();
        }

        private Dictionary<string, string> hostRoutingTable = new Dictionary<string, string>();
        /// <summary>
        /// Matching ignores case because the key is lowercased. With a route "api.host" to
        /// "alt.host", a call with "API.Host" returns "alt.host", while a host with no route is
        /// returned unchanged, keeping its original case.
        /// </summary>
        public static string GetRoutedHost(string host) {
            var inst = GameController.Instance;
            var key = host.ToLowerInvariant();
            
            if (inst != null && inst.hostRoutingTable != null && inst.hostRoutingTable.Count > 0 && inst.hostRoutingTable.ContainsKey(key)) {
                return inst.hostRoutingTable[key];
            }
            return host;
        }
        
        [HideInInspector] public List<Node> ActiveNodes = new List<Node>();

        /// <summary>
        /// Called at the end of every LateUpdate. All nodes share one smoothed delta time for the
        /// frame. Null entries are removed from the list. A node whose game object is not valid is
        /// skipped but stays in the list. A node that throws is logged without stopping the rest.
        /// </summary>
        public void UpdateActions() {
            if (ActiveNodes != null && ActiveNodes.Count > 0) {
                var deltaTime = Time.smoothDeltaTime;
                ActiveNodes.RemoveAll(l => l == null);
                for (int i = 0; i < ActiveNodes.Count; i++) {
                    var activeNode = ActiveNodes[i];
                    if (activeNode.ValidGameObject()) {
                        try {
                            ActiveNodes[i].UpdateActions(deltaTime);
                        } catch (Exception e) {
                            PSLog.F(CommonLogCategories.NodeActions, true, e).Invoke(PSLog.Format("Failed to update node action for node '{0}'", activeNode));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores duplicates and returns nothing.
        /// </summary>
        public void AddNode(Node node) {
            if (ActiveNodes != null && !ActiveNodes.Contains(node)) {
                ActiveNodes.Add(node);
            }
        }

        /// <summary>
        /// Returns true only if the node was present and removed.
        /// </summary>
        public bool RemoveNode(Node node) {
            return ActiveNodes != null && ActiveNodes.Remove(node);
        }

        /// <summary>
        /// A single boolean, not a counter. Two mutes followed by one unmute re-enable
        /// notifications, and repeated calls in the same direction neither touch the player nor
        /// fire events again.
        /// </summary>
        private bool haveNotifactionMutex = false;

        public void MuteNotifications() {
            if (!this.haveNotifactionMutex) {
                this.Client.Player.DisableNotifications();
                this.haveNotifactionMutex = true;
                if (this.OnNotificationsMuted != null) {
                    this.OnNotificationsMuted();
                }
            }
        }

        public void UnMuteNotifications() {
            if (this.haveNotifactionMutex) {
                // Notifications are re-enabled with force: false.
                this.Client.Player.EnableNotifications(force: false);
                this.haveNotifactionMutex = false;
                if (this.OnNotificationsUnMuted != null) {
                    this.OnNotificationsUnMuted();
                }
            }
        }

        public OnNotificationsMutedDelegate OnNotificationsMuted;
        public OnNotificationsMutedDelegate OnNotificationsUnMuted;

        public string ServerSettingsLastUsedUrl;
        public string ServerSettingsLastReceivedProperties;
    }
}
