/*
 * Base class for the client's scenes. OnAwake starts the job queue, captures the cameras, and
 * attaches the corner menu button, the loading screen and the chat widget. RegisterServerCommands
 * maps server commands and extension responses to handlers, most of them virtual so subclasses can
 * override them. After a travel, StartTravelCompleteTasks runs the scene's setup coroutines in a
 * second queue, and TravelFinished then marks the scene ready and starts its music. OnUpdate
 * handles work that other calls only flag, such as the notification recount and listener clearing,
 * and it checks the back key every frame. Some state is static and shared across scenes: the
 * pending frontend error, Gifts and campaignList; the camera, input and mini-game mutexes live in
 * SceneMutexes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Analytics;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Jobs;
using TaldaRio.Model;
using TaldaRio.Model.Friend;
using TaldaRio.Model.Store;
using TaldaRio.Profiling;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;

namespace TaldaRio
{

    /// <summary>
    /// Subclasses must supply GetSceneType. Many other members are virtual hooks whose base bodies
    /// are empty or hold a default that subclasses replace.
    /// </summary>
    public abstract class Scene : WidgetContainer
    {
        /// <summary>
        /// Values count up from 0, so Login is 0 and NoCredits is 9. CanShowCampaign casts a zone
        /// to int and compares it with the "ts" byte stored on each campaign.
        /// </summary>
        public enum CampaignZone
        {
            Login = 0,
            Lobby,
            Game,
            GameEnd,
            LastChance,
            GameEndWin,
            GameEndLose,
            GameEndLeave,
            NoCoins,
            NoCredits
        }

        /// <summary>
        /// Each subscriber reports its own unread count. UpdateNotificationsWorker adds these
        /// together into NotificationsCount.
        /// </summary>
        public delegate int OnGatherUnreadCountDelegate();

        /// <summary>
        /// Receives the new total, and only when the total has changed.
        /// </summary>
        public delegate void OnNoticicationsUpdatedDelegate(int newNotifications);

        /// <summary>
        /// A handler returns true to claim the deduction. OnReceivedDeleteCurrency stops at the
        /// first handler that returns true.
        /// </summary>
        public delegate bool OnReceivedDeleteCurrencyDelegate(string reason, long amount);

        /// <summary>
        /// In this class only DumpPlayerList reads this list.
        /// </summary>
        [HideInInspector]
        public List<UserVariables> PlayerList = new List<UserVariables>();

        public bool ShouldOverrideTheme = true;

        /// <summary>
        /// Entry is 9, which is bit 1 (the Login value) plus bit 8. Test is int.MinValue, which is
        /// the sign bit alone. What a query matches depends on Utils.IsEnumFlagPresent.
        /// </summary>
        [Flags]
        public enum SceneType
        {
            Login = 1,
            Lobby = 2,
            Game = 4,
            Entry = 9,
            Test = int.MinValue
        }

        /// <summary>
        /// Returns SceneName in lower case when it is set, otherwise the lower-cased type name. For
        /// example, an empty SceneName on a scene whose type is Lobby gives "lobby".
        /// </summary>
        public virtual string GetSceneName()
        {
            return string.IsNullOrEmpty(SceneName) ? GetSceneType().ToString().ToLowerInvariant() : SceneName.ToLowerInvariant();
        }

        /// <summary>
        /// Passes this scene's own type and the queried flag to Utils.IsEnumFlagPresent. The
        /// IsLogin, IsLobby, IsGame and IsEntry properties all go through here.
        /// </summary>
        public bool IsScene(SceneType scene)
        {
            return Utils.IsEnumFlagPresent(GetSceneType(), scene);
        }

        public abstract SceneType GetSceneType();

        /// <summary>
        /// CurrentCamera and MainCamera are both components of the same object,
        /// ScreenUtils.GetGameCamera(), and are set in OnAwake.
        /// </summary>
        public Camera CurrentCamera { get; private set; }

        public tk2dCamera MainCamera { get; private set; }

        /// <summary>
        /// Filled by CacheSceneAnchors and kept in step with sceneAnchorOffsets: index i of the
        /// offsets holds the unshaken offset of anchor i.
        /// </summary>
        protected List<tk2dCameraAnchor> sceneAnchors { get; private set; }

        protected List<UnityEngine.Vector2> sceneAnchorOffsets { get; private set; }

        [Header("Scene Config"), Tooltip("The scene name is used to identify a scene itself, if left empty it will be just the plain type of the scene")]
        public string SceneName;

        /// <summary>
        /// Computed once in OnAwake from the camera's aspect. It does not follow later resizes.
        /// </summary>
        public ScreenAspectRatio AspectRatio { get; private set; }

        public bool IsLogin
        {
            get { return IsScene(SceneType.Login); }
        }

        public bool IsLobby
        {
            get { return IsScene(SceneType.Lobby); }
        }

        public bool IsGame
        {
            get { return IsScene(SceneType.Game); }
        }

        public bool IsEntry
        {
            get { return IsScene(SceneType.Entry); }
        }

        /// <summary>
        /// Set by PreTravelToScene. While it is true, OnUpdate calls ClearServerListeners.
        /// </summary>
        private bool ClearListenersOnNextTick;

        /// <summary>
        /// These are static so that an error stored in one scene is still pending when the next
        /// scene loads. CheckForFrontendError shows the error and then clears both fields.
        /// </summary>
        protected static int lastErrorCode;
        protected static string lastErrorMsg;

        protected bool updatePlayersOnNextTick;
        /// <summary>
        /// Static, so the value is shared across scenes. OnReceivedLobbyPong overwrites it with the
        /// server's value.
        /// </summary>
        public static int Gifts { get; protected set; }

        /// <summary>
        /// Captured in OnAwake before any shake starts. Shake offsets the camera from this
        /// position, and StopCameraShake puts it back here.
        /// </summary>
        private Vector3 initialCameraPos;

        public MenuMetroButton MenuMetroButton { get; private set; }
        public WidgetChat ChatWidget { get; protected set; }

        /// <summary>
        /// Holds no nulls and no duplicates, because RegisterInputProcessor checks both.
        /// PreTravelToScene empties it.
        /// </summary>
        private List<UI.UITypes.IInputHandler> globalInputProcessors = new List<UI.UITypes.IInputHandler>();

        public int GamesPlayed;
        public int GamesWon;

        /// <summary>
        /// Added to the sorting order of every renderer under the menu button prefab, lifting the
        /// button above the scene's own sprites.
        /// </summary>
        public int CornerMenuBaseSortlingLayer = 200;
        public int ChatBaseSortlingLayer = 300;
        public int TopMenuBaseSortingLayer;

        private CameraClearFlags oldClearFlags;
        private int oldCullingMask;

        /// <summary>
        /// Stays null when there is no template, or when the template has no LoadingSreenManager
        /// component.
        /// </summary>
        public LoadingSreenManager LoadingSreen { get; private set; }
        public GameObject LoadingScreenTemplate;

        public event OnGatherUnreadCountDelegate OnGatherUnreadCount;

        public event OnNoticicationsUpdatedDelegate OnNoticicationsUpdated;

        public GameObject NotifyIconTemplate;

        /// <summary>
        /// Set to -1 in OnAwake. The first recount can never equal -1, so listeners are told the
        /// real total on the first refresh, even when that total is 0.
        /// </summary>
        public int NotificationsCount { get; private set; }

        public bool IsPaused { get; private set; }

        /// <summary>
        /// True while the shared input mutex is not open, or until the BlockInput deadline has
        /// passed. For example, BlockInput(2) called at Time.time 10 keeps this true up to and
        /// including time 12.
        /// </summary>
        public bool IsInputBlocked
        {
            get { return !SceneMutexes.BlockInputMutexStatic.IsOpen || blockTime >= Time.time; }
        }
        /// <summary>
        /// Set by TravelFinished. CheckForBackgroundMusic does nothing until this is true.
        /// </summary>
        public bool IsSceneReady { get; protected set; }

        /// <summary>
        /// Set by UpdateNotifications and consumed on the next OnUpdate, so several requests in one
        /// frame lead to a single recount.
        /// </summary>
        private bool UpdateNotificationsOnNextTick = false;

        public bool IsLoadingPopupOpen = false;
        /// <summary>
        /// Stored by OnReceivedLevelUp and read by OpenPopupLevelUp two seconds later. A second
        /// level-up inside that delay replaces the first one's data.
        /// </summary>
        protected SFSObject paramsLevelUp;

        /// <summary>
        /// An absolute Time.time deadline. BlockInput only ever moves it later.
        /// </summary>
        private float blockTime;
        private tk2dTextMesh versionLabel;

        /// <summary>
        /// JobQueue lives for the whole scene. InitialJobQueue exists only while the
        /// travel-complete tasks are running, and is set back to null when they finish.
        /// </summary>
        private CoroutineJobQueue JobQueue;
        private CoroutineJobQueue InitialJobQueue;

        public event OnReceivedDeleteCurrencyDelegate OnReceivedDeleteCurrencyCallback;

        public bool HasTournamentNext;

        /// <summary>
        /// True while an unload job is queued, so repeated requests do not stack up more unloads.
        /// </summary>
        private bool hasUnloadJob;

        protected override void OnAwake()
        {
            // The queue is built and started before base.OnAwake, so EnqueueJob works from this
            // point on.
            JobQueue = new CoroutineJobQueue(this);
            // start queue
            JobQueue.Start();
            base.OnAwake();
            // Lobby scenes clear the client's cached ids on every awake.
            if (IsLobby)
            {
                gameClient.ClearTalsavikIdCache();
            }
            GameController.SetCurrentScene(GetComponent<Scene>());
            // Travel start hides the mini game and runs PreTravelToScene. The outro shows the mini
            // game again.
            PersistentEventManager<GlobalEventManager>.AddListenerOnce<AppLifeCycleTravelStartedEvent>(NotifyTravelStart);
            PersistentEventManager<GlobalEventManager>.AddListenerOnce<AppLifeCycleTravelOutroCompletedEvent>(NotifyTravelOutroCompleted);
            CurrentCamera = ScreenUtils.GetGameCamera().GetComponent<Camera>();
            MainCamera = ScreenUtils.GetGameCamera().GetComponent<tk2dCamera>();
            // Read from the camera before any shake can have moved it, so this is the resting
            // position.
            initialCameraPos = MainCamera.transform.position;
            AspectRatio = ScreenUtils.GetAspectRatio(MainCamera.GetComponent<Camera>().aspect);
            var tmpLabel = GetChildLabel("BuildVersionLabel");
            tmpLabel.Map((label) => { label.text = ProjectSettings.GetGameVersionLabel(); });

            PSLog.L(CommonLogCategories.Scene).Invoke(PSLog.Format("Base Scene OnAwake; AspectRatio: {0}, TK2DPlatform: {1}", () => new object[] { AspectRatio, ScreenUtils.CurrentScreenTk2dPlatform() }));

            NotificationsCount = -1;

            // Add Metro
            if (HasMenuMetroButton())
            {
                // Parents the menu button prefab under the lower-left anchor, matches its scale,
                // centres it, and lifts its sorting order. If the prefab or the anchor is missing,
                // MenuMetroButton stays null.
                var metroPrefab = Instantiate((GameObject) Redirector.LoadResource("Prefabs/Widgets/MenuMetroButton"));
                var cornerAnchor = GetChildWidget<tk2dCameraAnchor>("Anchor (LowerLeft)");
                if (metroPrefab != null && cornerAnchor != null)
                {
                    metroPrefab.transform.parent = cornerAnchor.transform;
                    metroPrefab.transform.localScale = cornerAnchor.transform.localScale;
                    metroPrefab.transform.localPosition = Vector3.zero;
                    metroPrefab.IncSortingOrderRecursively(CornerMenuBaseSortlingLayer);

                    MenuMetroButton = metroPrefab.GetComponent<MenuMetroButton>();
                    MenuMetroButton.UpdateMinSortingOrder();
                }
            }

            // If the instantiated template has no LoadingSreenManager, the instance is destroyed
            // straight away, and LoadingSreen remains null.
            if (LoadingScreenTemplate)
            {
                var loadingScreenObject = Instantiate(LoadingScreenTemplate);
                LoadingSreen = loadingScreenObject.GetComponent<LoadingSreenManager>();
                if (LoadingSreen == null)
                {
                    Utils.Destroy(loadingScreenObject, 0f);
                }
            }

            // PostStart is hooked here so that the first notification recount is queued once the
            // scene's post-start stage runs.
            OnPostStart += PostStart;

            CacheChatWidget();

            //instances for features
            PersistentSingleton<CampaignManager, ShowInHierarchy>.GetInstance();
            PersistentSingleton<RankingManager, ShowInHierarchy>.GetInstance();

            //filter initialization
            InitFilters();
        }

        protected virtual void InitFilters()
        {
        }

        /// <summary>
        /// Shows a push toast only when the client is logged in and the inbox popup is not already
        /// open.
        /// </summary>
        protected virtual void OnReceivedPush(Settings.UserInboxSettingsChangedEvent changedEvent)
        {
            if (gameClient.IsLoggedIn && !IsPopupOpen<PopupInbox>())
            {
                ToastManager.FireInfoToast(Singleton<Locales, SingletonNoFeatures>.Instance.Get("Toast.PushTitle"), Singleton<Locales, SingletonNoFeatures>.Instance.Get("Toast.PushMessage"));
            }
        }

        /// <summary>
        /// Adds a coroutine to the scene-long queue. OnDie stops that queue, so queued jobs do not
        /// outlive the scene.
        /// </summary>
        public void EnqueueJob(IEnumerator job)
        {
            JobQueue.EnqueueJob(job);
        }

        /// <summary>
        /// If an unload is already pending, the request is dropped. The second queued job clears
        /// the flag once the first has finished, which allows the next request.
        /// </summary>
        private void StartUnloadAssetsJob()
        {
            if (!hasUnloadJob)
            {
                hasUnloadJob = true;
                JobQueue.EnqueueJob(UnloadUnusedAssetsInternal());
                JobQueue.EnqueueJob(CoroutineExt.Do(() =>
                {
                    hasUnloadJob = false;
                }));
            }
        }

        /// <summary>
        /// Yields one frame at a time until Unity's asynchronous unload reports done, then forces a
        /// managed garbage collection.
        /// </summary>
        private IEnumerator UnloadUnusedAssetsInternal()
        {
            var unloadTask = Resources.UnloadUnusedAssets();
            while (!unloadTask.isDone)
            {
                yield return null;
            }
            GC.Collect();
        }

        /// <summary>
        /// Static entry point. It does nothing when there is no current scene.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
            if (CurrentScene)
            {
                CurrentScene.StartUnloadAssetsJob();
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made by callers affect the
        /// registered processors directly.
        /// </summary>
        public List<UI.UITypes.IInputHandler> GetInputProcessors()
        {
            return globalInputProcessors;
        }

        /// <summary>
        /// Null processors and ones already registered are ignored.
        /// </summary>
        public void RegisterInputProcessor(UI.UITypes.IInputHandler inputProcessor)
        {
            if (inputProcessor != null && !globalInputProcessors.Contains(inputProcessor))
            {
                globalInputProcessors.Add(inputProcessor);
            }
        }

        /// <summary>
        /// Returns false for null, and for a processor that was not registered.
        /// </summary>
        public bool UnregisterInputProcessor(UI.UITypes.IInputHandler inputProcessor)
        {
            return inputProcessor != null && globalInputProcessors.Remove(inputProcessor);
        }

        /// <summary>
        /// Has three paths. With no theme override and a shouter present, any AudioManager music is
        /// stopped and the shouter plays the game, entry or default key. With a theme override, the
        /// theme's track plays at the scene's volume, or at the global default when the scene has
        /// no settings. Otherwise the scene's own track is used, falling back to the project's game
        /// or general track.
        /// </summary>
        protected virtual void CheckForBackgroundMusic()
        {
            if (!IsSceneReady)
            {
                return;
            }
            bool shouldThemeOverride = ThemeManager.ShouldThemeOverrideBackgroundMusic();

            if (!shouldThemeOverride && CurrentShouter != null)
            {
                if (AudioManager.Instance.IsBackgroundPlaying())
                {
                    AudioManager.Instance.StopBackgroundMusic();
                }
                CurrentShouter.EnableMusic();
                CurrentShouter.ShoutMusic(IsGame
                    ? CommonShouterKeys.BackgroundMusicGame
                    : (IsEntry ? CommonShouterKeys.BackgroundMusicEntry : CommonShouterKeys.BackgroundMusic));
            }
            else
            {
                // Looks up settings by the active Unity scene's name. This lookup may return null,
                // so every use below checks for it.
                var sceneSettings = ProjectSettings.GetSceneSettings(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                var bgmSettings = BaseSettings<ProjectSettings>.GetInstance().MusicSettings;

                //overwrite settings for theme songs
                if (shouldThemeOverride)
                {
                    if (CurrentShouter != null && CurrentShouter.IsMusicPlaying())
                    {
                        //music was already playing from shouter, switch it off before proceeding
                        AudioManager.Instance.StopBackgroundMusic();
                    }

                    // The volume comes from the scene settings when they exist. The music path
                    // always comes from the theme.
                    var volumeToSet = sceneSettings == null ? bgmSettings.DefaultBackgroundVolume : sceneSettings.DefaultBackgroundVolume;
                    var bgmPath = Singleton<ThemeManager, SingletonNoFeatures>.Instance.CurrentBackgroundMusic;

                    AudioManager.Instance.PlayBackgroundMusic(bgmPath, volumeToSet);
                }
                else
                {
                    float volumeToSet;
                    string bgmPath;
                    // The scene's own track wins only when its settings exist and name a non-empty
                    // path. In that case the scene's volume is used too.
                    if (sceneSettings != null && !string.IsNullOrEmpty(sceneSettings.BackgroundMusic))
                    {
                        volumeToSet = sceneSettings.DefaultBackgroundVolume;
                        bgmPath = sceneSettings.BackgroundMusic;
                    }
                    else
                    {
                        volumeToSet = bgmSettings.DefaultBackgroundVolume;
                        bgmPath = IsGame ? bgmSettings.GameBackgroundMusicPath : bgmSettings.BackgroundMusicPath;
                    }

                    AudioManager.Instance.PlayBackgroundMusic(bgmPath, volumeToSet);
                }
            }
        }

        /// <summary>
        /// Returns null by default, so a scene has no chat until a subclass returns a child widget
        /// name.
        /// </summary>
        protected virtual String GetChatWidgetName()
        {
            return null;
        }

        /// <summary>
        /// Looks up the chat child by name and hooks its message filter. OnDie removes the same
        /// handler.
        /// </summary>
        private void CacheChatWidget()
        {
            String chatWidgetName = GetChatWidgetName();
            ChatWidget = string.IsNullOrEmpty(chatWidgetName) ? null : GetChildWidget<WidgetChat>(chatWidgetName);

            if (ChatWidget == null)
            {
                PSLog.W(CommonLogCategories.Scene).Invoke(PSLog.Format("Current scene does not have a chat spawned, chat wont be supported"));
            }
            else
            {
                ChatWidget.OnCheckValidMessage += OnCheckValidMessage;
            }
        }

        /// <summary>
        /// Accepts a message when its lower-cased locale starts with chatLocale, or when the two
        /// are equal ignoring case. For example, "es-AR" passes for "es". The prefix test only
        /// works when chatLocale is already lower case: "ES-AR" fails for "ES".
        /// </summary>
        protected virtual bool OnCheckValidMessage(WidgetChat.LoggedChatMessage msg, string chatLocale)
        {
            bool valid = msg.Locale.ToLower().StartsWith(chatLocale) || msg.Locale.EqualsIgnoreCase(chatLocale);
            return valid;
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Resets the open-container stack so that this scene sits at index 0. The back-button
            // walk reaches the scene last.
            openWidgetContainers.Clear();
            openWidgetContainers.Add(this);
            // Paired with the RemoveListener call in OnDie.
            PersistentEventManager<GlobalEventManager>.AddListener<Settings.UserInboxSettingsChangedEvent>(OnReceivedPush);
        }

        /// <summary>
        /// Collects the bundles of the "CommonAudio" collection from the initial master bundle. It
        /// returns an empty list when that collection is missing or empty.
        /// OnLoadRequiredAssetBundles calls it only after checking that the master bundle is not
        /// null.
        /// </summary>
        protected virtual List<AssetBundleManager.BundleConfig> GetRequiredBundles()
        {
            var result = new List<AssetBundleManager.BundleConfig>();

            var masterInitialbundle = GameClient.Instance.InitialMasterBundle;
            var commonAudio = masterInitialbundle.GetBundlesFromCollection("CommonAudio");

            if (commonAudio != null && commonAudio.Count > 0)
            {
                result.AddRange(commonAudio);
            }

            return result;
        }

        /// <summary>
        /// In this base version it only logs a message when the required bundle list is not empty.
        /// </summary>
        protected virtual void OnLoadRequiredAssetBundles()
        {
            if (GameClient.Instance.InitialMasterBundle != null)
            {
                var requiredBundles = GetRequiredBundles();
                if (requiredBundles != null && requiredBundles.Count > 0)
                {
                    PSLog.L(CommonLogCategories.AssetBundles).Invoke(PSLog.Format("Loading required scene bundles"));
                }
            }
        }

        /// <summary>
        /// Yields one frame at a time until ThemeManager is ready. As a travel task, it holds back
        /// the completion callbacks until themes can be read.
        /// </summary>
        private IEnumerator WaitForThemeManager()
        {
            while (!Singleton<ThemeManager, SingletonNoFeatures>.Instance.IsReady)
            {
                yield return null;
            }
        }

        public virtual void NotifyTravelStart(AppLifeCycleTravelStartedEvent e)
        {
            HideMiniGame();
            PreTravelToScene();
        }

        public virtual void NotifyTravelOutroCompleted(AppLifeCycleTravelOutroCompletedEvent e)
        {
            ShowMiniGame();
        }

        /// <summary>
        /// On failure it logs the active scene name and shows an error dialog. Confirming that
        /// dialog calls ReloadScene.
        /// </summary>
        protected virtual void OnTravelCompleteTasksFinished(bool success)
        {
            if (!success)
            {
                //Request Hard Reload
                PSLog.E(CommonLogCategories.AssetBundles).Invoke(
                    PSLog.Format("Failed to download required bundles for scene: {0}",
                        () => new object[] { UnityEngine.SceneManagement.SceneManager.GetActiveScene().name }));
                ShowErrorDialog(ReloadScene, "PopupError.GenericTitle", "PopupGeneric.FailedToLoadRequiredContent");
            }
        }

        protected virtual void PlayWelcome(bool initialLogin)
        {
        }

        /// <summary>
        /// IsSceneReady must be set before TravelTransitionFinished, because
        /// CheckForBackgroundMusic returns early while the scene is not ready.
        /// </summary>
        public void TravelFinished()
        {
            IsSceneReady = true;
            TravelTransitionFinished();
            if (ChatWidget)
            {
                ChatWidget.InitializePositions();
            }

            // Hide the splash screen
            TaldaRio.UI.SplashScreen.HideSplash();

            // Stops the startup timers once the first scene after launch is usable.
            ScriptProfiler.Stop<EntryToLobbyOrGameStat>();
            ScriptProfiler.Stop<StartupStat>();
        }

        public virtual void TravelTransitionFinished()
        {
            // Tells PlayWelcome whether this is the first connection, so subclasses can greet the
            // player differently.
            PlayWelcome(GameController.Instance.IsInitialConnection());
            CheckForBackgroundMusic();
        }

        public void RefreshBackgroundMusic()
        {
            CheckForBackgroundMusic();
        }

        /// <summary>
        /// The default tasks run the bundle hook and then wait for ThemeManager. Subclasses can add
        /// to or replace this list.
        /// </summary>
        protected virtual List<IEnumerator> GetTravelCompleteTasks()
        {
            var tasks = new List<IEnumerator>();

            tasks.Add(CoroutineExt.Do(() => OnLoadRequiredAssetBundles()));
            tasks.Add(WaitForThemeManager());

            return tasks;
        }

        /// <summary>
        /// Treats the last entry of Jobs as the running job and stops the queue. It then queues a
        /// failure report followed by that job and restarts, so
        /// OnTravelCompleteTasksFinished(false) runs even though the normal sequence was cut off.
        /// </summary>
        protected void StopTravelCompleteTasks()
        {
            if (InitialJobQueue != null)
            {
                IEnumerator originalRunningJob = null;
                IEnumerator[] currentJobs = InitialJobQueue.Jobs;
                if (currentJobs.Length > 0)
                {
                    originalRunningJob = currentJobs[currentJobs.Length - 1];
                }
                InitialJobQueue.Stop();

                //Ensure that this still detect it was unsuccessful
                if (originalRunningJob != null)
                {
                    InitialJobQueue.EnqueueJob(CoroutineExt.Do(() => OnTravelCompleteTasksFinished(false)));
                    InitialJobQueue.EnqueueJob(originalRunningJob);
                    InitialJobQueue.Start();
                }
            }
        }

        /// <summary>
        /// The queue is created stopped and filled before it starts. The tasks run first, then the
        /// success report, then a final job that stops and drops the queue before calling
        /// onFinished. With no tasks, onFinished runs at once, in the same call.
        /// </summary>
        public virtual void StartTravelCompleteTasks(Action onFinished)
        {
            var tasks = GetTravelCompleteTasks();
            if (tasks != null && tasks.Count > 0)
            {
                InitialJobQueue = new CoroutineJobQueue(this);
                InitialJobQueue.Stop();
                InitialJobQueue.EnqueueJobs(tasks);
                InitialJobQueue.EnqueueJob(CoroutineExt.Do(() => OnTravelCompleteTasksFinished(true)));
                InitialJobQueue.EnqueueJob(CoroutineExt.Do(() =>
                {
                    // The queue is stopped and set to null before onFinished is called. This
                    // ensures StopTravelCompleteTasks and OnDie no longer touch it.
                    InitialJobQueue.Stop();
                    InitialJobQueue = null;
                    onFinished();
                }));
                InitialJobQueue.Start();
            }
            else
            {
                onFinished();
            }
        }

        /// <summary>
        /// The default is true, so OnAwake adds the menu button unless a subclass turns it off.
        /// </summary>
        protected virtual bool HasMenuMetroButton()
        {
            return true;
        }

        protected virtual void PostStart(Node scene)
        {
            UpdateNotifications();
        }

        /// <summary>
        /// The value is 2147483647 - 1000 = 2147482647.
        /// </summary>
        public override int GetUpdateOrder()
        {
            return int.MaxValue - 1000; //Last update on the WidgetContainer to only clean-up on the next frame
        }

        /// <summary>
        /// Runs the deferred notification recount and listener clearing after the base update, then
        /// polls the back key.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (UpdateNotificationsOnNextTick)
            {
                UpdateNotificationsWorker();
            }
            if (ClearListenersOnNextTick)
            {
                ClearServerListeners();
            }
            CheckForBackButton();
        }

        /// <summary>
        /// On Escape, it fires the global back event and then offers the back press to the open
        /// containers, newest first, stopping at the first one that handles it. With [scene,
        /// popupA, popupB], popupB is asked first and the scene last. The bounds check inside the
        /// loop allows for the list shrinking while a handler runs.
        /// </summary>
        private void CheckForBackButton()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                PersistentEventManager<GlobalEventManager>.TriggerEvent(new AppLifeCycleBackButtonEvent());
                // This is to remove any possible active widget container, which could not be removed
                // on its own. A simple example is how quick clicking on a popup's link to deeplink
                // can break. 
                for (int i = openWidgetContainers.Count - 1; i >= 0; i--)
                {
                    if (i >= 0 && i < openWidgetContainers.Count && openWidgetContainers[i].OnBackButtonPressed())
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// If nothing in the base class handles the back press and the chat is expanded, it
        /// collapses the chat and reports the press as handled.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            bool shouldExecute = base.OnBackButtonPressed();

            if (!shouldExecute && ChatWidget != null && ChatWidget.IsChatUnrolled)
            {
                ChatWidget.RequestToggleFullChat();
                shouldExecute = true;
            }

            return shouldExecute;
        }

        /// <summary>
        /// Lobby scenes map to LOBBY. Game scenes are cast to BaseGameScene, so a game-type scene
        /// that is not one throws an InvalidCastException. A started game counts as GAME_PLAYING
        /// even if it has also ended. Other scene types leave the UI time unset.
        /// </summary>
        public void AddEventSceneTimeParameter(UIAnalyticsEventBuilder eventBuilder)
        {
            if (IsLobby)
            {
                eventBuilder.SetUITime(UITime.LOBBY);
            }
            else if (IsGame)
            {
                var baseGameScene = (BaseGameScene) this;
                if (baseGameScene.IsGameStarted())
                {
                    eventBuilder.SetUITime(UITime.GAME_PLAYING);
                }
                else if (baseGameScene.IsGameEnded())
                {
                    eventBuilder.SetUITime(UITime.GAME_ENDED);
                }
                else
                {
                    eventBuilder.SetUITime(UITime.GAME_WAITING);
                }
            }
        }

        /// <summary>
        /// Uses the same mapping as AddEventSceneTimeParameter but writes it as the widget name. It
        /// also covers entry and login scenes, and falls back to NONE.
        /// </summary>
        public void AddEventSceneNameParameter(UIAnalyticsEventBuilder eventBuilder)
        {
            if (IsLobby)
            {
                eventBuilder.SetWidgetName(UITime.LOBBY.ToString());
            }
            else if (IsGame)
            {
                var baseGameScene = (BaseGameScene)this;
                if (baseGameScene.IsGameStarted())
                {
                    eventBuilder.SetWidgetName(UITime.GAME_PLAYING.ToString());
                }
                else if (baseGameScene.IsGameEnded())
                {
                    eventBuilder.SetWidgetName(UITime.GAME_ENDED.ToString());
                }
                else
                {
                    eventBuilder.SetWidgetName(UITime.GAME_WAITING.ToString());
                }
            }
            else if (IsEntry)
            {
                eventBuilder.SetWidgetName(UITime.ENTRY.ToString());
            }
            else if (IsLogin)
            {
                eventBuilder.SetWidgetName(UITime.LOGIN.ToString());
            }
            else
            {
                eventBuilder.SetWidgetName(UITime.NONE.ToString());
            }
        }

        /// <summary>
        /// Only raises a flag. The recount happens in the next OnUpdate.
        /// </summary>
        public void UpdateNotifications()
        {
            UpdateNotificationsOnNextTick = true;
        }

        /// <summary>
        /// The flag is cleared first, then each handler's count is added. For example, handlers
        /// returning 2 and 3 give 5. Listeners are told only when the total differs from
        /// NotificationsCount, so a repeat total of 5 fires nothing.
        /// </summary>
        private void UpdateNotificationsWorker()
        {
            UpdateNotificationsOnNextTick = false;
            int newCount = 0;
            if (OnGatherUnreadCount != null)
            {
                foreach (var handler in OnGatherUnreadCount.GetInvocationList())
                {
                    var typed = handler as OnGatherUnreadCountDelegate;
                    if (typed != null)
                    {
                        newCount += typed();
                    }
                }
            }
            if (newCount != NotificationsCount)
            {
                NotificationsCount = newCount;
                if (OnNoticicationsUpdated != null)
                {
                    OnNoticicationsUpdated(NotificationsCount);
                }
            }
        }

        /// <summary>
        /// Tears down in order: both job queues stop, the chat filter is unhooked, and the camera
        /// and anchors are restored. The shared camera and input mutexes are reset, so the next
        /// scene starts unfrozen and unblocked. Muted notifications are released and the push
        /// listener is removed before the base teardown.
        /// </summary>
        protected override void OnDie()
        {
            if (InitialJobQueue != null)
            {
                InitialJobQueue.Stop();
            }
            if (JobQueue != null)
            {
                JobQueue.Stop();
            }

            if (ChatWidget != null)
            {
                ChatWidget.OnCheckValidMessage -= OnCheckValidMessage;
            }

            StopCameraShake(); //Force stopping the shake (to avoid shaking on the entry scene)

            if (SceneMutexes.CameraFreezeMutexStatic != null)
            {
                SceneMutexes.CameraFreezeMutexStatic.Reset();
            }
            if (SceneMutexes.BlockInputMutexStatic != null)
            {
                SceneMutexes.BlockInputMutexStatic.Reset();
            }
            //Unmute any missed notifications
            if (GameController.Instance != null)
            {
                GameController.Instance.UnMuteNotifications();
            }
            ShowMissionsNotifications();

            PersistentEventManager<GlobalEventManager>.RemoveListener<Settings.UserInboxSettingsChangedEvent>(OnReceivedPush);
            base.OnDie();
        }

        protected virtual void ShowMissionsNotifications()
        {
            MissionsManager.UnmuteNotifications(false); // Make sure to not eat them!
        }

        /// <summary>
        /// Mirrors the pause state so callers can read IsPaused without tracking the events
        /// themselves.
        /// </summary>
        protected override void OnPauseChanged(bool bPaused)
        {
            IsPaused = bPaused;

            base.OnPauseChanged(bPaused);
        }

        public virtual void OnConnectionJobChanged()
        {

        }

        /// <summary>
        /// Handlers registered with SubscribeToServerEvent take the whole ServerCommand. Those
        /// registered with SubscribeToServerExtension receive the ISFSObject payload. The friend
        /// online and offline commands share one handler, which is passed a flag.
        /// </summary>
        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            PSLog.L(CommonLogCategories.Scene).Invoke(PSLog.Format("RegisterServerCommands Scene"));
            RegisterRoomJoinCommands();

            SubscribeToServerEvent(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
            RegisterUserVariablesInitializedCommand();
            SubscribeToServerEvent("lobby.listfriends", OnReceivedListFriends);
            SubscribeToServerEvent("friend.online", (c) => OnFriendUpdate(c, true));
            SubscribeToServerEvent("friend.offline", (c) => OnFriendUpdate(c, false));
            SubscribeToServerEvent("lobby.levelUp", OnReceivedLevelUp);
            SubscribeToServerExtension("lobby.payment", OnReceivedPayment);
            SubscribeToServerEvent("lobby.userVariables", OnReceivedLobbyUserVariables);
            SubscribeToServerEvent("playerStatus", OnReceivedPlayerStatus);
            SubscribeToServerEvent("currency.packs", OnReceivedCurrencyPacks);
            SubscribeToServerEvent("lobby.og", OnReceivedLobbyOG);
            SubscribeToServerEvent("lobby.achievement", OnReceivedAchievement);
            SubscribeToServerEvent("lobby.achievedAchievements", OnReceivedAchievedAchievements);
            SubscribeToServerEvent("error", OnReceivedError);
            SubscribeToServerEvent("store.gifts", OnReceivedGifts);
            SubscribeToServerEvent(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
            SubscribeToServerEvent(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
            SubscribeToServerEvent("lobby.profile", OnReceivedProfile);
            SubscribeToServerExtension("store.itemsByEquipmentType", OnReceivedItemsByEquipmentType);
            SubscribeToServerExtension("store.openInventory", OnReceivedOpenInventory);
            SubscribeToServerExtension("store.inventory", OnReceivedInventory);
            SubscribeToServerEvent("lobby.listUsers", OnReceivedLobbyUsers);
            SubscribeToServerExtension("lobby.listRanges", OnReceivedListRanges);
            SubscribeToServerEvent("lobby.deleteCurrency", OnReceivedDeleteCurrencyEvent);
            SubscribeToServerExtension("currency.userPayments", OnReceivedUserPayments);
        }

        /// <summary>
        /// Protected so that subclasses can register just this command.
        /// </summary>
        protected void RegisterUserVariablesInitializedCommand()
        {
            SubscribeToServerEvent("UserVariablesInitialized", OnUserVariablesInitialized);
        }

        /// <summary>
        /// Protected so that subclasses can register just the room join commands.
        /// </summary>
        protected void RegisterRoomJoinCommands()
        {
            SubscribeToServerEvent(SFSEvent.ROOM_JOIN, OnReceivedRoomJoin);
            SubscribeToServerEvent(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
        }

        /// <summary>
        /// Only the first payment in the response is checked. Purchase feedback opens only when
        /// that payment has a pack.
        /// </summary>
        private void OnReceivedUserPayments(ISFSObject obj)
        {
            UserPayments parsedResult = SFSObjectWrapper<UserPayments>.CreateOrEmpty(obj);
            if (parsedResult.Payments != null && parsedResult.Payments.Count > 0)
            {
                Payment payment = parsedResult.Payments[0];
                if (payment.Pack != null)
                {
                    OnPurchaseFeedback(payment.Pack);
                }
            }
        }

        /// <summary>
        /// While this is true, OnPurchaseFeedback opens nothing. It stays set until
        /// UnmuteFeedbackAfterPurchase is called.
        /// </summary>
        private bool purchaseFeedbackMuted;

        public void MuteFeedbackAfterPurchase()
        {
            purchaseFeedbackMuted = true;
        }

        public void UnmuteFeedbackAfterPurchase()
        {
            purchaseFeedbackMuted = false;
        }

        protected virtual void OnPurchaseFeedback(Pack pack)
        {
            if (!purchaseFeedbackMuted)
                OpenPopup<PopupPurchaseFeedback>(p => p.Init(pack));
        }

        /// <summary>
        /// Acts only when "valid" is true and "reason" is non-empty. A missing "amount" is passed
        /// as 0. Whether a handler claims the deduction is ignored here.
        /// </summary>
        private void OnReceivedDeleteCurrencyEvent(ServerCommand command)
        {
            var data = (SFSObject)command.SmartFoxEvent.Params["params"];
            if (data != null && data.GetBool("valid", false))
            {
                var reason = data.GetString("reason", string.Empty);
                if (!string.IsNullOrEmpty(reason) && data.GetBool("valid", false))
                {
                    OnReceivedDeleteCurrency(reason, data.GetLong("amount", 0L));
                }
            }
        }

        /// <summary>
        /// Asks each subscriber in turn and stops at the first one that returns true. It returns
        /// false when there are no subscribers or none claims the deduction.
        /// </summary>
        protected virtual bool OnReceivedDeleteCurrency(string reason, long amount)
        {
            if (OnReceivedDeleteCurrencyCallback != null)
            {
                foreach (var handler in OnReceivedDeleteCurrencyCallback.GetInvocationList())
                {
                    var typed = handler as OnReceivedDeleteCurrencyDelegate;
                    if (typed != null && typed(reason, amount))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Missing "loyalty" or "status" arrays are treated as empty rather than null.
        /// </summary>
        protected virtual void OnReceivedListRanges(ISFSObject obj)
        {
            gameClient.Player.UpdateRanges(SFSObjectWrapper<RangeInfo>.CreateFromArray(obj.GetArray("loyalty", new SFSArray())),
                SFSObjectWrapper<RangeInfo>.CreateFromArray(obj.GetArray("status", new SFSArray())));
        }

        /// <summary>
        /// Replaces the whole inventory with one built from this response.
        /// </summary>
        protected virtual void OnReceivedInventory(ISFSObject obj)
        {
            gameClient.PlayerInventory = new Inventory(obj);
        }

        protected virtual void OnReceivedOpenInventory(ISFSObject obj)
        {
        }

        /// <summary>
        /// Marked obsolete as an error, so any call to it fails to compile.
        /// </summary>
        [Obsolete("DEPRECATED! We now use the HTML5 store", true)]
        public void RequestPowerUpItems()
        {
        }

        protected virtual void OnReceivedItemsByEquipmentType(ISFSObject obj)
        {
        }

        /// <summary>
        /// Gifts takes the server's count. The gift controller is called on every pong, not only
        /// when the count changes. The project setting picks the standard or the custom gift check.
        /// </summary>
        public virtual void OnReceivedLobbyPong(int games, int players, int gifts)
        {
            if (gifts != Gifts)
            {
                Gifts = gifts;
            }

            
            if (!BaseSettings<ProjectSettings>.GetInstance().GameSettings.UseCustomGiftSystem)
            {
                GameController.GetInstance().GiftController.CheckForGifts(gifts);
            }
            else
            {
                GameController.GetInstance().GiftController.CheckForGiftsCustomSystem(gifts);
            }
        }

        /// <summary>
        /// Logs the list size, then each entry with its index, to the Unity console.
        /// </summary>
        public void DumpPlayerList()
        {
            Debug.Log("> Player List [" + PlayerList.Count + "]:\n\n");

            for (var i = 0; i < PlayerList.Count; i++)
            {
                Debug.Log("[" + i + "]:" + PlayerList[i]);
            }

            Debug.Log("-----------------------------\n\n");
        }

        /// <summary>
        /// Stores the error in the shared static fields without showing it.
        /// </summary>
        public static void SetFrontendErrorStatic(string errorMsg, int errorCode)
        {
            lastErrorCode = errorCode;
            lastErrorMsg = errorMsg;
        }

        /// <summary>
        /// Sets predefined parameters for the upcoming scene transition
        /// </summary>
        /// <param name="errorMsg">The error message</param>
        /// <param name="errorCode">The error code that will be set to the next scene</param>
        public void SetFrontendError(string errorMsg, int errorCode, bool logout = false, bool showNow = false)
        {
            PSLog.E(CommonLogCategories.Scene).Invoke(PSLog.Format("SetFrontendError: {0}", errorMsg));
            SetFrontendErrorStatic(errorMsg, errorCode);
            
            if (logout)
            {
                // This generic default logout will always check for existing frontend errors
                GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin, null);
            }
            else if (showNow)
            {
                CheckForFrontendError();
            }
        }

        /// <summary>
        /// If a message is pending, it fires FrontendErrorEvent, closes the loading popup and opens
        /// PopupError. Both fields are cleared inside the popup's init callback, not here. The
        /// method returns true whenever a message was pending.
        /// </summary>
        protected bool CheckForFrontendError()
        {
            if (!string.IsNullOrEmpty(lastErrorMsg))
            {
                PersistentEventManager<GlobalEventManager>.TriggerEvent(new FrontendErrorEvent(lastErrorMsg, lastErrorCode));

                PSLog.D(CommonLogCategories.Scene)
                    .Invoke(PSLog.Format("CheckForFrontendError: {0} [{1}]", lastErrorMsg, lastErrorCode));

                CloseLoading();
                OpenPopup<PopupError>(p =>
                {
                    p.SetText(lastErrorMsg);
                    p.SetFeedback(PopupError.FeedbackType.Error);
                    lastErrorMsg = string.Empty;
                    lastErrorCode = 0;
                });

                return true;
            }
            return false;
        }

        protected virtual void OnAdminMessage(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            // The admin text is shown as-is in a simple system popup.
            var msg = (string) evt.Params["message"];
            OpenPopup<PopupSystem>(p => p.Init(msg, PopupSystem.CustomType.SimpleMessage, null, false));
        }

        /// <summary>
        /// The joined room's IsGame flag decides whether the game hook or the lobby hook runs.
        /// </summary>
        protected virtual void OnReceivedRoomJoin(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            var room = (Sfs2X.Entities.Room) evt.Params["room"];
            if (room.IsGame)
            {
                OnRoomJoin();
            }
            else
            {
                OnLobbyJoin();
            }
        }

        protected virtual void OnRoomJoin()
        {
        }

        protected virtual void OnLobbyJoin()
        {
        }

        /// <summary>
        /// On a failed join, hides the loading popup and dim and asks Traveler to restore a
        /// consistent travel state.
        /// </summary>
        protected virtual void OnRoomJoinError(ServerCommand command)
        {
            var traveler = Traveler.Instance;

            traveler.HideLoadingPopup();
            traveler.HideLoadingDim();
            traveler.EnsureTravelState();
        }

        /// <summary>
        /// Keeps the whole command on the game client for later readers, after logging its dump.
        /// </summary>
        protected virtual void OnReceivedPlayerStatus(ServerCommand command)
        {
            var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
            PSLog.D(CommonLogCategories.Scene)
                .Invoke(PSLog.Format("player status: ", () => new object[] { parameters.GetDump(true) }));

            gameClient.CachedPlayerStatusCommand = command;
        }

        /// <summary>
        /// An empty "f" array makes the client request the lobby users instead. Otherwise the
        /// friends come from this payload.
        /// </summary>
        private void OnReceivedListFriends(ServerCommand command)
        {
            var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
            var list = parameters.GetSFSArray("f");
            if (list.Count <= 0)
            {
                gameClient.RequestLobbyUsers();
            }
            else
            {
                gameClient.Player.AddFriends(parameters);
            }
        }

        public void OnReceivedNewListFriends(List<FriendExtract> friends)
        {
            // With no friends and a friend list widget present, the empty label is shown and
            // nothing else happens; with no widget, a null list returns and an empty one still
            // runs the code below.
            if (friends == null || friends.Count <= 0)
            {
                if (GameClient.Instance.FriendListWidget())
                {
                    FriendListManager.Instance.WidgetFriendList.SetActiveFriendsLabel(true);
                    return;
                }
                if (friends == null)
                {
                    return;
                }
            }
            gameClient.Player.AddFriends(friends);

            if (gameClient.FriendsConnected == null)
            {
                gameClient.FriendsConnected = new Dictionary<long, bool>();
            }

            // A friend is marked connected only if they are on a server, are not the local user,
            // and report a video game whose id differs from this client's. Friends with no video
            // game are never marked.
            for (int i = 0; i < friends.Count; i++)
            {
                bool sameUser = friends[i].Relationship.Friend.Id == gameClient.Player.UserVariables.TalsavikId;
                bool otherGame = friends[i].VideoGame != null && friends[i].VideoGame.Id != gameClient.IdVideoGame;
                if (friends[i].Server != null && !sameUser)
                {
                    if(otherGame)
                        gameClient.FriendsConnected[friends[i].Relationship.Friend.Id] = true;
                }
            }
            // Hides the no-friends label if it is showing, now that the list has been filled.
            if (FriendListManager.Instance.WidgetFriendList)
            {
                // this sometimes gets destroyed after leaving
                FriendListManager.Instance.WidgetFriendList.NoFriendsLabel.Map((obj) =>
                {
                    if (obj.IsActive())
                    {
                        FriendListManager.Instance.WidgetFriendList.SetActiveFriendsLabel(false);
                    }
                });
                
            }
        }

        /// <summary>
        /// Does nothing when the friends feature is off. A missing idUser defaults to -1, so it is
        /// skipped, like any id that is not positive.
        /// </summary>
        private void OnFriendUpdate(ServerCommand command, bool online)
        {
            if (gameClient.FeaturesFriends())
            {
                var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;

                var idUser = parameters.GetLong("idUser", -1);
                if (idUser > 0)
                {
                    FriendListManager.Instance.RequestFriendInfo(idUser, online);
                }
            }
        }


        /// <summary>
        /// Returns early if any link in the friend or player chain is null. The local user and
        /// friends in this same game are ignored. Otherwise the friend is removed from
        /// FriendsConnected and every matching entry in the player's friend list is marked offline.
        /// </summary>
        public void OnFriendOffline(FriendExtract friend)
        {
            if (friend == null || friend.Relationship == null || friend.Relationship.Friend == null
                || friend.VideoGame == null || gameClient ==null || gameClient.Player == null || gameClient.Player.UserVariables == null)
            {
                return;
            }
            bool sameUser = friend.Relationship.Friend.Id == gameClient.Player.UserVariables.TalsavikId;
            bool otherGame = friend.VideoGame.Id != gameClient.IdVideoGame;
            if (sameUser || !otherGame)
            {
                return;
            }
            long id = friend.Relationship.Friend.Id;
            gameClient.FriendsConnected.Remove(id);
            for (int i = 0; i < gameClient.Player.Friends.Count; i++)
            {
                Friend tFriend = gameClient.Player.Friends[i];
                if (tFriend != null && tFriend.TalsavikId == id)
                {
                    tFriend.Online = false;
                }
            }
        }

        /// <summary>
        /// Skips friends with no server and the local user. Nothing else happens until the player's
        /// friend list has entries.
        /// </summary>
        public void OnReceivedNewFriend(FriendExtract friend)
        {
            bool sameUser = friend.Relationship.Friend.Id == gameClient.Player.UserVariables.TalsavikId;
            if (friend.Server == null || sameUser)
            {
                return;
            }
            
            if (gameClient.FriendsConnected == null)
            {
                gameClient.FriendsConnected = new Dictionary<long, bool>();
            }

            if (gameClient.Player.Friends.Count > 0)
            {
                gameClient.Player.UpdateFriend(friend);
                // With the default IsOnlineFriend, this is always true here, because friends with
                // no server already returned above.
                bool online = IsOnlineFriend(friend);
                var user = friend.Relationship.Friend;
                long id = user.Id;
                // The nickname is used, with the real name as the fallback when it is null.
                string name = user.Nickname != null ? user.Nickname : user.RealName;
                bool connected = false;
                // A friend not seen before is added and counts as newly connected. A known friend
                // who is offline is removed. A known friend who is online is left as is and gets
                // no toast.
                bool exists = gameClient.FriendsConnected.ContainsKey(id);
                if (!exists)
                {
                    gameClient.FriendsConnected.Add(id, online);
                    connected = true;
                }
                else if (!online)
                {
                    if (exists)
                    {
                        gameClient.FriendsConnected.Remove(id);
                    }
                }

                if (online)
                {
                    // A toast appears only for a newly connected online friend, and only when the
                    // connection toast feature is on.
                    if (connected && gameClient.FeaturesFriendsConnectionToasts())
                    {
                        var friendToastData = new Widgets.Toasts.FriendToastData(id, name);
                        ToastManager.Instance.AddNewToastData(friendToastData);
                    }
                }

            }
        }

        /// <summary>
        /// Follows the same rules as OnReceivedNewFriend, but reads the data from the command. A
        /// missing "id" defaults to -1. A newly connected online friend always gets a toast, with
        /// no feature check.
        /// </summary>
        private void OnReceivedUpdateFriends(ServerCommand command)
        {
            if (gameClient.FriendsConnected == null)
            {
                gameClient.FriendsConnected = new Dictionary<long, bool>();
            }

            var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;

            if (gameClient.Player.Friends.Count > 0)
            {
                gameClient.Player.UpdateFriend(parameters);
                bool online = parameters.GetBool("online", false);
                long id = parameters.GetLong("id", -1L);
                string nick = parameters.GetUtfString("nickname");
                bool connected = false;
                if (!gameClient.FriendsConnected.ContainsKey(id))
                {
                    gameClient.FriendsConnected.Add(id, online);
                    connected = true;
                }
                else if (!online)
                {
                    if (gameClient.FriendsConnected.ContainsKey(id))
                    {
                        gameClient.FriendsConnected.Remove(id);
                    }
                }

                if (online)
                {
                    if (connected)
                    {
                        var friendToastData = new Widgets.Toasts.FriendToastData(id, nick);
                        ToastManager.Instance.AddNewToastData(friendToastData);
                    }
                }

            }
        }


        /// <summary>
        /// By default, a friend counts as online when they have a server assigned. Subclasses can
        /// change that rule.
        /// </summary>
        protected virtual bool IsOnlineFriend(FriendExtract friend)
        {
            bool result = friend.Server != null;
            return result;
        }

        private void OnReceivedLobbyUsers(ServerCommand command)
        {
            var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
            var ud = parameters.GetSFSArray("ud");
            gameClient.Player.AddFriends(ud);
        }

        /// <summary>
        /// MonoBehaviour.Invoke looks up the method by its name string. Renaming OpenPopupLevelUp
        /// would silently stop the popup, with no compile error.
        /// </summary>
        protected virtual void OnReceivedLevelUp(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            var parms = (SFSObject) evt.Params["params"];
            paramsLevelUp = parms;
            Invoke("OpenPopupLevelUp", 2f);
        }

        protected virtual void OnReceivedPayment(ISFSObject obj)
        {
        }

        /// <summary>
        /// Any level-up popup already open is closed first, so the new one shows the latest params.
        /// </summary>
        protected virtual void OpenPopupLevelUp()
        {
            ClosePopup<PopupLevelUp>();
            OpenPopup<PopupLevelUp>(p => p.InitPopup(paramsLevelUp, gameClient.Player.Friends));
        }

        private void OnReceivedProfile(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            var parms = (SFSObject) evt.Params["params"];

            // A "cacheInfo" zone carries stats in "g" as [played, won]. For example, [40, 12] sets
            // GamesPlayed to 40 and GamesWon to 12. Arrays shorter than two entries are ignored.
            if (parms.GetString("zone", string.Empty).Equals("cacheInfo"))
            {
                var games = parms.GetIntArray("g", new int[]{});
                if (games != null && games.Length > 1)
                {
                    GamesPlayed = games[0];
                    GamesWon = games[1];
                }
            }
            else
            {
                // Any other zone opens the profile popup. The one exception is when
                // RookieHideButtons is set and the room is a rookie room.
                bool rookieHideButtons = TaldaRio.Settings.DefaultGameServerSettings.Options.RookieHideButtons;
                if (rookieHideButtons)
                {
                    if (!gameClient.GetRoomRookie())
                    {
                        OpenPopupUnique<PopupUserProfile>(p => p.InitPopup(parms));
                    }
                }
                else
                {
                    OpenPopupUnique<PopupUserProfile>(p => p.InitPopup(parms));
                }
            }
        }

        public virtual void RequestCurrencyPacks(CurrencyType currency)
        {
            // The server response is passed to OpenOrRefreshStore. The response's type decides
            // which overload runs.
            Singleton<PacksManager, SingletonNoFeatures>.Instance.RequestPacks(currency, response =>
            {
                var packs = response.CurrencyPacks;
                OpenOrRefreshStore(response);
            });
        }

        protected virtual void OnReceivedCurrencyPacks(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            var parameters = evt.Params["params"] as SFSObject;

            // Payloads that carry a "zone" key are left for other handlers. Only zone-less ones
            // reach the store.
            if (!parameters.ContainsKey("zone"))
            {
                OpenOrRefreshStore(parameters);
            }
        }

        public virtual void CheckChests()
        {
        }

        /// <summary>
        /// In the base class this overload has no effect. Subclasses override it.
        /// </summary>
        public virtual void OpenOrRefreshStore(StorePack pack)
        {
            if (PopupStore.CurrentStore != null)
            {
            }
        }

        /// <summary>
        /// Refreshes the open store in place, or opens a single store popup if none is showing.
        /// </summary>
        public void OpenOrRefreshStore(ISFSObject parameters)
        {
            if (PopupStore.CurrentStore != null)
            {
                PopupStore.CurrentStore.Refresh(parameters);
            }
            else
            {
                OpenPopupUnique<PopupStore>(p => p.Init(parameters));
            }
        }

        /// <summary>
        /// Once the user variables exist, it requests the friends list, the quiz, the ranges, the
        /// server time and the campaigns.
        /// </summary>
        private void OnUserVariablesInitialized(ServerCommand command)
        {
            gameClient.RequestLobbyListFriends();
            gameClient.RequestMiniGameQuiz();
            gameClient.RequestRanges();
            gameClient.RequestTimeServer();
            gameClient.RequestCampaignList();
        }

        protected virtual void OnReceivedLobbyUserVariables(ServerCommand command)
        {
            gameClient.RequestDeepLinkPromo();
            gameClient.PutDeepLinkFriendLink();
         }
        
        protected virtual void OnReceivedLobbyOG(ServerCommand command)
        {
            var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
            PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format(": Received lobby.og : ", () => new object[] { parameters.GetDump() }));

            // Only the "POST" method is handled. Payloads with no method, or any other method, are
            // ignored.
            if (!parameters.ContainsKey("method")) return;

            var method = parameters.GetUtfString("method");

            switch (method)
            {
                case "POST":

                    if (!parameters.ContainsKey("action") || !parameters.ContainsKey("params")) return;

                    var action = parameters.GetUtfString("action");
                    // "params" is a flat array of alternating keys and values. For example,
                    // ["a","1","b","2"] becomes {a:"1", b:"2"}. The array must have an even
                    // length, and a repeated key keeps its last value.
                    var qParams = parameters.GetUtfStringArray("params");
                    var openGraphParams = new Dictionary<string, string>(qParams.Length);
                    for (var i = 0; i < qParams.Length; i += 2)
                    {
                        openGraphParams[qParams.GetValue(i) as string] = qParams.GetValue(i + 1) as string;
                    }

                    // When the server sends no version, -1 is passed on.
                    var graphApiVersion = parameters.GetFloat("graphApiVersion", -1f);
                    FacebookSDK.FacebookController.PostOpenGraphStory(action, openGraphParams, graphApiVersion);

                    break;
            }
        }

        protected virtual void OnReceivedAchievement(ServerCommand command)
        {
            var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
            var achievement = SFSObjectWrapper<AchievementSimple>.CreateOrNull(parameters);

            // Every achievement is queued as a toast. Only type A achievements with a Facebook URL
            // are also posted to Facebook.
            ToastManager.Instance.AddNewToastData(achievement);

            if (achievement.IsTypeA() && achievement.HasFacebookUrl)
            {
                FacebookSDK.FacebookController.PostAchievement(achievement.FacebookUrl);
            }
        }

        protected virtual void OnReceivedAchievedAchievements(ServerCommand command) 
        {

        }

        public bool CanShowCampaign(CampaignZone campaignZone)
        {
            return CanShowCampaign((int)campaignZone);
        }

        protected static List<ISFSObject> campaignList;
        protected int lastCampaignZoneFail = -1;
        /// <summary>
        /// Checks the legacy campaign list only while the V2 campaign feature is off. The first
        /// campaign whose "a"."ts" matches the zone decides the result. It needs a start "di" no
        /// later than server time, "z" equal to 0, and "pk" absent or with at most one entry. For
        /// example, ts 1, di 1000, server time 2000, z 0 and one popup gives true. A missing "ts"
        /// reads as 255, which matches no zone.
        /// </summary>
        public bool CanShowCampaign(int campaignZone)
        {
            if (!CampaignManager.GameFeaturesV2Campaigns && campaignList != null && campaignList.Count > 0)
            {
                for (var i = 0; i < campaignList.Count; ++i)
                {
                    ISFSObject campaign = campaignList[i];
                    var attributes = campaign.GetObject("a", null);

                    var campaignZoneAux = attributes.GetByte("ts", byte.MaxValue);

                    if (campaignZoneAux == campaignZone)
                    {
                        var pending = attributes.GetByte("z", byte.MaxValue);
                        var date = campaign.GetLong("di", 0L);
                        var popups = campaign.GetArray("pk", null);

                        return date <= gameClient.ServerTime && pending == 0 && (popups == null || popups.Size() <= 1);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Subclasses set this while a campaign is shown. Outside code reads it through
        /// IsShowingCampaign.
        /// </summary>
        protected bool showingCampaign;

        public bool IsShowingCampaign
        {
            get { return showingCampaign; }
        }

        protected virtual void OnReceivedGifts(ServerCommand command)
        {
            var parameters = (SFSObject)command.SmartFoxEvent.Params["params"];
            var lastUpdate = parameters.GetLong("t", -1);

            // A missing "gifts" array is passed on as empty. A missing "t" is passed as -1.
            var gifts = parameters.GetArray("gifts", null) ?? new SFSArray();
            
            GameController.GetInstance().GiftController.HandlePendingGifts(lastUpdate, SFSObjectWrapper<Gift>.CreateFromArray(gifts));
        }

        public virtual void OnGiftsReceived(List<Gift> pendingGifts)
        {
        }

        public virtual void OnQuizzUpdated()
        {
        }

        protected virtual void OnReceivedError(ServerCommand command)
        {
            var parameters = command.SmartFoxEvent.Params["params"] as SFSObject;

            var msgID = parameters.GetInt("idMessage", -1);
            // Ids 2, 27 and 15 get a warning popup whose type is the id. Any other non-negative id
            // except 999 gets the generic error message for that key. Id 999, or a missing id
            // (-1), shows nothing.
            if (msgID == 2 || msgID == 27 || msgID == 15)
            {
                OpenPopup<PopupSystem>(p => p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.ErrorMessage.{0}".Fmt(msgID)), type: msgID, adviceType: PopupSystem.AdviceType.Warning));
            }
            else if (msgID>=0 && msgID != 999)
            {
                ShowErrorMessage("PopupSystem.ErrorMessage.{0}".Fmt(msgID));
            }
            // Runs for every error, so a loading state left open by a failed request is always
            // cleared.
            var traveler = Traveler.Instance;
            traveler.HideLoadingPopup();
            traveler.HideLoadingDim();
            traveler.EnsureTravelState();
        }

        /// <summary>
        /// For each changed name that still resolves to a variable on the user,
        /// OnUserChangedVariable is called. A null user or null change list is ignored.
        /// </summary>
        protected virtual void OnUserVariablesUpdate(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            var user = (Sfs2X.Entities.SFSUser)evt.Params["user"];
            var changedVars = evt.Params["changedVars"] as List<string>;

            if (user != null && changedVars != null)
            {
                foreach (var varName in changedVars)
                {
                    var v = user.GetVariable(varName);
                    if (v != null)
                    {
                        OnUserChangedVariable(v, varName);
                    }
                }
            }
        }

        protected virtual void OnUserChangedVariable(UserVariable var, string varName)
        {
        }

        /// <summary>
        /// Works the same way as OnUserVariablesUpdate, but for room variables, and calls
        /// OnRoomChangedVariable.
        /// </summary>
        protected virtual void OnRoomVariablesUpdate(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            var room = (Sfs2X.Entities.SFSRoom)evt.Params["room"];
            var changedVars = evt.Params["changedVars"] as List<string>;

            if (room != null && changedVars != null)
            {
                foreach (var varName in changedVars)
                {
                    var v = room.GetVariable(varName);
                    if (v != null)
                    {
                        OnRoomChangedVariable(v, varName);
                    }
                }
            }
        }

        protected virtual void OnRoomChangedVariable(RoomVariable var, string varName)
        {
        }

        /// <summary>
        /// Called at travel start. It clears the server listeners on the next update, drops every
        /// input processor, and stores this scene's type on GameController.
        /// </summary>
        public void PreTravelToScene()
        {
            ClearListenersOnNextTick = true;
            globalInputProcessors.Clear();
            GameController.Instance.PreviousSceneType = GetSceneType(); // save our parent scene, since there is no IsType option
        }

        /// <summary>
        /// Builds the default travel config with an optional loading message. TravelToScene routes
        /// through here, so subclasses can override the travel.
        /// </summary>
        public virtual void FinishTravelToScene(string sceneName, string loadingMessage = null, params object[] messageArgs)
        {
            Traveler.TravelToScene(Traveler.TravelConfig.Default(sceneName, null, true).SetMessage(loadingMessage, messageArgs));
        }

        public void TravelToScene(string sceneName, string loadingMessage = null, params object[] messageArgs)
        {
            FinishTravelToScene(sceneName, loadingMessage, messageArgs);
        }

        /// <summary>
        /// Re-enters the active Unity scene through the current scene's TravelToScene. With no
        /// controller or no current scene, it goes back to the entry scene.
        /// </summary>
        public static void ReloadScene()
        {
            if (GameController.Instance != null && GameController.Instance.CurrentScene != null)
            {
                GameController.Instance.CurrentScene.TravelToScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
            else
            {
                BackToEntry();
            }
        }

        public static void BackToEntry()
        {
            Traveler.TravelToScene(Traveler.TravelConfig.Default(BaseSettings<ProjectSettings>.GetInstance().SceneSettings.EntryScene.Name));
        }

        public static void BackToLogin()
        {
            Traveler.TravelToScene(Traveler.TravelConfig.Default(BaseSettings<ProjectSettings>.GetInstance().SceneSettings.LoginScene.Name));
        }

        public void CheckFacebookLoginOrError(Action callback, string path = "facebook.loginreminder", string localKey = "PopupSystem.FacebookLoginReminder")
        {
            FacebookSDK.FacebookController.EnsureLoggedIn(callback, path, localKey);
        }

        /// <summary>
        /// Any exception while reading the response unmutes notifications and logs the payload
        /// dump, or "No params" if the cast had not happened yet. A null status throws in Equals
        /// and takes that path.
        /// </summary>
        protected virtual void OnReceivedCampaignGrantFastPromo(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            SFSObject parameters = null;
            try
            {
                parameters = (SFSObject) evt.Params["params"];
                var status = parameters.GetUtfString("status");
                var benefits = SFSObjectWrapper<Benefit>.CreateFromArray(parameters.GetArray("benefits",new SFSArray()));

                // On an OK status with benefits, the game-specific promo popup is used when one
                // exists, otherwise the common one. Any other status shows a message localized
                // from "PopupPSPromo.Status." plus the status.
                if (status.Equals("OK") && benefits != null && benefits.Count > 0)
                {
                    var popupPromoTypeName = typeof (PopupPromo).Name;
                    if (Redirector.PopupGameExists(popupPromoTypeName))
                    {
                        OpenPopupUniqueGame<PopupPromo>(p => p.Init(benefits), null, null, popupPromoTypeName);
                    }
                    else
                    {
                        OpenPopup<PopupPromo>(p => p.Init(benefits));
                    }
                }
                else
                {
                    ShowMessage(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupPSPromo.Status." + status), Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.PSPromoTitle"));
                }
            }
            catch (Exception e)
            {
                GameController.Instance.UnMuteNotifications();
                var paramStr = "No params";
                if (parameters != null)
                {
                    paramStr = parameters.GetDump();
                }
                PSLog.E(CommonLogCategories.Campaigns).Invoke(PSLog.Format("Failed to read promo from server.\n Response: {0}\n Error: {1}", () => new object[] {paramStr, e.ToString()}));
            }
        }
        public virtual void OnPlayNowRequest()
        {
            // With localized rooms or game modes, a choice saved in PlayerPrefs is reused
            // directly, and only with no saved choice does the chooser popup open. Without those
            // features, the plain request is sent.
            if (gameClient.FeaturesLocalizedRooms() || gameClient.FeaturesGameModes())
            {
                if (PlayerPrefs.HasKey("lobby.playnow.remember"))
                {
                    gameClient.RequestPlayNow(PlayerPrefs.GetString("lobby.playnow.remember"));
                }
                else
                {
                    OpenPopup<PopupPlayNow>(p => p.Init());
                }
            }
            else
            {
                gameClient.RequestPlayNow();
            }
        }

        public void OpenInbox()
        {
            // Only lobby and game scenes open the inbox. Closing it first means a fresh instance
            // is always built.
            if (IsLobby || IsGame)
            {
                ClosePopup<PopupInbox>();
                OpenPopup<PopupInbox>();
            }
        }

        public void RequestTournamentData()
        {
            // Cleared before both requests, so it reflects only the answers to this round.
            HasTournamentNext = false;
            gameClient.RequestTournamentNext();
            gameClient.RequestTournamentInfo();
        }

        public void RequestTournamentNext()
        {
            // The subscription is made before the request is sent, so the reply cannot arrive
            // unheard. The handler unsubscribes itself first, so it runs only once.
            SubscribeToServerEvent("tournament.next", (e) =>
            {
                UnsubscribeToServerEvent("tournament.next");
                var parameters = (SFSObject)e.SmartFoxEvent.Params["params"];

                var tournament = parameters.GetSFSObject("tournament");

                // The tournament popup opens only when none is open yet, so a late answer does not
                // open a second one.
                if (tournament == null || IsPopupOpen<TaldaRio.Tournaments.PopupTournamentInfo>())
                {
                    PSLog.L(CommonLogCategories.CoreTournaments).Invoke(PSLog.Format("RequestTournamentNext arrived but no tournament available or popup already open."));
                    return;
                }

                var joined = parameters.GetBool("joined");
                var playing = parameters.GetBool("playing");
                var winner = parameters.GetBool("winner");
                var free = parameters.GetBool("free");

                Tournaments.Tournament activeTournament = new TaldaRio.Tournaments.Tournament(tournament);

                OpenPopup<TaldaRio.Tournaments.PopupTournamentInfo>(popup => popup.Init(activeTournament,
                    joined, playing, winner, free, GameClient.GetTournamentNextRound(activeTournament)));
            });

            gameClient.RequestTournamentNext();
        }
        public void PlayCameraShake(float duration = 1f, float magnitude = 2f)
        {
            StartCoroutine(Shake(duration, magnitude));
        }

        /// <summary>
        /// Puts the main camera and all cached anchors back to their resting positions.
        /// </summary>
        public void StopCameraShake()
        {
            if (MainCamera != null)
            {
                MainCamera.transform.position = initialCameraPos;
                ResetSceneAnchorOffsets();
            }
            StopCoroutine(Shake(1f, 2f));
        }

        /// <summary>
        /// Returns a uniform random value in [-baseDamp, baseDamp]. A negative baseDamp gives the
        /// same range.
        /// </summary>
        private float GetRandDamp(float baseDamp)
        {
            return UnityEngine.Random.Range(-1f, 1f) * baseDamp;
        }

        private IEnumerator Shake(float duration = 1f, float magnitude = 2f)
        {
            // Resets any previous shake before caching the anchors, so the offsets stored are the
            // resting ones.
            StopCameraShake();

            CacheSceneAnchors();
            var elapsed = 0.0f;

            while (duration > elapsed)
            {
                // Unscaled time is used, so the shake keeps running while Time.timeScale is 0.
                elapsed += Time.unscaledDeltaTime;
                // For the first 75% of the duration the clamp is 0, so baseDamp is 1. Over the
                // last quarter it moves linearly toward 1 - magnitude. With magnitude 2, baseDamp
                // is 0 at 87.5% and -1 at the end.
                var baseDamp = 1f - Mathf.Clamp(4.0f * (elapsed / duration) - 3.0f, 0f, 1f) * magnitude;
                UnityEngine.Vector2 offset = new UnityEngine.Vector2(GetRandDamp(baseDamp), GetRandDamp(baseDamp));
                // The camera moves by minus the offset while the anchors move by plus the offset,
                // both from their cached resting values.
                UnityEngine.Camera.main.transform.position = initialCameraPos - (UnityEngine.Vector3) offset;
                IncrementSceneAnchorOffsets(offset);
                yield return null;
            }
            // On exit the camera and anchors go back to rest, so no offset is left behind.
            MainCamera.transform.position = initialCameraPos;
            ResetSceneAnchorOffsets();
        }

        /// <summary>
        /// Finds every camera anchor under this scene and records each one's pixel offset at the
        /// same index.
        /// </summary>
        protected virtual void CacheSceneAnchors()
        {
            sceneAnchors = GetAllChildrenWidgetRecursive<tk2dCameraAnchor>(gameObject);
            sceneAnchorOffsets = new List<UnityEngine.Vector2>(sceneAnchors.Count);
            foreach (var anchor in sceneAnchors)
            {
                sceneAnchorOffsets.Add(anchor.AnchorOffsetPixels);
            }
        }

        /// <summary>
        /// Does nothing until CacheSceneAnchors has run once.
        /// </summary>
        protected virtual void ResetSceneAnchorOffsets()
        {
            if (sceneAnchorOffsets != null && sceneAnchors != null)
            {
                for (var i = 0; i < sceneAnchors.Count; i++)
                {
                    sceneAnchors[i].AnchorOffsetPixels = sceneAnchorOffsets[i];
                }
            }
        }

        /// <summary>
        /// Each anchor's offset is set from its cached value plus the increment, not added to its
        /// current value, so offsets do not build up over frames.
        /// </summary>
        protected virtual void IncrementSceneAnchorOffsets(UnityEngine.Vector2 increment)
        {
            if (sceneAnchorOffsets != null && sceneAnchors != null)
            {
                for (var i = 0; i < sceneAnchors.Count; i++)
                {
                    sceneAnchors[i].AnchorOffsetPixels = sceneAnchorOffsets[i] + increment;
                }
            }
        }

        /// <summary>
        /// Acquires the shared camera freeze mutex, and UnfreezeCamera releases it. Both do nothing
        /// when the mutex is null, and OnDie resets it.
        /// </summary>
        public static void FreezeCam()
        {
            var mutex = SceneMutexes.CameraFreezeMutexStatic;
            if (mutex != null)
            {
                mutex.Acquire();
            }
        }

        public static void UnfreezeCamera()
        {
            var mutex = SceneMutexes.CameraFreezeMutexStatic;
            if (mutex != null)
            {
                mutex.Release();
            }
        }

        public void OnFreezeCamera()
        {
        }

        public void OnUnfreezeCamera()
        {
        }

        /// <summary>
        /// Forwards to the current scene's mutex acquire. It does nothing when no scene is current.
        /// </summary>
        public static void BlockInputStatic()
        {
            var scene = GameController.GetCurrentScene();
            if (scene)
            {
                scene.BlockInputMutex();
            }
        }

        public static void UnblockInputStatic()
        {
            var scene = GameController.GetCurrentScene();
            if (scene)
            {
                scene.UnblockInputMutex();
            }
        }

        /// <summary>
        /// Acquire and release should be paired. The input stays blocked while the mutex is not
        /// open, as IsInputBlocked reads it.
        /// </summary>
        public void BlockInputMutex()
        {
            SceneMutexes.BlockInputMutexStatic.Map((mutex) => { mutex.Acquire(); });
        }

        public void UnblockInputMutex()
        {
            SceneMutexes.BlockInputMutexStatic.Map((mutex) => { mutex.Release(); });
        }

        /// <summary>
        /// Forwards to the current scene's timed block. It does nothing when no scene is current.
        /// </summary>
        public static void BlockInputStatic(float seconds)
        {
            var scene = GameController.GetCurrentScene();
            if (scene)
            {
                scene.BlockInput(seconds);
            }
        }

        /// <summary>
        /// Negative durations are ignored. The deadline only moves later: at time 10, BlockInput(5)
        /// sets 15, and a following BlockInput(2) does not shorten it to 12.
        /// </summary>
        public void BlockInput(float seconds)
        {
            if (seconds >= 0)
            {
                var blockTime = Time.time + seconds;
                if (blockTime > this.blockTime)
                {
                    this.blockTime = blockTime;
                }
            }
        }

        /// <summary>
        /// The gate is passed by reference, so each handler can change it for the handlers after
        /// it.
        /// </summary>
        public delegate bool OnHandleThemeDelegate(ref MultiGate gate);

        /// <summary>
        /// Offers the gate to each subscriber in turn and returns true at the first one that
        /// handles it. It returns false when there are none.
        /// </summary>
        public virtual bool HandleTheme(ref MultiGate gate)
        {
            if (OnHandleTheme != null)
            {
                var invocation = OnHandleTheme.GetInvocationList();
                foreach (var handler in invocation)
                {
                    var typed = handler as OnHandleThemeDelegate;
                    if (typed != null && typed(ref gate))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public event OnHandleThemeDelegate OnHandleTheme;

        /// <summary>
        /// Releases the mini-game mutex, and HideMiniGame acquires it. The travel start and outro
        /// listeners pair these calls around each travel.
        /// </summary>
        public static void ShowMiniGame()
        {
            var mutex = SceneMutexes.MiniGameMutexStatic;
            if (mutex != null)
            {
                mutex.Release();
            }
        }

        public static void HideMiniGame()
        {
            var mutex = SceneMutexes.MiniGameMutexStatic;
            if (mutex != null)
            {
                mutex.Acquire();
            }
        }

        protected void GoToLobby()
        {
            var projectSettings = BaseSettings<ProjectSettings>.GetInstance();
            // Uses "LobbyScene" when the project settings give no lobby scene name.
            TravelToScene(String.IsNullOrEmpty(projectSettings.SceneSettings.LobbySceneName)
                ? "LobbyScene"
                : projectSettings.SceneSettings.LobbySceneName, "PopupLoading.connecting");
        }

        protected void GoToGame()
        {
            TravelToScene(GetGameSceneName(), "PopupLoading.connecting");
        }

        /// <summary>
        /// The scene name comes from the client's last game mode and is logged before it is
        /// returned.
        /// </summary>
        private string GetGameSceneName()
        {
            var name = gameClient.LastGameMode.GetGameSceneName();
            PSLog.L(CommonLogCategories.Traveler).Invoke(PSLog.Format("Loading game scene: {0}", name));
            return name;
        }

        public virtual void OnInventoryUpdated()
        {
        }

        public virtual void OpenPayTable()
        {
        }

        public virtual void OpenPlayerProfile(long senderID)
        {
            return;
        }

        public virtual void OpenVipRoulette(int itemdId)
        {
        }

        /// <summary>
        /// Shows the localized expired message under the localized expired title.
        /// </summary>
        public virtual void ShowExpiredMessage()
        {
            ShowMessage(Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupSystem.ExpiredMessage"), Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupSystem.ExpiredTitle"));
        }

        public virtual void ShowMissions()
        {
        }
    }
}
