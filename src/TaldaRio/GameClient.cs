/*
 * Keeps the single client-side SmartFox connection for the game and turns its callbacks into
 * ServerCommand objects. FixedUpdate pumps smartfox.ProcessEvents, so the private On* handlers run
 * there and append to serverCommands. On the next update, OnUpdate first applies staged listener
 * removals and additions. It then hands each queued command to the handlers registered under its
 * name, and a command stays queued until some listener exists for it. Outgoing traffic goes
 * through SendExtensionRequest, which queues requests while a pause cycle started by OnPause is in
 * progress; ReconnectOnPause, OnConnectionResume or OnLogin flush that queue. The class also
 * resolves the current game mode from Prefs, reads room variables of the last joined room, caches
 * player ids, and runs admin commands deferred from other callers.
 */
using TaldaRio.AdminCommands;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.IOC;
using TaldaRio.Jobs;
using static TaldaRio.UI.UITypes;
using TaldaRio.Settings;
using TaldaRio.Tournaments;
using TaldaRio.Guest;

using PriroVio;

using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Timers;

using Sfs2X;
using Sfs2X.Core;
using BaseEvent = Sfs2X.Core.BaseEvent;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

using TaldaRio.Connection;

/**
 * Game Client public interface base class.
 * Client-side programmers use this interface to access Client functions
 */
// ReSharper disable once CheckNamespace

namespace TaldaRio
{
    /// <summary>
    /// Persistent singleton registered in OnAwake as an update handler of GameController;
    /// HandleUpdate forwards to OnUpdate, which drains the server command queue and the deferred
    /// admin commands on each tick.
    /// </summary>
    public class GameClient : PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>, IUpdateHandler
    {
        public const string DEFAULT_LOADING_POPUP_NAME = "PopupLoading";
        public const string DEFAULT_LOGIN_PREFAB_NAME = "Prefabs/Scenes/LoginPrefab";
        public const string LOBBY_TUTORIAL_USER_INFO = "lobbyscene.tutorial.userinfo";
        public const string LOBBY_TUTORIAL_DAILY_BONUS = "lobbyscene.tutorial.dailybonus";
        public const string LOBBY_TUTORIAL_BOTTOM_BUTTONS = "lobbyscene.tutorial.bottom";
        public const string DEL_CURRENCY_TIPS = "tipsStewardess";
        public const int INVALID_GAME_MODE = -1;
        private const string GAME_MODES_PROPERTIES  = "gamemodes_properties";
        private const string GAME_MODES_PROP        = "gamemodes";
        private const string GAME_MODES_DEFAULT_INDEX_PROP = "defaultmode";
        private const string LAST_GAME_MODE_PROP    = "lastmode";
        public const string GAME_CHAT_LOCALE_PROP = "game.chat.locale";
        public const string BUDNLE_PROPERTIES       = "bundle_properties_v2";
        public const string BUNDLE_INITIAL_MASTER_BUNDLE_NAME = "initial";
        public const string ADMIN_MENU_PREF = "adminmenu.wasopen";
        /// <summary>
        /// Assigned only through OnInitialBundleDownloaded; stays null until the initial master
        /// bundle has been downloaded.
        /// </summary>
        public AssetBundleManager.MasterBundleConfig InitialMasterBundle = null;
        
        //hb gift reconnetion
        private Timer disconnectTimer;
        /// <summary>
        /// Action returned by SmartFoxUtils.ManagedSocketDisconnectAndReconnect when the pause
        /// timer dropped the socket. ReconnectOnPause invokes it to revive that socket; null means
        /// the socket was not dropped during the current pause.
        /// </summary>
        private Action managedReconnection;
        /// <summary>
        /// UTC instant at which DisconnectOnPause started the pause cycle. Both the timer callback
        /// and ReconnectOnPause compare the time elapsed since then with
        /// DefaultGameServerSettings.ReconnectAfterPauseMs.
        /// </summary>
        private DateTime pauseTimestamp;
        
        /// <summary>
        /// Particle prefabs are loaded lazily by the Load*Particles methods the first time
        /// OpenPopupCurrencyAdded needs them, and are reused afterwards.
        /// </summary>
        protected GameObject coinsParticles;
        protected GameObject creditsParticles;
        protected GameObject expParticles;
        
        /// <summary>
        /// Signature for OnFriendsInvited, which passes the number of friends invited.
        /// </summary>
        public delegate void FriendsInvited(int amount);

        public FriendsInvited OnFriendsInvited;
        /// <summary>
        /// Prefs key under which talsavikIdCache is persisted across sessions.
        /// </summary>
        private const string PLAYSAPCE_ID_CACHE_PREF = "game.players.cache";

        /// <summary>
        /// Persisted map from SmartFox player ids to Talsavik data. It uses keys "{playerId}.id",
        /// whose value is the id as a string, and "{playerId}.nick". OnAwake replaces it with the
        /// stored copy.
        /// </summary>
        private Hashtable talsavikIdCache = new Hashtable();

        public static bool EnableSFSLog;
        public Inventory PlayerInventory;
        public bool showTutorial;
        public long lastCampaignShowSeconds;
        public ISFSObject LastGameRoomVariables;
        /// <summary>
        /// Set when Reconnect is called while Traveler is travelling; ProcessPendingReconnect later
        /// runs the reconnect and clears it.
        /// </summary>
        private bool ReconnectPending;
        private NetAdminServer adminServer;
        private GameObject adminMenu;
        
        /// <summary>
        /// The selected mode id is persisted in Prefs under LAST_GAME_MODE_PROP. Any negative
        /// stored value, including INVALID_GAME_MODE, reads back as GetDefaultGameMode(). For
        /// example, a stored -1 yields the culture default and a stored 3 yields 3.
        /// </summary>
        public int CurrentGameModeId {
            get { 
                var lastMode = Prefs.Get<int>(LAST_GAME_MODE_PROP, -1);
                return lastMode < 0 ? GetDefaultGameMode() : lastMode; 
            }
            // The comparison uses the getter, so it sees the already resolved default. With
            // nothing stored and a default of 0, assigning 0 writes nothing and keeps the cache.
            // Assigning -1 in that state writes -1 and clears the cache.
            set {
                var lastMode = CurrentGameModeId;
                if(lastMode != value)
                {
                    // Dropping the cached GameMode makes the next LastGameMode read resolve again
                    // against the new id.
                    cachedLastGameMode = null;
                    Prefs.Set(LAST_GAME_MODE_PROP, value);
                }
            }
        }

        GameMode cachedLastGameMode = null;
        /// <summary>
        /// Resolves the GameMode for CurrentGameModeId once and caches it. If the stored id is not
        /// in GameModes, it falls back to the default id and persists that id. GameModes is null
        /// before OnInitialSetupFinished, so reads made earlier resolve to null.
        /// </summary>
        public GameMode LastGameMode
        {
            get
            {
                if (cachedLastGameMode == null)
                {
                    var lastId = CurrentGameModeId;
                    // The lookup is skipped when the id is the invalid marker or the mode list is
                    // not built yet.
                    var result = lastId == INVALID_GAME_MODE || GameModes == null ? null : GameModes.Find( m => m.Id.Equals(lastId));

                    // The stored id has no matching mode, so the default id is persisted and
                    // looked up instead.
                    if (result == null)
                    {
                        var defMode = GetDefaultGameMode();
                        CurrentGameModeId = defMode;
                        lastId = defMode;
                        result = GameModes == null ? null : GameModes.Find(m => m.Id.Equals(lastId));
                    }
                    // Writes back the id that actually resolved, so Prefs ends up matching the
                    // cached mode.
                    if(result!=null)
                    {
                        CurrentGameModeId = result.Id;
                    } else
                    {
                        // With no resolvable mode, -1 is stored. Because the getter maps negatives
                        // to the default, the next resolution starts again from the default id.
                        CurrentGameModeId = INVALID_GAME_MODE;
                    }
                    // A null result is stored as null, which leaves the cache empty, so every
                    // later read retries the resolution until a mode is found.
                    cachedLastGameMode = result;
                }
                return cachedLastGameMode;
            }
        }

        [HideInInspector]
        public int LastGames = 0;
        [HideInInspector]
        public int LastPLayers = 0;
        [HideInInspector]
        public bool PendingShowLeaveGameCampaign = false;

        [HideInInspector]
        private TalsavikConfiguration Configuration;
        [HideInInspector]
        private TalsavikCredentials Credentials;

        /// <summary>
        /// Parsed lazily from ProjectSettings.GetBundleVersion on the first GameVersionSV read.
        /// </summary>
        private SemVer gameVersionSV;
        
        /// <summary>
        /// ServerTime is advanced by the frame delta in UpdateTime, and AdjustedServerTime is
        /// recomputed from the client clock minus TimeOffset. Both are in milliseconds.
        /// </summary>
        public long ServerTime = 0;
        public long AdjustedServerTime = 0;
        /// <summary>
        /// Raw values are the server timestamp and the client receive time of the last
        /// lobby.timeserver response.
        /// </summary>
        public long RawServerTime = 0;
        public long RawClientTime = 0;
        /// <summary>
        /// Client time minus server time in milliseconds. If the response arrives at client time
        /// 10,000,500 carrying server time 10,000,000, TimeOffset is 500 and TimeOffsetSeconds is
        /// 0.5.
        /// </summary>
        public long TimeOffset = 0;
        public float TimeOffsetSeconds = 0;

        /// <summary>
        /// Seeded from ProjectSettings in OnAwake and replaced from the login "ro" array when it
        /// has at least four entries.
        /// </summary>
        public int MaxRounds = 0;
        public int MaxPointsRounds = 0;
        /// <summary>
        /// Taken from the login "rls" array when present; otherwise it stays at its previous value.
        /// </summary>
        public int[] LevelRanges;
        
        public System.Action OnPopupCurrencyAddedOpened;

        /// <summary>
        /// Null until OnInitialSetupFinished calls InitGameModes; after that it holds at least one
        /// mode, sorted by Id.
        /// </summary>
        public List<GameMode> GameModes { get; private set; }
        /// <summary>
        /// Filled by CacheItemsByEquipmentType from store.itemsByEquipmentType responses, with one
        /// list per equipment type; a newer response replaces the older list.
        /// </summary>
        public readonly Dictionary<string, List<Item>> ItemsByEquipmentType = new Dictionary<string, List<Item>>();
        /// <summary>
        /// Built by SetupSceneMutexes in OnAwake. Its ReconnectMutex defines IsReconnecting, and
        /// its CameraFreezeMutex drives the freeze hooks of the current scene.
        /// </summary>
        public SceneMutexes Mutexes { get; private set; }

        public IShouter Shouter { get; private set; }
        /// <summary>
        /// The cast throws InvalidCastException when a non-null Shouter is not a T; the other typed
        /// getters below behave the same way.
        /// </summary>
        public T GetShouter<T>() where T : IShouter { return (T)Shouter; }

        public IAnimationManager AnimManager { get; private set; }
        public T GetAnimManager<T>() where T : IAnimationManager { return (T)AnimManager; }

        public TaldaRio.Settings.ISettingsManager UserSettingsManager { get; private set; }
        public T GetUserSettingsManager<T>() where T : TaldaRio.Settings.ISettingsManager { return (T)UserSettingsManager; }
        public TaldaRio.Settings.IServerSettingsManager ServerSettingsManager { get; private set; }
        public T GetServerSettingsManager<T>() where T : TaldaRio.Settings.IServerSettingsManager { return (T)ServerSettingsManager; }

        public int InitialCoins = 0;
        /// <summary>
        /// Starts at 5000, is replaced by the project settings value in OnAwake, and is replaced
        /// again by the login "mc" value when the server sends it.
        /// </summary>
        public int MinCoinsGame = 5000;
        public bool FreePairsGame = false;
        public bool FreeFastGame = false;
        public bool FreePrivateGame = false;
        public bool LiveBased = false;
        public bool IsNewPlayer = false;
        public bool dailyBonusShowed = false;
        public bool dailyBonusOpen = false;
        /** PING/PONG interval in seconds */
        public readonly int PingPongInterval = 5;

        public string MinigameUid = "minislots";

        /// <summary>
        /// Connection endpoint values read from the configuration, returning an empty string or 0
        /// until SetConfiguration is called.
        /// </summary>
        public string Host { get { return this.Configuration == null ? string.Empty : this.Configuration.Host; } }
        public int Port { get { return this.Configuration == null ? 0 : this.Configuration.Port; } }
        public string Zone { get { return this.Configuration == null ? string.Empty : this.Configuration.Zone; } }
        public string TalsavikToken { get { return this.Credentials == null ? string.Empty : Credentials.TalsavikToken; } }
        /// <summary>
        /// Falls back to the string "0" when no credentials are set.
        /// </summary>
        private string AuthType { get { return this.Credentials == null ? "0" : Credentials.AuthType; } }
        Room currentClientRoom = null;
        /// <summary>
        /// The setter always copies the old room into PreviousClientRoom, even when the same room
        /// is assigned again. Assigning room A twice therefore leaves both properties pointing at
        /// A.
        /// </summary>
        public Room CurrentClientRoom {
            get { return currentClientRoom; }
            set {
                PreviousClientRoom = currentClientRoom;
                if (value != currentClientRoom)
                {
                    currentClientRoom = value;
                }
            }
        }

        public Room PreviousClientRoom { get; private set; }

        private string LoginUsername { get { return this.Credentials == null ? string.Empty : Credentials.Username; } }
        private string LoginPassword { get { return this.Credentials == null ? string.Empty : Credentials.Password; } }
        /// <summary>
        /// Without credentials, the user id and video game id are 0 and ShowPubli is false, while
        /// ShowRewards and ShowOfferwalls default to true.
        /// </summary>
        public long IdUser { get { return this.Credentials == null ? 0 : Credentials.IdUser; } }
        public int IdVideoGame { get { return this.Credentials == null ? 0 : Credentials.IdVideoGame; } }
        public bool ShowPubli { get { return this.Credentials == null ? false : Credentials.ShowPubli; } }
        public bool ShowRewards { get { return this.Credentials == null ? true : Credentials.ShowRewards; } }
        public bool ShowOfferwalls { get { return this.Credentials == null ? true : Credentials.ShowOfferwalls; } }

        /// <summary>
        /// True only when the singleton exists, the server-configured threshold version is zero or
        /// more, and this build's integer GameVersion is at or above it. A negative threshold turns
        /// it off.
        /// </summary>
        public static bool IsReviewMode {
            get {
                var reviewVersion = DefaultGameServerSettings.ReviewVersion;

                return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null &&
                       reviewVersion >= 0 &&
                       PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersion >= reviewVersion;
            }
        }

        /// <summary>
        /// Set to true only by OpenAdminMenu and to false only by CloseAdminMenu.
        /// </summary>
        private static bool enableAdminMenu = false;
        public static bool EnableAdminMenu {
            get {
                return enableAdminMenu;
            }
            // The setter never assigns the field itself; it delegates to OpenAdminMenu or
            // CloseAdminMenu. OpenAdminMenu does nothing for non-admin players, so setting true
            // for them leaves the property false.
            set {
                if (enableAdminMenu != value) {
                    if (value) {
                        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.OpenAdminMenu();
                    } else {
                        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.CloseAdminMenu();
                    }
                }
            }
        }

        public SemVer GameVersionSV {
            get {
                if (gameVersionSV == null)
                {
                    gameVersionSV = new SemVer(ProjectSettings.GetBundleVersion());
                }

                return gameVersionSV;
            }
        }
        /// <summary>
        /// Integer form of the bundle version. SendLogin sends it as "deviceGameVersion", and
        /// IsReviewMode compares it with the server threshold.
        /// </summary>
        public int GameVersion { get { return this.GameVersionSV.ToVersionInt(); } }
        public string GameVersionLabel { get { return this.GameVersionSV.ToString(); } }

        /// <summary>
        /// The chat group is treated as joined whenever a SmartFox user is logged in;
        /// NotifyRoomJoin and NotifyLobbyJoin switch the subscription on that basis.
        /// </summary>
        public bool ChatSubscribed { get { return IsLoggedIn; } }
        /// <summary>
        /// Stored inverted under the PlayerPrefs key "chatIsMuted", where 0 means enabled. A
        /// missing key reads as 0, so chat starts enabled.
        /// </summary>
        public bool IsChatEnabled
        {
            get
            {
                return PlayerPrefs.GetInt("chatIsMuted") == 0;
            }
            set
            {
                PlayerPrefs.SetInt("chatIsMuted", value ? 0 : 1);
            }
        }

        /// <summary>
        /// Cleared on every login and set by the first USER_VARIABLES_UPDATE for the player's own
        /// user. That first update also queues a synthetic "UserVariablesInitialized" command.
        /// </summary>
        private bool sfsUserVariablesInitialized;
        public bool UserVariablesInitialized { get { return this.sfsUserVariablesInitialized; } }

        public Player Player { get; private set; }

        /// <summary>
        /// Time.time of the last ping/pong, successful connection or resume. FixedUpdate compares
        /// it with the lag threshold.
        /// </summary>
        public float LastPingPongTime { get; private set; }
        
        public ServerCommand CachedPlayerStatusCommand { get; set; }
        
        /// <summary>
        /// Replaced with a fresh instance after a failed connection or a lost connection, so
        /// callers must not hold on to an old reference.
        /// </summary>
        protected SmartFox smartfox;
        /// <summary>
        /// Tracks the connection events this class has seen rather than the socket state. It gates
        /// the lag check in FixedUpdate and the pause disconnect.
        /// </summary>
        public bool IsTheoreticallyConnected { get; private set; }
        public bool IsHrcReconnecting { get { return smartfox != null && smartfox.SocketClient != null && smartfox.SocketClient.IsReconnecting; } }
        /// <summary>
        /// True from DisconnectOnPause until the resume, a login, a login error or a failed
        /// connection ends the cycle. While it is true, failed sends are queued and several
        /// connection events are not forwarded to listeners.
        /// </summary>
        public bool IsPausedInProgress { get; private set; }
        /// <summary>
        /// Last pause status reported by OnPause; OnConnectionLost uses it to know whether the app
        /// is back in the foreground.
        /// </summary>
        public bool IsPaused { get; private set; }
        public bool IsConnected { get { return smartfox != null && smartfox.IsConnected; } }
        public bool IsLoggedIn { get { return smartfox != null && smartfox.MySelf != null; } }
        public bool IsInRoom { get { return smartfox != null && smartfox.LastJoinedRoom != null; } }
        /// <summary>
        /// True while ReconnectMutex is closed. Reconnect acquires it, OnLogin releases it, and
        /// OnLogout resets it when the follow-up login cannot be sent.
        /// </summary>
        public bool IsReconnecting { get { return !Mutexes.ReconnectMutex.IsOpen; } }
        public SFSUser MySelf { get {
                return smartfox == null ? null : smartfox.MySelf as SFSUser;
            }
        }

        /// <summary>
        /// Commands waiting for dispatch. The SmartFox handlers and AddServerCommand append to it,
        /// and OnUpdate removes each command once its listeners have run.
        /// </summary>
        List<ServerCommand> serverCommands;
        /// <summary>
        /// Event name mapped to (owner, handler) pairs. The owner object is the key used by the
        /// UnregisterServerListener overloads.
        /// </summary>
        Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>> serverListeners;
        /// <summary>
        /// Staging area for registrations. New listeners land here and are merged into
        /// serverListeners at the start of the next OnUpdate, so registering from inside a handler
        /// never changes the lists being dispatched.
        /// </summary>
        Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>> serverListenersToBeAdded;
        /// <summary>
        /// Owners whose handlers are removed from serverListeners at the start of the next
        /// OnUpdate, before staged additions are merged.
        /// </summary>
        List<object> listenersToBeRemoved;       

        // Game specific
        // Override methods for custom behaviour

        public virtual Hashtable GameDefaultClientData() {
            return new Hashtable();
        }
        /**
         * Should return if this game has a Welcome Popup
         */       
        public virtual bool FeaturesWelcomePopup()
        {
            // Reads the server-side option, so the default can change without a client update.
            return DefaultGameServerSettings.Options.ShowWelcomePopup;
        }
        /**
         * Should return if the lobby scene has a lobby chat
         */
        protected virtual bool FeaturesLobbyChat() {
            return true;
        }
        /**
         * Should return if the lobby scene has the environment system prompt
         */
        public virtual bool LobbyHasEnvInfo() {
            return true;
        }
        /**
         * Should return if this game has localized rooms
         */
        public virtual bool FeaturesLocalizedRooms() {
            return false;
        }
        /**
         * Should return if this game has game modes
         */
        public virtual bool FeaturesGameModes() {
            return false;
        }
        /**
         * Should return if this game has a tutorial
         */
        protected virtual bool FeaturesTutorial() {
            return false;
        }
        /**
         * Should return if this game has a friend list
         */
        public virtual bool FeaturesFriends() {
            return true;
        }
        /**
         * Should return if this game has a friend widget in the bottom bar
         */
        public virtual bool FriendListWidget() {
            return true;
        }
        /**
         * Should return if this game has a mini game quiz
         */
        public virtual bool FeaturesMiniGameQuiz() {
            return true;
        }
        /**
         * Should return if the user is notified about friends connecting
         */
        public virtual bool FeaturesFriendsConnectionToasts() {
            // Follows FeaturesFriends unless a subclass overrides it.
            return FeaturesFriends();
        }

        /**
         * Should return if this game has a challenge button at the friends list
         */
        public virtual bool FeaturesChallengeButton() {
            return true;
        }

        /**
         * Should return if this game has a give card button on the friends list
         */
        public virtual bool FeaturesGiveCardButton() {
            return false;
        }

        /**
         * If the device is square or not
         */
        public virtual bool IsSquareDevice()
        {
            return false;
        }

        /**
        * Gets the prefab path/name of the loading popup depending on the game mode
        * Should be overriden
        */
        public virtual string GetLoadingPopupPath()
        {
            //Dependant on GameMode preferences
            if (LastGameMode != null)
            {
                // The candidate name is the PopupLoading type name followed by the title-cased
                // name of the last game mode; for a mode whose title-cased name is Classic this
                // gives PopupLoadingClassic.
                string dependantLP = typeof(PopupLoading).Name + LastGameMode.Name.ToTitleCase();

                // The mode-specific popup is used when it exists either as a game popup or as a
                // common popup; otherwise the default name is returned.
                if (Redirector.PopupGameExists(dependantLP) ||
                    Redirector.PopupExists(dependantLP)) { return dependantLP; }
            }

            //Default
            return DEFAULT_LOADING_POPUP_NAME;
        }

        protected virtual string GetPreferedRoomLocale()
        {
            // Default room locale is the active UI locale; GetNewRoomParams and RequestInvite send
            // it as "lang" when FeaturesLocalizedRooms is true.
            return Locales.Instance.LocaleCode;
        }

        /**
        * Request to give a card to some friends
        **/
        public virtual void RequestGiveCard(long[] userIDs)
        {
            // DO NOT REMOVE
            // Game must implement this
        }

        /**
        * Method that is called on each travel request
        * Whether the travel is scene change or bundle only
        * This is the last chance to modify the TravelConfig
        *
        * Typically, code here will set and get values in Prefs
        * So that behaviour between scenes is differentiated
        */
        public virtual Traveler.TravelConfig OnTravelToScene(Traveler.TravelConfig travelConfig)
        {
            // Bundles required by the target scene are added first, then the bundles configured
            // for the room named in the current "r" room variable.
            GameBundleHelper.AddBundlesFromSceneSettings(travelConfig);
            GameBundleHelper.AddBundlesFromRoomSettings(GetRoomName(), travelConfig);
            return travelConfig;
        }


        /**
        * Extension point to process custom commands
        * Automatically called during server communication
        **/
        public virtual void ProcessCommand(string command, Hashtable content, Hashtable data)
        {
            // Not used in this class, must be overriden
        }

        /// <summary>
        /// Wraps the configured modes as GameMode objects. If none are configured, a single mode
        /// built from an empty Hashtable is added so the list is not left empty. The list is sorted
        /// by ascending Id, so ids 3, 1, 2 become 1, 2, 3.
        /// </summary>
        protected virtual List<GameMode> InitGameModes()
        {
            var modes = SFSObjectWrapper<GameMode>.CreateFromArray(GameModesSettings.AvailableModes);

            if(modes.Count == 0)
            {
                modes.Add(SFSObjectWrapper<GameMode>.CreateOrNull(new Hashtable()));
            }
            modes.Sort((a,b) => a.Id.CompareTo(b.Id));
            return modes;
        }

        /// <summary>
        /// Returns the first mode with that Id, or null. GameModes must already be built by
        /// OnInitialSetupFinished; the same holds for the name overload below.
        /// </summary>
        public GameMode GetGameMode(int id)
        {
            return GameModes.Find(m => m.Id.Equals(id));
        }

        public GameMode GetGameMode(string modeName)
        {
            return GameModes.Find(m => m.Name.Equals(modeName));
        }

        /// <summary>
        /// Convert.ToInt32 takes the enum's underlying value, so an enum member defined as 2 looks
        /// up mode Id 2.
        /// </summary>
        public GameMode GetGameMode<EnumType>(EnumType id)
        {
            return GetGameMode(Convert.ToInt32(id));
        }

        public virtual string InitGameModeText(string modeText)
        {
            return modeText;
        }

        /// <summary>
        /// Returns defaultValue when no per-locale defaults are configured; otherwise it picks a
        /// value by locale through GetValueForCurrentCulture.
        /// </summary>
        public virtual int GetDefaultGameMode(int defaultValue = 0)
        {
            DefaultGameModeHash[] defaultModes = GameModesSettings.DefaultMode;
            if (defaultModes == null) return defaultValue;
            return GetValueForCurrentCulture(defaultModes, defaultValue);
        }

        /// <summary>
        /// Splits the configured defaults into entries whose test condition matches the player's
        /// user variables (strong) and the rest (loose). Each locale may appear at most once per
        /// group, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private int GetValueForCurrentCulture(DefaultGameModeHash[] defaultModes, int defaultValue)
        {
            Dictionary<string, int>  strongMatch = new Dictionary<string, int >();
            Dictionary<string, int> looseMatch = new Dictionary<string, int>();
            foreach (var locale in defaultModes)
            {
                if (locale.CheckTestAN(Player.UserVariables))
                {
                    strongMatch.Add(locale.Locale, locale.GameModeId);
                }
                else
                {
                    looseMatch.Add(locale.Locale, locale.GameModeId);
                }
            }
            // The strong match wins. If it has no value for the current culture, the loose match
            // is used, and if that has none either, defaultValue is returned.
            return Locales.GetCultureValue(strongMatch, Locales.GetCultureValue(looseMatch, defaultValue));
            
        }

        public EnumType GetDefaultGameMode<EnumType>(EnumType defaultValue)
        {
            // Round-trips through int, so the enum value is converted to its number, resolved, and
            // converted back with ToEnum.
            return GetDefaultGameMode(Convert.ToInt32(defaultValue)).ToEnum<EnumType>();
        }

        /// <summary>
        /// The order matters: mutexes exist before anything reads IsReconnecting, and the player id
        /// cache is loaded before lookups. Subsystems start next, then settings seed the round and
        /// coin values, and the Player exists before login data is written into it. The command
        /// lists are built before the first FixedUpdate can process SmartFox events.
        /// </summary>
        protected override void OnAwake() {
            base.OnAwake();

            Mutexes = SetupSceneMutexes();
            LoadTalsavikIdCache();

            StartupSubsystems();
            ProjectSettings settings = BaseSettings<ProjectSettings>.GetInstance();
            
             // These are only defaults; OnLogin overwrites them when the login data carries "ro"
             // or "mc".
             this.MaxRounds = settings.GameSettings.MaxRounds;
             this.MaxPointsRounds = settings.GameSettings.MaxPointsRounds;
             this.MinCoinsGame = settings.GameSettings.MinCoinsGame;

            // The Player is created once and survives later logins; its benefits event is unhooked
            // again in OnShutdown.
            if (this.Player == null) {
                this.Player = new Player();
                this.Player.OnBenefitsUpdated += OnPlayerBenefitsUpdated;
            }

            this.smartfox = CreateSmartFoxInstance();
            this.serverCommands = new List<ServerCommand>();
            this.serverListeners = new Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>>();
            this.serverListenersToBeAdded = new Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>>();
            this.listenersToBeRemoved = new List<object>();

            // SendLobbyPing first runs one second after Awake and then every 60 seconds; it checks
            // the connection itself, so calls made while offline send nothing.
            this.InvokeRepeating("SendLobbyPing", 1, 60);
            GameController.RegisterUpdateCallbackPriotity(this, false, true);
        }

        /// <summary>
        /// Wires the camera freeze mutex so that closing it freezes the current scene's camera and
        /// opening it unfreezes it; subclasses can extend the returned set.
        /// </summary>
        protected virtual SceneMutexes SetupSceneMutexes()
        {
            var ret = new SceneMutexes();
            ret.CameraFreezeMutex.OnOpen += OnUnfreezeCamera;
            ret.CameraFreezeMutex.OnClose += OnFreezeCamera;
            return ret;
        }

        /// <summary>
        /// Undoes the hooks made in OnAwake and RegisterServerCommands and closes the admin server
        /// before the singleton goes away.
        /// </summary>
        protected override void OnShutdown() {
            base.OnShutdown();
            StopAdminServer();

            if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null)
            {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted -= OnLoginCompleted;
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLogoutCompleted -= OnLogoutCompleted;
            }

            if (this.Player != null) {
                this.Player.OnBenefitsUpdated -= OnPlayerBenefitsUpdated;
            }

            GameController.UnregisterUpdateCallback(this);
        }

        /// <summary>
        /// May run more than once. UnregisterServerListener(this) queues the removal of this
        /// object's handlers already in serverListeners, and the next OnUpdate applies that removal
        /// before merging the handlers staged below, so only the new set remains.
        /// </summary>
        public override void RegisterServerCommands() {
            base.RegisterServerCommands();
            this.UnregisterServerListener(this);
            this.SubscribeToServerEvent("lobby.pong", OnReceivedLobbyPong);
            this.SubscribeToServerEvent("lobby.timeserver", OnReceivedTimeServer);
            this.SubscribeToServerExtension("lobby.benefits", OnReceivedLobbyBenefits);

            RegisterAdminCommand(AdminCommandType.KillConnection, AdminKillConnection);

            // The -= then += pairs keep a single subscription per event no matter how often
            // RegisterServerCommands runs.
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted -= OnLoginCompleted;
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted += OnLoginCompleted;

            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLogoutCompleted -= OnLogoutCompleted;
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLogoutCompleted += OnLogoutCompleted;
        }

        /// <summary>
        /// Runs after GameController finishes a login. It force-closes the admin menu without
        /// clearing its saved preference and allows the daily bonus popup again. It also marks the
        /// deep link as delivered, installs guest UI hooks for guest logins, and waits for the
        /// first complete settings sync.
        /// </summary>
        protected virtual void OnLoginCompleted()
        {
            CloseAdminMenu(true);
            dailyBonusShowed = false;

            // SendLogin adds the affiliate and match data only while SentToSFS is false, so
            // marking it here stops later logins from sending them again.
            if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentDeepLink != null)
            {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentDeepLink.SentToSFS = true;
            }

            if (IsGuest())
            {
                GuestUIControler.RegisterUIHooks();
            }

            //Settings have been loaded locally and synced with the remote databse
            GlobalEventManager.AddListener<SyncCompleteEvent>(UserSettingsSynced);
        }

        /// <summary>
        /// Reacts only to a CompleteSync from this client's own user settings manager; other states
        /// or managers leave the listener in place.
        /// </summary>
        void UserSettingsSynced(SyncCompleteEvent e)
        {
            if (e.State == SyncSettingsState.CompleteSync &&
                e.Manager == UserSettingsManager)
            {
                //Only get the missions once
                GlobalEventManager.RemoveListener<SyncCompleteEvent>(UserSettingsSynced);
                UserSettingsCompleteSync();
            }
        }

        protected virtual void UserSettingsCompleteSync()
        {
            RequestUserMissions();
        }

        /// <summary>
        /// Cancels any pending scheduled call first so only one timer exists. After each response,
        /// it schedules the next request five seconds after the current mission period ends. With
        /// 120 seconds remaining, the next request runs after 125 seconds; with no time remaining,
        /// nothing is scheduled.
        /// </summary>
        public void RequestUserMissions()
        {
            CancelInvoke("RequestUserMissions");
            MissionsManager.RequestMissions("DEFAULT", GetMissionsClientData(), (success) => {

                if(MissionsManager.GetRemainingTimeForNextPeriodInSeconds() > 0.0f)
                {
                    Invoke("RequestUserMissions", MissionsManager.GetRemainingTimeForNextPeriodInSeconds() + 5.0f);
                }
            });
        }

        public bool IsGuest()
        {
            return PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Guest;
        }

        /// <summary>
        /// Mirrors OnLoginCompleted: the admin menu is force-closed, the daily bonus flag is
        /// cleared and the guest hooks are removed.
        /// </summary>
        protected virtual void OnLogoutCompleted()
        {
            CloseAdminMenu(true);
            dailyBonusShowed = false;
            GuestUIControler.UnRegisterUIHooks();
        }

        /// <summary>
        /// Stores the user ("u") and room ("r") counts from the pong and passes them, together with
        /// the "cg" count, to the current scene's OnReceivedLobbyPong.
        /// </summary>
        protected virtual void OnReceivedLobbyPong(ServerCommand command)
        {
            BaseEvent evt = command.SmartFoxEvent;
            SFSObject parameters = (SFSObject) evt.Params["params"];
            this.LastPLayers = parameters.GetInt("u");
            this.LastGames = parameters.GetInt("r");
            
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map(cs => cs.OnReceivedLobbyPong(LastGames, LastPLayers, parameters.GetInt("cg")));
        }

        /// <summary>
        /// Evicts the player's avatar images from the download cache before applying the new
        /// benefits array; a missing "ben" array is treated as empty.
        /// </summary>
        protected virtual void OnReceivedLobbyBenefits(ISFSObject obj)
        {
            var benefitsArray = obj.GetArray("ben", new SFSArray());
            SearchAndRefreshAvatars();
            Player.UpdateBenefits(benefitsArray);
        }

        /// <summary>
        /// For each avatar type, it builds the player's avatar URL and removes the cache entry
        /// keyed by the SHA1 of that URL, so the next display downloads the image again.
        /// </summary>
        public void SearchAndRefreshAvatars()
        {
            foreach (AvatarRemoteSprite.AvatarType avatarType in Utils.GetValues<AvatarRemoteSprite.AvatarType>())
            {
                var avatarURL = AvatarRemoteSprite.GenerateResourceURL(Player.UserVariables.TalsavikId, avatarType);
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().DownloadController.ClearFromCache(avatarURL.GenerateSHA1());
            }
        }

        public virtual void OpenPopupLoginGuestAdvice(Action<bool> Callback = null)
        {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.WithAnyScene(scene => {
                scene.OpenPopupUnique<TaldaRio.Popups.Guest.PopupLoginGuestAdvice>(p => { p.Init(Callback); });
            });
        }

        /// <summary>
        /// Only the last gift in the list is considered. It is accepted through a dialog when the
        /// current scene is not a game, and it is skipped when its reason is a bingo tournament
        /// win. With three pending gifts, only the one at index 2 can open a dialog.
        /// </summary>
        public virtual void OnGiftsReceived(List<Gift> pendingGifts)
        {
            var scene = (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null ? PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene : null);

            if (scene && !scene.IsGame
                && pendingGifts.Count > 0 
                && pendingGifts[pendingGifts.Count-1].Reason != Gift.ReasonType.GIVE_BINGOTOURNAMENT_WINNER)
            {
                pendingGifts[pendingGifts.Count - 1].AcceptWithDialog();
            }
        }
        /// <summary>
        /// Recomputes the clock offset from a lobby.timeserver reply: ServerTime is reset to the
        /// server value, TimeOffset becomes the local receive time minus it, and UpdateTime
        /// refreshes AdjustedServerTime at once.
        /// </summary>
        protected virtual void OnReceivedTimeServer(ServerCommand command) {
            BaseEvent evt = command.SmartFoxEvent;
            SFSObject parameters = (SFSObject)evt.Params["params"];
            ServerTime = parameters.GetLong("t");
            RawServerTime = ServerTime;
            RawClientTime = command.ReceivedTime;
            TimeOffset = RawClientTime - ServerTime;
            TimeOffsetSeconds = (float)TimeOffset / 1000f;
            UpdateTime();

            if (Debug.isDebugBuild)
            {
                DumpServerTime();
            }
        }

        /// <summary>
        /// Shifts a millisecond span by the current offset; with TimeOffset 500 and timeSpan 2000
        /// the result is 2500.
        /// </summary>
        public long GetOffsetedTimeSpanInMiliSeconds(long timeSpan)
        {
            var total = TimeOffset + timeSpan;
            return total;
        }
        /// <summary>
        /// Adds the offset in seconds to timeSpan and rounds with Convert.ToInt32, which rounds to
        /// nearest with ties to even. With TimeOffset 500 and timeSpan 2 the sum 2.5 gives 2; with
        /// 1500 and 2 the sum 3.5 gives 4.
        /// </summary>
        public int GetOffsetedTimeSpanInSeconds(float timeSpan)
        {
            var total = Convert.ToInt32(TimeSpan.FromMilliseconds(TimeOffset).TotalSeconds + timeSpan);
            return total;
        }


        /// <summary>
        /// Collects the client, server, adjusted and raw times plus the offset into one text block
        /// for debug builds; the adjusted line recomputes the current time minus TimeOffset instead
        /// of reading AdjustedServerTime.
        /// </summary>
        public void DumpServerTime()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TIME");
            long now = TimeUtils.CurrentTimeMillis();
            sb.AppendFormat("\n - Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(now).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Get().ServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Adjusted Server Time: {0}",TimeUtils.DateTimeFromUnixTimestampMilliseconds(now - GameClient.Get().TimeOffset).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Raw Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Get().RawClientTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Raw Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Get().RawServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Offset secs: {0}", GameClient.Get().TimeOffsetSeconds);
        }

        /// <summary>
        /// Shortcut to the singleton instance used across the code base; it is null before the
        /// singleton exists.
        /// </summary>
        public static GameClient Get()
        {
            return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
        }

        /// <summary>
        /// RawServerTime starts at 0, so this already runs before the first sync. ServerTime grows
        /// by the frame delta in milliseconds; at 60 frames per second that is about 16 ms per
        /// call.
        /// </summary>
        private void UpdateTime()
        {
            if (RawServerTime >= 0)
            {
                ServerTime += (long)(Time.deltaTime * 1000);
                AdjustedServerTime = (TimeUtils.CurrentTimeMillis() - TimeOffset);
            }
                
        }

        /// <summary>
        /// Entry point called by GameController's update loop; all command dispatch happens inside
        /// OnUpdate.
        /// </summary>
        public void HandleUpdate()
        {
            this.OnUpdate();
        }
        public void HandleLateUpdate()
        {
            // Not Implemented
        }
        public virtual int GetUpdateOrder()
        {
            return int.MaxValue - 999; // We need to execute before the other GameClient order for the other structures to work
        }
        /// <summary>
        /// Dispatch pauses while the component or its GameObject is disabled.
        /// </summary>
        public virtual bool CanUpdate()
        {
            return this.isActiveAndEnabled;
        }

        /// <summary>
        /// Runs once per tick. It refreshes the clock, applies listener removals and then
        /// additions, dispatches the queued commands, and processes deferred admin commands.
        /// </summary>
        protected virtual void OnUpdate() {
            this.UpdateTime();
            // The lists are created in OnAwake; before that there is nothing to dispatch.
            if(this.serverCommands == null) {
                return;
            }

            // Removals are applied first, so an owner that unregistered and registered again in
            // the same frame keeps only its new handlers.
            this.RemoveServerCommandListeners();
            this.AddServerCommandListeners();

            // Check if any of the commands were added during the iteration => use a swap approach
            List<ServerCommand> swapList = new List<ServerCommand>(this.serverCommands.Count);

            // Iterates the live queue, which is why removals are collected in swapList and applied
            // after the loop; handlers append new commands through the SmartFox handlers only
            // during FixedUpdate, not here.
            foreach (var command in this.serverCommands) {

                // A command without a name can never match a listener, so it is logged and dropped
                // instead of staying queued.
                if (command.Name == null) {
                    swapList.Add(command);
                    PSLog.F(CommonLogCategories.Core, true).Invoke(PSLog.Format("Command with null name"));
                    continue;
                }

                // A command whose name has no registered listener stays in the queue and is
                // retried on later ticks until a listener for it appears.
                if (this.serverListeners.ContainsKey(command.Name)) {
                    List<KeyValuePair<object, Action<ServerCommand>>> listeners = this.serverListeners[command.Name];

                    // Entries whose owner key is null are purged before dispatch.
                    listeners.RemoveAll(l => l.Key == null);

                    if (listeners.Count > 0) {
                        foreach (var keyPair in listeners) {
                            // Each handler runs in its own try block, so an exception in one
                            // listener is logged and the remaining listeners still receive the
                            // command.
                            try {
                                keyPair.Value(command);
                            }
                            catch (Exception ex) {
                                PSLog.W(CommonLogCategories.Core, true).Invoke(PSLog.Format("Failed to execute event '{0}'\nError: {1}", command.Name, ex.ToString()));
                            }
                        }
                        // The command is removed only when at least one listener existed; if every
                        // listener was purged, it waits for new ones.
                        swapList.Add(command); // Mark for remove
                    }
                }
            }

            foreach (var command in swapList) {
                this.serverCommands.Remove(command);
            }

            // Admin commands queued through SendAdminCommand run on this same tick, after the
            // server commands.
            HandleAdminCommands();
        }

        /// <summary>
        /// Runs on Unity's fixed timestep. ProcessEvents invokes the SmartFox callbacks registered
        /// in AddEventListeners, so their commands are dispatched by the next OnUpdate.
        /// </summary>
        void FixedUpdate() {
            if (this.smartfox == null) {
                return;
            }

            this.smartfox.ProcessEvents();

            if(IsPausedInProgress)
            {
                // During a pause cycle the timestamp keeps moving, so the lag check does not count
                // the time spent in the background.
                LastPingPongTime = Time.time;
            }
            else if (this.IsTheoreticallyConnected &&
               this.smartfox.LagMonitor != null && this.smartfox.LagMonitor.IsRunning && Time.time - (this.LastPingPongTime) > (2f * Time.timeScale) + PingPongInterval * 2 * Time.timeScale) {
                // The lag limit is (2 + 2 × PingPongInterval) × timeScale seconds, which is 12
                // seconds at timeScale 1 with the 5-second interval. The connection-lost hint is
                // only raised when the server option allows it.
                if (DefaultGameServerSettings.Options.EnableLagDisconnect)
                {
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.HintConnectionLost();
                }

                // Resetting the timestamp means the hint fires at most once per lag window rather
                // than on every fixed step.
                LastPingPongTime = Time.time;
            }
        }

        /// <summary>
        /// Disconnects the socket on application quit, provided an instance exists.
        /// </summary>
        protected override void OnAppQuit() {
            base.OnAppQuit();
            if (this.smartfox != null) {
                this.smartfox.Disconnect();
            }
        }

        /// <summary>
        /// Registers a handler owned by this client; the public overload below lets other objects
        /// be the owner so they can unregister their own handlers.
        /// </summary>
        protected void SubscribeToServerEvent(string name, Action<ServerCommand> handler) {
            this.RegisterServerListener(this, name, handler);
        }

        public void SubscribeToServerEvent(object listener, string name, Action<ServerCommand> handler)
        {
            this.RegisterServerListener(listener, name, handler);
        }

        /// <summary>
        /// Wraps the handler so it receives the event's "params" entry as ISFSObject, or null when
        /// that entry has another type. The wrapper is a new delegate, so such handlers can only be
        /// removed by owner.
        /// </summary>
        protected void SubscribeToServerExtension(string name, Action<ISFSObject> handler) {
            RegisterServerListener(this, name, delegate (ServerCommand command) {
                handler(command.SmartFoxEvent.Params["params"] as ISFSObject);
            });
        }
        public void SubscribeToServerExtension(object listener, string name, Action<ISFSObject> handler)
        {
            RegisterServerListener(listener, name, delegate (ServerCommand command) {
                handler(command.SmartFoxEvent.Params["params"] as ISFSObject);
            });
        }
        /// <summary>
        /// Registration is staged in serverListenersToBeAdded and takes effect at the start of the
        /// next OnUpdate. Registering the same handler twice keeps both entries, and it is then
        /// called twice per command.
        /// </summary>
        public void RegisterServerListener(object listener, string eventName, Action<ServerCommand> handler) {
            if (!this.serverListenersToBeAdded.ContainsKey(eventName) || this.serverListenersToBeAdded[eventName] == null) {
                this.serverListenersToBeAdded[eventName] = new List<KeyValuePair<object, Action<ServerCommand>>>();
            }

            this.serverListenersToBeAdded[eventName].Add(new KeyValuePair<object, Action<ServerCommand>>(listener, handler));
        }
        /// <summary>
        /// Appends every staged pair to the live list for its event name and then empties the
        /// staging dictionary.
        /// </summary>
        private void AddServerCommandListeners() {
            if (serverListenersToBeAdded.Count > 0) {
                foreach (var kvp in serverListenersToBeAdded) {
                    if (!this.serverListeners.ContainsKey(kvp.Key) || this.serverListeners[kvp.Key] == null) {
                        this.serverListeners[kvp.Key] = new List<KeyValuePair<object, Action<ServerCommand>>>();
                    }
                    this.serverListeners[kvp.Key].AddRange(kvp.Value); // Adds every listener to be added for this event to the listener list
                }
                serverListenersToBeAdded.Clear();
            }
        }
        /// <summary>
        /// Deferred: the owner is recorded once, and all of its handlers disappear from
        /// serverListeners at the start of the next OnUpdate. Handlers still in the staging area
        /// are not affected.
        /// </summary>
        public void UnregisterServerListener(object listener) {
            this.listenersToBeRemoved.AddUnique(listener);
        }

        /// <summary>
        /// Rebuilds only the lists that contain an owner being removed. The keys are copied to an
        /// array first because assigning to a dictionary entry while enumerating its Keys would
        /// break the enumeration.
        /// </summary>
        private void RemoveServerCommandListeners() {
            if (listenersToBeRemoved.Count > 0) {
                // Clear for the specific unregister
                var keys = this.serverListeners.Keys.ToArray();
                foreach (var serverListenerKey in keys) {
                    var listeners = this.serverListeners[serverListenerKey];
                    if (listeners.Any(l => this.listenersToBeRemoved.Contains(l.Key))) {

                        serverListeners[serverListenerKey] = listeners.Where(l => !listenersToBeRemoved.Contains(l.Key)).ToList();
                    }
                }
                listenersToBeRemoved.Clear();
            }
        }

        /// <summary>
        /// Takes effect immediately and matches the event name case-insensitively. It assigns a new
        /// list, so a dispatch loop already iterating the old list finishes with it.
        /// </summary>
        public void UnregisterServerListener(object listener, string eventName) {
            var keys = this.serverListeners.Keys.ToArray();

            foreach (var serverListenerKey in keys) {
                if (serverListenerKey.Equals(eventName, StringComparison.OrdinalIgnoreCase)) {
                    this.serverListeners[serverListenerKey] = this.serverListeners[serverListenerKey].Where(l => l.Key != listener).ToList();
                }
            }
        }
        /// <summary>
        /// Removes only the pairs that have both this owner and this delegate, using delegate
        /// equality; other handlers of the same owner remain.
        /// </summary>
        public void UnregisterServerListener(object listener, string eventName, Action<ServerCommand> handler) {
            var keys = this.serverListeners.Keys.ToArray();
            foreach (var serverListenerKey in keys) {
                if (serverListenerKey.Equals(eventName, StringComparison.OrdinalIgnoreCase)) {
                    this.serverListeners[serverListenerKey] = this.serverListeners[serverListenerKey].Where(l => l.Key != listener || l.Value != handler).ToList();
                }
            }
        }
        #region PLAYER CACHE
        /// <summary>
        /// Cached SmartFox name and id of the logged-in user. ClearPlayerCache resets them on each
        /// login, and Connect resets the id as well.
        /// </summary>
        private string cachedPlayerName = string.Empty;
        private int cachedPlayerSmartfoxId = -1;

        /// <summary>
        /// Caches MySelf.Id the first time it is available and returns 0 while it is unknown, so
        /// callers never see the -1 sentinel.
        /// </summary>
        public int GetPlayerSmartFoxId() {
            if (this.cachedPlayerSmartfoxId == -1 && this.smartfox != null && this.smartfox.MySelf != null) {
                this.cachedPlayerSmartfoxId = smartfox.MySelf.Id;
            }

            return this.cachedPlayerSmartfoxId != -1 ? this.cachedPlayerSmartfoxId : 0;
        }

        /// <summary>
        /// Returns the id from the credentials rather than from SmartFox, so it is 0 until
        /// SetCredentials is called.
        /// </summary>
        public long GetPlayerTalsavikId() {
            return this.IdUser;
        }
        
        public Dictionary<long, bool> FriendsConnected = new Dictionary<long, bool>();

        public void ClearPlayerCache() {
            this.cachedPlayerName = string.Empty;
            this.cachedPlayerSmartfoxId = -1;
        }

        /// <summary>
        /// Falls back to the localized "Generic.Player" text while no SmartFox user is available.
        /// </summary>
        public string GetPlayerName()
        {
            if (this.cachedPlayerName == string.Empty && this.smartfox != null && this.smartfox.MySelf != null) {
                this.cachedPlayerName = this.smartfox.MySelf.Name;
            }

            return this.cachedPlayerName != string.Empty ? this.cachedPlayerName : Locales.Instance.Get("Generic.Player");
        }

        public bool IsPlayerAdmin()
        {
            return this.smartfox != null && this.smartfox.MySelf != null && this.smartfox.MySelf.IsAdmin();
        }

        /// <summary>
        /// Requires a joined room; it looks the user up only in the last joined room.
        /// </summary>
        public bool IsPlayerInRoom(int playerId) {
            Room room = this.smartfox.LastJoinedRoom;
            var user = room.GetUserById(playerId);
            return user != null;
        }

        /// <summary>
        /// The "type" entry of room variable "r", defaulting to the project's game name;
        /// NotifyRoomJoin uses it as a game mode name.
        /// </summary>
        public string GetRoomType() {
            return this.GetRoomVariables("r").GetString("type", ProjectSettings.GetGameName());      
        }

        /// <summary>
        /// Requires a joined room. When the room user has no positive id in its "uc" variable, the
        /// persisted cache filled by SetCachedTalsavikId is used.
        /// </summary>
        public long GetTalsavikId(int playerId) {
            Room room = this.smartfox.LastJoinedRoom;
            SFSUser user = room.GetUserById(playerId) as SFSUser;

            long id = GetTalsavikId(user);

            return id > 0 ? id : GetCachedTalsavikId(playerId);
        }
        /// <summary>
        /// Null when there is no joined room or no user with that id in it.
        /// </summary>
        public SFSUser GetUserById(int playerId)
        {
            Room room = this.smartfox.LastJoinedRoom;
            var user =room?.GetUserById(playerId);
            return user != null ? user as SFSUser : null;
        }

        /// <summary>
        /// Returns 0 for a null user; the "uc" variable must be present as an array.
        /// </summary>
        public long GetTalsavikId(SFSUser user)
        {
            if (user == null)
                return 0;
            UserVariable aux  = user.GetVariable("uc");
            ISFSArray data = aux.GetSFSArrayValue();
            // The Talsavik id is read from index 3 of the "uc" array.
            long returnValue =  data.GetLong(3);
            return returnValue;
        }

        /// <summary>
        /// A stored cache replaces the in-memory one; a null result is turned into an empty table
        /// so later writes work.
        /// </summary>
        public void LoadTalsavikIdCache() {
            this.talsavikIdCache = Prefs.Get(PLAYSAPCE_ID_CACHE_PREF, new Hashtable(), true);
            if (this.talsavikIdCache == null) {
                this.talsavikIdCache = new Hashtable();
            }
        }

        public void SaveTalsavikIdCache() {
            Prefs.Set(PLAYSAPCE_ID_CACHE_PREF, this.talsavikIdCache, false, true, false);
        }

        /// <summary>
        /// Also overwrites the persisted copy with the empty table.
        /// </summary>
        public void ClearTalsavikIdCache() {
            this.talsavikIdCache = new Hashtable();
            this.SaveTalsavikIdCache();
        }

        /// <summary>
        /// Negative player ids are ignored. For player 12 this writes "12.id" (the id as a string)
        /// and "12.nick", then persists the whole table on every call.
        /// </summary>
        public void SetCachedTalsavikId(int playerId, long talsavikId, string nickName) {
            if (playerId < 0) {
                return;
            }

            this.talsavikIdCache[String.Format("{0}.id", playerId)] = talsavikId.ToString();
            this.talsavikIdCache[String.Format("{0}.nick", playerId)] = nickName;
            SaveTalsavikIdCache();
        }

        /// <summary>
        /// Returns 0 for negative ids or when the "{playerId}.id" entry is missing.
        /// </summary>
        public long GetCachedTalsavikId(int playerId) {
            return playerId < 0 ? 0 : this.talsavikIdCache.Get<long>(String.Format("{0}.id", playerId), 0);
        }

        /// <summary>
        /// Returns the localized generic player name for negative ids or when no nickname was
        /// cached.
        /// </summary>
        public string GetCachedTalsavikNick(int playerId) {
            return playerId < 0 ? Locales.Instance.Get("Generic.Player") : this.talsavikIdCache.Get(String.Format("{0}.nick", playerId), Locales.Instance.Get("Generic.Player"));
        }

        /// <summary>
        /// Looks in SmartFox's global user manager, not only in the current room, and falls back to
        /// the cached nickname.
        /// </summary>
        public string GetNickname(int playerId) {
            SFSUser user = smartfox.UserManager.GetUserById(playerId) as SFSUser;
            return user != null ? user.Name : this.GetCachedTalsavikNick(playerId );
        }
        
        /// <summary>
        /// Requires a joined room; returns null when the variable does not exist.
        /// </summary>
        public RoomVariable GetRoomVariableByName(string name)
        {
            Room room = this.smartfox.LastJoinedRoom;
            return room.GetVariable(name);
        }

        [SuppressMessage("ReSharper", "InconsistentNaming", Justification =
            "External library doesnt conform to Csharp standards")]
        public string GetRoomGameStarted()
        {
            Room room = this.smartfox.LastJoinedRoom;
            RoomVariable roomVariable = room?.GetVariable("$GS");
            string result = roomVariable?.GetStringValue();
            return result;
        }

        /// <summary>
        /// Returns 0 when no room has been joined.
        /// </summary>
        public int GetMaxPlayersInRoom()
        {
            Room room = this.smartfox.LastJoinedRoom;
            return room?.MaxUsers ?? 0;
        }

        /// <summary>
        /// Each of the following getters reads one entry of room variable "r" in the last joined
        /// room.
        /// </summary>
        public bool GetRoomPairs() {
            return this.GetRoomVariables("r").GetBool("pairs");
        }

        public bool GetRoomPrivate() {
            return this.GetRoomVariables("r").GetBool("private");
        }

        public bool GetRoomFast() {
            return this.GetRoomVariables("r").GetBool("fast");
        }

        public int GetRoomRounds() {
            return this.GetRoomVariables("r").GetInt("ro");
        }

        /// <summary>
        /// Example: "ro" 1 with "mp" 0 is not a rounds game; "ro" 3, or "ro" 1 with "mp" 100, is
        /// one.
        /// </summary>
        public bool IsRoundsGame() {
            return this.GetRoomRounds() > 1 || this.GetRoomMaxPoints() != 0;
        }

        /// <summary>
        /// Also returns true when no room has been joined.
        /// </summary>
        public bool IsGameRoom() {
            Room room = this.GetLastJoinedRoom();
            return room == null || room.IsGame;
        }

        public int GetRoomMaxPoints() {
            return this.GetRoomVariables( "r").GetInt("mp"); // Missing on room.get, but on $G room variable
        }

        public long GetRoomBagCoins() { // Contenido del BAG o reserva
            return this.GetRoomVariables("r").GetLong("bal");
        }

        /// <summary>
        /// Only the presence of the "special" key counts; its value is not read.
        /// </summary>
        public bool GetRoomSpecial() {
            var vars = this.GetRoomVariables("r");
            return vars != null && vars.ContainsKey("special");
        }

        /// <summary>
        /// Needs both the key and a true value.
        /// </summary>
        public bool GetRoomRookie() {
            var vars = this.GetRoomVariables("r");
            return vars != null && vars.ContainsKey("rookie") && vars.GetBool("rookie");
        }
        public long GetRoomBetCoins() { // Apuesta en monedas
          return this.GetRoomVariables("r").GetLong("bel");
        }

        /// <summary>
        /// Defaults to -1 when the owner is missing, so IsPlayerRoomOwner is false in that case
        /// even while the own id is unknown and reads 0.
        /// </summary>
        public int GetRoomOwner() {
            return this.GetRoomVariables("r").GetInt("o", -1);
        }

        public string GetRoomLocale() {
            return this.GetRoomVariables("r").GetString("lang", string.Empty);
        }

        public string GetRoomName() {
            return this.GetRoomVariables("r").GetString("roomName", string.Empty);
        }

        public string GetNextRoomAfterRookie()
        {
            return this.GetRoomVariables("r").GetString("nextRoomAfterRookie", string.Empty);
        }

        /// <summary>
        /// Compares the own SmartFox id with the "o" owner entry; with own id 7 and "o" 7 this is
        /// true.
        /// </summary>
        public bool IsPlayerRoomOwner() {
            return this.GetPlayerSmartFoxId() == this.GetRoomOwner();
        }

        public Room GetLastJoinedRoom() {
            return this.smartfox == null ? null : this.smartfox.LastJoinedRoom;
        }

        /// <summary>
        /// Null when no room has been joined, when the variable is missing, or when it does not
        /// hold an SFSObject.
        /// </summary>
        public ISFSObject GetRoomVariables(string name = "r") {
            Room room = this.GetLastJoinedRoom();
            RoomVariable roomVariable = room?.GetVariable(name);

            return roomVariable?.GetSFSObjectValue();
        }

        /// <summary>
        /// Requires a joined room.
        /// </summary>
        public virtual RoomVariable GetRoomRoundResults() {
            return GetLastJoinedRoom().GetVariable("roundResults");
        }

        /// <summary>
        /// Same as GetRoomVariables but yields null unless the last joined room is a game room; the
        /// array variant below follows the same rule.
        /// </summary>
        public ISFSObject GetGameRoomVariables(string name = "r") {
            Room room = this.GetLastJoinedRoom();
            RoomVariable roomVariable = room != null && room.IsGame ? room.GetVariable(name) : null;

            return roomVariable?.GetSFSObjectValue();
        }

        public ISFSArray GetGameRoomVariablesArray(string name = "r")
        {
            Room room = this.GetLastJoinedRoom();
            RoomVariable roomVariable = room != null && room.IsGame ? room.GetVariable(name) : null;

            return roomVariable?.GetSFSArrayValue();
        }
        /// <summary>
        /// Reads the "s" array only when the last joined room is a lobby (non-game) room;
        /// GetAvailableHosts relies on it.
        /// </summary>
        public ISFSArray GetLobbyRoomVariables(string name = "s") {
            Room room = this.GetLastJoinedRoom();
            RoomVariable roomVariable = room != null && !room.IsGame ? room.GetVariable(name) : null;

            return roomVariable?.GetSFSArrayValue();
        }
        #endregion

        #region LOBBY

        public void RequestLobbyUsers() {
            SFSObject parameters = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("lobby.listUsers", parameters));
        }

        /// <summary>
        /// Returns the first host whose id matches, or null when none does.
        /// </summary>
        public HostItem FindHostWithId(short id) {
            List<HostItem> available = GetAvailableHosts(id);

            return (available.Count > 0) ? available[0] : null;
        }

        /// <summary>
        /// Each entry of the lobby "s" array is an array whose index 1 holds the host address,
        /// index 2 the port and index 3 the id; entries without an id are skipped. A matchingId of
        /// -1 accepts every host.
        /// </summary>
        public List<HostItem> GetAvailableHosts(short matchingId = -1) {
            List<HostItem> availableHosts = new List<HostItem>();
            ISFSArray s = this.GetLobbyRoomVariables("s");
            if (s != null && s.Count > 0) {
                string format = Locales.Instance.GetRaw("Generic.Room");
                string hostName = string.Empty;
                ISFSArray server = null;
                short serverId = 0;

                for (int i = 0; i < s.Count; i++) {
                    server = s.GetArray(i, null);
                    if (server != null) {
                        serverId = server.GetShort(3, -1);
                        if (serverId != -1) {
                            if (matchingId == -1 || serverId == matchingId) {
                                // Names use the 1-based position in the original array, so skipped
                                // entries leave gaps. With the format "Room {0}" and only entries
                                // 0 and 2 valid, the names are "Room 1" and "Room 3".
                                hostName = string.Format(format, i + 1);
                                availableHosts.Add(new HostItem(
                                    hostName,
                                    server.GetString(1, "0.0.0.0"),
                                    server.GetInt(2, 0),
                                    serverId));
                            }
                        }
                    }
                }
            }
            return availableHosts;
        }

        /// <summary>
        /// Needs at least two hosts and returns the one after the current host, wrapping around.
        /// With three hosts and the current at index 2 it returns index 0. If the current host is
        /// not found, FindIndex gives -1 and the first host is returned.
        /// </summary>
        public HostItem GetNextAvailableHost() {
            List<HostItem> availableHosts = GetAvailableHosts();
            if (availableHosts != null && availableHosts.Count > 1) {
                int index = availableHosts.FindIndex(h => h.IsCurrentHost());
                return availableHosts[(index + 1) % availableHosts.Count];
            }
            return null;
        }

        /// <summary>
        /// Driven by the InvokeRepeating timer set in OnAwake. Each ping also requests a fresh
        /// server time, so the clock offset is refreshed about once a minute.
        /// </summary>
        public void SendLobbyPing() {
            if (this.smartfox != null && this.smartfox.IsConnected) {
                SFSObject parameters = SFSObject.NewInstance();
                this.SendExtensionRequest(CreateExtensionRequest("lobby.ping", parameters));
                this.RequestServerTimeUpdate();
            }
        }

        public void RequestServerTimeUpdate() {
            if (this.smartfox != null && this.smartfox.IsConnected) {
                this.RequestTimeServer();
            }
        }
        #endregion

        #region SMARTFOX
        public static bool IsSFSLogEnabled()
        {
            return PSLog.CanLog(PSLog.ELogType.Log, PSLog.ToLogHash(CommonLogCategories.SmartFoxEventLog));
        }

        /// <summary>
        /// Picks the richest dump available: SFS object or array dumps, then an ArrayList listing,
        /// then ToString; null yields "INVALID DATA".
        /// </summary>
        public static string SFSParamToString(object param) {
            var dump = param as ISFSObject;
            if (dump != null)
            {
                return dump.GetDump();
            }
            var array = param as ISFSArray;
            if (array != null)
            {
                return array.GetDump();
            }
            var list = param as ArrayList;
            if (list != null)
            {
                return Utils.ArrayListToString(list);
            }
            return param == null ? "INVALID DATA" : param.ToString();
        }

        /// <summary>
        /// Lists every event parameter. Extension responses are labelled by their "cmd" value
        /// instead of the generic event type.
        /// </summary>
        public static void LogSFSEvent(BaseEvent evt)
        {
            if (IsSFSLogEnabled() && evt != null && evt.Params != null)
            {
                string logMsg = "Select log line to see detailed information";
                foreach (var key in evt.Params.Keys)
                {
                    string strKey = key.ToString();
                    logMsg += string.Format("\n {0}: {1}", strKey, SFSParamToString(evt.Params[strKey]));
                }

                string evtName = (evt.Type.Equals("extensionResponse") && evt.Params.Contains("cmd")) ? (string)(evt.Params["cmd"]) : evt.Type;
                PSLog.L(CommonLogCategories.SmartFoxEventLog, true).Invoke(PSLog.Format("[<-] [{0}]\n{1}", evtName, logMsg));
            }
        }

        public static void LogExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool? useUDP)
        {
            if (IsSFSLogEnabled() && !string.IsNullOrEmpty(extCmd))
            {
                string logMsg = "Select log line to see detailed information";
                if (room != null)   { logMsg += string.Format("\n Room: {0}", SFSParamToString(room)); }
                if (useUDP != null) { logMsg += string.Format("\n UseUDP: {0}", useUDP); }
                if (parameters != null){ logMsg += string.Format("\n Params: {0}", SFSParamToString(parameters)); }
                PSLog.L(CommonLogCategories.SmartFoxEventLog, true).Invoke(PSLog.Format("[->] [{0}]\n{1}", extCmd, logMsg));
            }
        }

        /// <summary>
        /// The request is logged when it is created, not when it is sent, so a log line appears
        /// even if SendExtensionRequest later queues or drops it.
        /// </summary>
        public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters)
        {
            LogExtensionRequest(extCmd, parameters, null, null);
            return new ExtensionRequest(extCmd, parameters);
        }

        public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters, Room room)
        {
            LogExtensionRequest(extCmd, parameters, room, null);
            return new ExtensionRequest(extCmd, parameters, room);
        }

        public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool useUDP)
        {
            LogExtensionRequest(extCmd, parameters, room, useUDP);
            return new ExtensionRequest(extCmd, parameters, room, useUDP);
        }

        /// <summary>
        /// Event listeners are attached before the instance is returned, so no callback of the new
        /// instance is missed.
        /// </summary>
        private SmartFox CreateSmartFoxInstance() {
            var sfs = new SmartFox();
            this.AddEventListeners(sfs);

            PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("instance created v{0}", sfs.Version));
            return sfs;
        }

        /// <summary>
        /// Diagnostic getters return "---" or 0 while no SmartFox instance exists.
        /// </summary>
        public string GetSmartfoxVersion() {
            if (this.smartfox != null) {
                return this.smartfox.Version;
            }
            return "---";
        }
        public string GetSmartfoxIP() {
            if (this.smartfox != null) {
                return this.smartfox.CurrentIp;
            }
            return "---";
        }
        public int GetSmartfoxPort() {
            if (this.smartfox != null) {
                return this.smartfox.CurrentPort;
            }
            return 0;
        }
        public string GetSmartfoxZone() {
            if (this.smartfox != null) {
                return this.smartfox.CurrentZone;
            }
            return "---";
        }
        public string GetSmartfoxConnectionMode() {
            if (this.smartfox != null) {
                return this.smartfox.ConnectionMode;
            }
            return "---";
        }
        public bool IsSmartfoxDebug() {
            return this.smartfox != null && this.smartfox.Debug;
        }
        public void ToggleSmartfoxDebug() {
            if (this.smartfox != null) {
                this.smartfox.Debug = !this.smartfox.Debug;
            }
        }

        /// <summary>
        /// Sends right away when connected. During a pause cycle, it queues the request and still
        /// returns true. Otherwise it logs a warning, hints a connection loss and returns false. It
        /// also returns false when GameController does not exist.
        /// </summary>
        protected bool SendExtensionRequest(IRequest request)
        {
            if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null)
            {
                if (IsConnected)
                {
                    smartfox.Send(request);
                    return true;
                }

                if (IsPausedInProgress)
                {
                    PSLog.W(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Quequeing request to be send after the pause/unpause cycle: {0}", request));
                    pendingPausedRequests.Enqueue(request);
                    return true;
                } else
                {
                    PSLog.W(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Not sending request because the SmartFox is not connected: {0}", request));
                }

                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.HintConnectionLost();
                return false;
            }
            return false;
        }

        /// <summary>
        /// FIFO of requests made while a pause cycle was in progress; they are sent in their
        /// original order.
        /// </summary>
        private Queue<IRequest> pendingPausedRequests = new Queue<IRequest>();

        /// <summary>
        /// Does nothing while the pause cycle is still active. Each request goes back through
        /// SendExtensionRequest, so if the socket is still down, each one is dropped with a warning
        /// and a connection-lost hint, and the queue still empties.
        /// </summary>
        public void ProcessPendingPausedRequests()
        {
            if(!IsPausedInProgress)
            {
                while (pendingPausedRequests.Count > 0)
                {
                    var request = pendingPausedRequests.Dequeue();
                    PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Processing pending paused requests {0}", request));
                    SendExtensionRequest(request);
                }
            }
        }

        /// <summary>
        /// Routes every SmartFox event of interest to a handler that logs it and, in most cases,
        /// queues a ServerCommand. The subscribe and unsubscribe error events are routed to the
        /// same handlers as the success events, so listeners see them under the success command
        /// names.
        /// </summary>
        private void AddEventListeners(SmartFox sfs) {
            sfs.AddEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
            sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
            sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            sfs.AddEventListener(SFSEvent.LOGOUT, OnLogout);
            sfs.AddEventListener(SFSEvent.PING_PONG, OnPingPong);
            sfs.AddEventListener(SFSEvent.SOCKET_ERROR, OnSocketError);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
            sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE, OnSubscribeRoomGroup);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_UNSUBSCRIBE, OnUnsubscribeRoomGroup);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, OnSubscribeRoomGroup);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR, OnUnsubscribeRoomGroup);
            // With SmartFox event logging enabled, the library log level is WARN; otherwise it is
            // DEBUG.
            sfs.AddLogListener(!IsSFSLogEnabled() ? LogLevel.DEBUG : LogLevel.WARN, OnLogMessage);
        }
        private void RemoveEventListeners(SmartFox sfs) {
            sfs.RemoveAllEventListeners();
        }

        /// <summary>
        /// On success, the client is marked connected, the ping timer is reset and the chat group
        /// is joined. During a pause cycle the login is sent at once. On failure, the pause cycle
        /// ends, input is unblocked, and a fresh SmartFox instance replaces the failed one.
        /// </summary>
        private void OnConnection(BaseEvent evt) {
            LogSFSEvent(evt);
            bool success = (bool)evt.Params["success"];
            // Only a successful connection made inside a pause cycle is hidden from listeners;
            // every failure, and every connection outside a pause, is queued as a CONNECTION
            // command.
            bool toastFail = !IsPausedInProgress || !success;

            if (success)
            {
                PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Connection OK"));
                this.IsTheoreticallyConnected = true;
                this.LastPingPongTime = Time.time;
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnConnection();
                RequestSubscribeChat();
                if(IsPausedInProgress)
                {
                    SendLogin();
                }

            } else {
                var sb = new StringBuilder();
                foreach (DictionaryEntry entry in evt.Params) {
                    sb.AppendLineFormat("{0} = {1}", entry.Key, entry.Value);
                }
                PSLog.W(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Connection FAIL:\n{0}", sb.ToString()));
                this.IsTheoreticallyConnected = false;
                IsPausedInProgress = false;
                Scene.UnblockInputStatic();
                this.smartfox = CreateSmartFoxInstance();
            }

            if(toastFail)
            {
                ServerCommand command = new ServerCommand(SFSEvent.CONNECTION, evt);
                serverCommands.Add(command);
            }
        }

        private void OnAdminMessage(BaseEvent evt) {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ADMIN_MESSAGE, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// Marks the client disconnected. Listeners are only told about the retry outside a pause
        /// cycle.
        /// </summary>
        private void OnConnectionRetry(BaseEvent evt) {
            LogSFSEvent(evt);
            PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Connection RETRY"));
            this.IsTheoreticallyConnected = false;
            if (!IsPausedInProgress)
            {
                ServerCommand command = new ServerCommand(SFSEvent.CONNECTION_RETRY, evt);
                serverCommands.Add(command);
            }
        }

        /// <summary>
        /// The socket came back by itself, so requests queued during a pause are flushed before
        /// listeners hear about the resume.
        /// </summary>
        private void OnConnectionResume(BaseEvent evt) {
            LogSFSEvent(evt);
            PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Connection RESUME"));
            this.IsTheoreticallyConnected = true;
            this.LastPingPongTime = Time.time;
            ProcessPendingPausedRequests();
            ServerCommand command = new ServerCommand(SFSEvent.CONNECTION_RESUME, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// The old instance's listeners are removed and a new instance created. If a pause cycle is
        /// running and the app is already in the foreground, ReconnectOnPause takes over. While the
        /// app is still in the background nothing is queued, and outside a pause cycle listeners
        /// get CONNECTION_LOST.
        /// </summary>
        private void OnConnectionLost(BaseEvent evt) {
            LogSFSEvent(evt);
            this.RemoveEventListeners(this.smartfox);
            string reason = evt.Params["reason"] as System.String;
            PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Connection LOST: {0}", reason));
            this.IsTheoreticallyConnected = false;

            this.smartfox = this.CreateSmartFoxInstance();
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnConnectionLost();
            
            if (IsPausedInProgress && !IsPaused)
            {
                ReconnectOnPause();
            }else
            if (!IsPausedInProgress)
            {
                ServerCommand command = new ServerCommand(SFSEvent.CONNECTION_LOST, evt);
                serverCommands.Add(command);
            }
        }

        /// <summary>
        /// Order matters. The player cache is cleared first. A pending reconnect is then completed
        /// and a pause cycle ended, with its queued requests flushed. After that, login data is
        /// copied into the player and settings, lag monitoring starts, and LOGIN is queued only for
        /// an ordinary login.
        /// </summary>
        protected virtual void OnLogin(BaseEvent evt) {
            LogSFSEvent(evt);
            PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Login OK"));
            this.ClearPlayerCache();

            // Computed before the reconnect mutex and the pause flag change below, because both
            // must reflect the state before this login.
            bool toastLogin = !IsReconnecting && !IsPausedInProgress;

            if (IsReconnecting)
            {
                PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Reconnect login finished!"));
                Mutexes.ReconnectMutex.Release();
            }

            if(IsPausedInProgress)
            {
                IsPausedInProgress = false;
                Scene.UnblockInputStatic();
                ProcessPendingPausedRequests();
            }

            this.sfsUserVariablesInitialized = false;

            if (evt.Params.Contains("data")) {
                SFSObject data = evt.Params["data"] as SFSObject;

                if (data != null) {
                    if (data.ContainsKey("ro")) {
                        // Only an array with at least four entries is used; for [a, 8, b, 3]
                        // MaxRounds becomes 8 and MaxPointsRounds becomes 3.
                        int[] maxRo = data.GetIntArray("ro", null) ?? new int[0];
                        if (maxRo.Length >= 4) {
                            this.MaxRounds = maxRo[1];
                            this.MaxPointsRounds = maxRo[3];
                        }
                    }

                    if (data.ContainsKey("b")) {
                        // "b" holds Unix milliseconds. Multiplying by 10,000 gives 100-nanosecond
                        // ticks, and 621355968000000000 is the DateTime tick count of the Unix
                        // epoch. A "b" of 0 gives the epoch and 1000 gives one second after it.
                        long birthtime = ( data.GetLong("b") * 10000 ) + 621355968000000000L;
                        this.Player.Birthday = new DateTime(birthtime);
                    } else {
                        // Without a birthday, the default DateTime (year 1) marks it as unknown.
                        this.Player.Birthday = new DateTime();
                    }

                    if (data.ContainsKey("registrationDate")) {
                        this.Player.RegistrationDate = data.GetLong("registrationDate");
                    }

                    if (data.ContainsKey("f")) {
                        this.Player.PlatformId = data.GetLong("f");
                    }

                    if (data.ContainsKey("g")) {
                        // The byte is cast directly to GenderType; a missing value sets Undefined.
                        this.Player.Gender = (Player.GenderType)data.GetByte("g");
                    } else {
                        this.Player.Gender = Player.GenderType.Undefined;
                    }

                    if (data.ContainsKey("mc")) {
                        this.MinCoinsGame = data.GetInt("mc");
                    }

                    if (data.ContainsKey("rls"))
                    {
                        LevelRanges = data.GetIntArray("rls");
                    }

                    // The presence of "new" marks a new player, and its integer value becomes
                    // InitialCoins.
                    this.IsNewPlayer = data.ContainsKey("new");
                    if (this.IsNewPlayer) {
                        showTutorial = FeaturesTutorial();
                        this.InitialCoins = data.GetInt("new");
                        showTutorial = true; //sets always to true on new player
                    }

                    if (data.ContainsKey("freePairsGame")) {
                        this.FreePairsGame = data.GetBool("freePairsGame");
                    }

                    if (data.ContainsKey("freeFastGame")) {
                        this.FreeFastGame = data.GetBool("freeFastGame");
                    }

                    if (data.ContainsKey("freePrivateGame")) {
                        this.FreePrivateGame = data.GetBool("freePrivateGame");
                    }

                    if (data.ContainsKey("liveBased")) {
                        this.LiveBased = data.GetBool("liveBased");
                    }
                }
            }
            // Enable Lag Monitoring after login is completed
            this.smartfox.EnableLagMonitor(true, this.PingPongInterval, 10);

            // The LOGIN command reaches listeners only when this login neither completes a
            // reconnect nor ends a pause cycle.
            if(toastLogin)
            {
                ServerCommand command = new ServerCommand(SFSEvent.LOGIN, evt);
                serverCommands.Add(command);    
            }
        }

        /// <summary>
        /// Login errors are always queued. A running pause cycle ends and input is unblocked, but
        /// requests queued during the pause stay in the queue.
        /// </summary>
        private void OnLoginError(BaseEvent evt) {
            LogSFSEvent(evt);
            string errorMessage = (string)evt.Params["errorMessage"];
            short errorCode = (short)evt.Params["errorCode"];

            PSLog.E(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Login ERROR {0}: {1} ", errorCode, errorMessage));
            ServerCommand command = new ServerCommand(SFSEvent.LOGIN_ERROR, evt);
            serverCommands.Add(command);

            if(IsPausedInProgress)
            {
                IsPausedInProgress = false;
                Scene.UnblockInputStatic();
            }
        }

        /// <summary>
        /// During a reconnect this logout is the first step, and the login is sent straight away
        /// while the mutex stays held. If no reconnect is running, or the login cannot be sent, the
        /// mutex is reset. Outside a pause cycle, LOGOUT is then queued and the player's user data
        /// emptied.
        /// </summary>
        private void OnLogout(BaseEvent evt) {
            LogSFSEvent(evt);
            if (IsReconnecting && this.SendLogin())
            {
                PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Reconnect login request sent!"));
            }
            else
            {
                Mutexes.ReconnectMutex.Reset();

                if(!IsPausedInProgress)
                { 
                    ServerCommand command = new ServerCommand(SFSEvent.LOGOUT, evt);
                    serverCommands.Add(command);
                    this.Player.UserVariables.EmptyUser();
                }
            }
        }

        /// <summary>
        /// Builds a command named after "cmd". A true "error" flag in the params renames it to
        /// "error", which also skips the special handling below. A failure while building it is
        /// logged and the response is dropped.
        /// </summary>
        private void OnExtensionResponse(BaseEvent evt) {
            LogSFSEvent(evt);
            try {
                // Parameters
                string cmdString = (string)evt.Params["cmd"];
                if (cmdString != null) {
                    SFSObject parameters = evt.Params["params"] as SFSObject;
                    if (parameters.GetBool("error", false)) {
                        cmdString = "error";
                    }

                    ServerCommand command = new ServerCommand(cmdString, evt);

                    if (command.Name.Equals("lobby.userVariables")) {
                        long playerId = parameters.GetLong("id");
                        // Only responses about the logged-in user's own id update the local
                        // player.
                        if (this.GetPlayerTalsavikId() == playerId) {
                            this.Player.UpdateUserVariables(command);
                        }
                    }

                    // Item lists are cached before listeners run, so a handler can already read
                    // ItemsByEquipmentType.
                    if(command.Name == "store.itemsByEquipmentType")
                    {
                        this.CacheItemsByEquipmentType(command);
                    }

                    // Any response can carry mission atoms; they go to MissionsManager as parsed
                    // JSON before the command is queued.
                    if (parameters.ContainsKey("$atoms$"))
                    {
                        MissionsManager.OnAtomsReceived(parameters.GetSFSArray("$atoms$").ToJson().ArrayFromJSONString());
                    }

                    this.serverCommands.Add(command);
                }
            } catch (System.Exception e) {
                PSLog.F(CommonLogCategories.SmartFox, true, e).Invoke(PSLog.Format("Failed to execute OnExtensionResponse"));
            }
        }

        /// <summary>
        /// A null table is sent as an empty parameter set.
        /// </summary>
        public void RequestGeneric(string call, Hashtable paramList)
        {
            var dict = new Dictionary<string, string>();
            if(paramList!=null)
            {
                dict = paramList.ToDictionary<string, string>();
            }
            RequestGeneric(call, dict);
        }

        /// <summary>
        /// Every value is sent as a UTF string; an empty command name sends nothing. The request
        /// goes straight to smartfox.Send, so it skips the connection check and the pause queue of
        /// SendExtensionRequest.
        /// </summary>
        public void RequestGeneric(string call, Dictionary<string, string> dict)
        {
            if (string.IsNullOrEmpty(call))
            {
                return;
            }
            var data = SFSObject.NewInstance();
            foreach (var entry in dict)
            {
                data.PutUtfString(entry.Key, entry.Value);
            }
            smartfox.Send(CreateExtensionRequest(call, data));
        }

        public virtual Hashtable GetMissionsClientData()
        {
            return new Hashtable();
        }

        /// <summary>
        /// One multicast delegate per admin command type, filled by RegisterAdminCommand.
        /// </summary>
        private Dictionary<TaldaRio.AdminCommands.AdminCommandType, OnAdminCommandDelegate> adminCommandListeners =
            new Dictionary<TaldaRio.AdminCommands.AdminCommandType, OnAdminCommandDelegate>();

        public delegate void OnAdminCommandDelegate(TaldaRio.AdminCommands.AdminCommand command);

        /// <summary>
        /// Each ping/pong moves LastPingPongTime forward, which keeps the lag check in FixedUpdate
        /// from firing.
        /// </summary>
        private void OnPingPong(BaseEvent evt) {
            LogSFSEvent(evt);
            this.LastPingPongTime = Time.time;
            ServerCommand command = new ServerCommand(SFSEvent.PING_PONG, evt);
            serverCommands.Add(command);
        }

        private void OnSocketError(BaseEvent evt) {
            LogSFSEvent(evt);
            string message = (string)evt.Params["errorMessage"];
            PSLog.E(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Socket error: {0}", message));
            ServerCommand command = new ServerCommand(SFSEvent.SOCKET_ERROR, evt);
            serverCommands.Add(command);
        }

        private void OnLogMessage(BaseEvent evt) {
            LogSFSEvent(evt);
            string message = (string)evt.Params["message"];
            PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("[SFS DEBUG] {0}", message));
        }
        

        /// <summary>
        /// Switches the chat subscription according to the room kind, then queues ROOM_JOIN. The
        /// command is queued when a scene exists and any of these holds: no travel is in progress,
        /// the current scene is not the lobby, or the room is a game room. Otherwise Traveler keeps
        /// the room for later; for example, joining a lobby room while travelling out of the lobby
        /// scene defers it.
        /// </summary>
        protected virtual void OnRoomJoin(BaseEvent evt) {
            LogSFSEvent(evt);
            Room room = (Room)evt.Params["room"];

            if (room.IsGame) {
                this.NotifyRoomJoin();
            } else {
                this.NotifyLobbyJoin();
            }

            var scene = GameController.GetCurrentScene();
            if (scene != null && (!Traveler.IsTraveling || !scene.IsLobby || room.IsGame)) {
                ServerCommand command = new ServerCommand(SFSEvent.ROOM_JOIN, evt);
                serverCommands.Add(command);
            }
            else
            {
                // If room join comes before scene had time to start (e.g. joined room arrives before scene has loaded)
                // save it to be dispatched after scene completes loading
                Traveler.Instance.OnRoomJoined(room);
            }
        }

        /// <summary>
        /// Adopts the mode named by the room's "type" (keeping the current id when no mode has that
        /// name), records the room, and leaves the chat group while in a game room.
        /// </summary>
        public virtual void NotifyRoomJoin() {
            var gameModeName = GetGameMode(this.GetRoomType());
            this.CurrentGameModeId = gameModeName == null ? this.CurrentGameModeId : gameModeName.Id;
            CurrentClientRoom = GetLastJoinedRoom();
            
            if (ChatSubscribed)
            {
                RequestUnsubscribeChat();
            }
        }

        public virtual void NotifyLobbyJoin() {
            if (ChatSubscribed)
            {
                RequestSubscribeChat();
            }
        }

        /// <summary>
        /// Logs the error code and message and queues ROOM_JOIN_ERROR.
        /// </summary>
        private void OnRoomJoinError(BaseEvent evt) {
            LogSFSEvent(evt);
            string message = (string)evt.Params["errorMessage"];
            short code = (short)evt.Params["errorCode"];
            PSLog.E(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("On room join error {0}: {1}", code, message));
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_JOIN_ERROR, evt);
            serverCommands.Add(command);
        }

        private void OnUserEnterRoom(BaseEvent evt) {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.USER_ENTER_ROOM, evt);
            serverCommands.Add(command);
        }

        private void OnUserExitRoom(BaseEvent evt) {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.USER_EXIT_ROOM, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// The standard command is always queued first. For the own user, the first update also
        /// queues the synthetic "UserVariablesInitialized" command after it.
        /// </summary>
        private void OnUserVariablesUpdate(BaseEvent evt) {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.USER_VARIABLES_UPDATE, evt);
            serverCommands.Add(command);

            SFSUser user = !evt.Params.Contains("user") ? null : evt.Params["user"] as SFSUser;
            if (user != null && user.IsItMe) {
                if (!this.sfsUserVariablesInitialized) {
                    this.sfsUserVariablesInitialized = true;

                    serverCommands.Add(new ServerCommand("UserVariablesInitialized", null)); // Fake command signalling custom event
                }

                var player = this.Player;
                if (player != null && evt.Params.Contains("changedVars")) {
                    List<String> changedVars = evt.Params["changedVars"] as List<string>;

                    // A "ben" change, in any letter case, also evicts cached avatar images before
                    // the player copy is updated.
                    foreach (string varName in changedVars) {
                        if (varName.ToLowerInvariant().Equals("ben")) {
                            SearchAndRefreshAvatars();
                        }
                    }

                    player.UpdateUservariables(user, changedVars);
                }
            }
        }

        private void OnRoomVariablesUpdate(BaseEvent evt) {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_VARIABLES_UPDATE, evt);
            serverCommands.Add(command);
        }

        private void OnSubscribeRoomGroup(BaseEvent evt) {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_GROUP_SUBSCRIBE, evt);
            serverCommands.Add(command);
        }

        private void OnSubscribeRoomGroupError(BaseEvent evt) {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, evt);
            serverCommands.Add(command);
        }

        private void OnUnsubscribeRoomGroup(BaseEvent evt) {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_GROUP_UNSUBSCRIBE, evt);
            serverCommands.Add(command);
        }

        private void OnUnsubscribeRoomGroupError(BaseEvent evt) {
            LogSFSEvent(evt);
            ServerCommand command = new ServerCommand(SFSEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR, evt);
            serverCommands.Add(command);
        }

        /// <summary>
        /// Lets other code inject commands into the same dispatch path as SmartFox events.
        /// </summary>
        public void AddServerCommand(ServerCommand command) {
            this.serverCommands.Add(command);
        }
        #endregion

        #region BACKEND ACTIONS
        #region CONNECTION
        /// <summary>
        /// Credentials and configuration must be set before Connect and SendLogin, which read them.
        /// </summary>
        public void SetCredentials(TalsavikCredentials credentials) {
            this.Credentials = credentials;
        }

        public void SetConfiguration(TalsavikConfiguration configuration) {
            this.Configuration = configuration;
        }

        /// <summary>
        /// The host is passed through GameController's routing before connecting, and the cached
        /// SmartFox id is cleared because a new session gets a new id.
        /// </summary>
        public void Connect() {
            string host = GameController.GetRoutedHost(this.Host);
            PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("CONNECT {0}:{1} => {2}", this.Host, this.Port, host));
            this.cachedPlayerSmartfoxId = -1;
            if (this.smartfox != null) {
                this.smartfox.Connect(host, this.Port);
            } else {
                PSLog.E(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Can not Connect: NO SFS INSTANCE!"));
            }
        }

        public bool SendLogin() {
            return this.SendLogin(this.LoginUsername, this.LoginPassword, this.Zone);
        }

        /// <summary>
        /// Sends the locale, environment, auth type, device id, device type and game version. The
        /// advertising id is included only when non-empty, and deep link affiliate and match data
        /// only until OnLoginCompleted marks the link as sent. The password goes only to LogSecret,
        /// not to the plain log.
        /// </summary>
        private bool SendLogin(string username, string password, string zone) {

            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutUtfString("locale", Locales.Instance.LocaleCultureCode); //Client Static Client Local
            parameters.PutUtfString("environment", this.Credentials.Environment);
            parameters.PutUtfString("authType", this.Credentials.AuthType);
            parameters.PutUtfString("idDevice", DeviceIdentification.Instance.GetTalsaVikDeviceId());
            var adId = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FindAdvertisingId();
            if(!string.IsNullOrEmpty(adId))
            {
                parameters.PutUtfString("advertisingIdentifier", adId);
            }
            parameters.PutInt("deviceType", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.DeviceType);
            parameters.PutInt("deviceGameVersion", this.GameVersion);

            var deepLink = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentDeepLink;
            if (deepLink != null && !deepLink.SentToSFS)
            {
                PSLog.L(CommonLogCategories.Connection, true).Invoke(PSLog.Format("[SendLogin] Detected unsent deep link data, sending it"));
                if(deepLink.Affiliate != null)
                {
                    parameters.PutUtfString("psAffiliate", deepLink.Affiliate);
                }
                if (deepLink.Match != null)
                {
                    parameters.PutUtfString("psMatch", deepLink.Match);
                }
            }

            BaseAuthentication.ExtraParams.AddServerParams(parameters);
            BaseAuthentication.LogSecret(CommonLogCategories.Auth, $"sending login request... username:{username} zone:{zone} params:{parameters.GetDump()} password:", password);

            // Goes through SendExtensionRequest, so during a pause cycle without a socket the
            // login is queued instead of sent.
            return this.SendExtensionRequest(new LoginRequest(username, password, zone, parameters));
        }

        /// <summary>
        /// Returns false when the request could not be sent or queued; Reconnect relies on that
        /// result.
        /// </summary>
        public bool SendLogout() {
            PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("LOGOUT"));
            LogoutRequest logoutRequest = new LogoutRequest();
            return this.SendExtensionRequest(logoutRequest);
        }

        public void Disconnect() {
            PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("DISCONNECT"));
            if (this.smartfox != null) {
                this.smartfox.Disconnect();
            } else {
                PSLog.W(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Can not Disconnect: NO SFS INSTANCE!"));
            }
        }

        /// <summary>
        /// A reconnect is a logout followed by a login. This sends the logout and holds
        /// ReconnectMutex; OnLogout sends the login and OnLogin releases the mutex. It does nothing
        /// unless logged in and not already reconnecting, and it is postponed while Traveler is
        /// travelling.
        /// </summary>
        public void Reconnect() {
            if (!IsReconnecting && IsLoggedIn)
            {
                if (Traveler.IsTraveling)
                {
                    ReconnectPending = true;
                }
                else if (SendLogout())
                {
                    Mutexes.ReconnectMutex.Acquire();
                }
            }
        }

        /// <summary>
        /// Clears the pending flag in every case, even when a reconnect is already running.
        /// </summary>
        public void ProcessPendingReconnect()
        {
            if (!IsReconnecting && ReconnectPending)
            {
                Reconnect();
            }
            ReconnectPending = false;
        }

        /// <summary>
        /// Only stops the SmartFox socket client's own reconnection loop; it logs a warning when
        /// that loop is not running.
        /// </summary>
        public void AbortReconnection() {
            if (this.IsHrcReconnecting) {
                this.smartfox.SocketClient.StopReconnection();
            }
            else {
                PSLog.W(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Can not AbortReconnection: NOT RECONNECTING!"));
            }
        }

        /// <summary>
        /// 0 while there is no SmartFox instance or socket client.
        /// </summary>
        public int GetReconnectionSeconds() {
            return this.smartfox != null && this.smartfox.SocketClient != null ? this.smartfox.SocketClient.ReconnectionSeconds : 0;
        }

        private void KillConnection() {
            if (this.smartfox != null) {
                this.smartfox.KillConnection();
            } else {
                PSLog.W(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Can not KillConnection: NO SFS INSTANCE!"));
            }
        }

        public virtual bool RequestClientReady()
        {
            SFSObject parms = SFSObject.NewInstance();
            return SendExtensionRequest(CreateExtensionRequest("lobby.clientready", parms));
        }
        
        /// <summary>
        /// Builds the room options with GetNewRoomParams and sends them as "room.new".
        /// </summary>
        public virtual void RequestNewRoom(int numPlayers, long coins, bool privateGame, bool roundsGame, bool? pairsGame, bool? fastGame, string[] invitees, string gameMode = null) {
            SFSObject parms = GetNewRoomParams(
                numPlayers,
                coins,
                privateGame,
                roundsGame,
                pairsGame,
                fastGame,
                invitees,
                gameMode);

            SendExtensionRequest(CreateExtensionRequest("room.new", parms));
        }

        public virtual void RequestCreateGame() {
            LobbyScene scene = GameController.GetCurrentScene() as LobbyScene;
            if (scene != null) {
                scene.OpenPopupCreateGame();
            }
        }

        /// <summary>
        /// Null options are left out, and numPlayers and coins only count when above zero; "guest"
        /// is always true and "rounds" sends MaxRounds rather than a flag. For example, (4, 6000,
        /// false, true, null, null, null) gives numUsers 4, coinsl 6000, private false, guest true
        /// and rounds MaxRounds.
        /// </summary>
        public virtual SFSObject GetNewRoomParams(int? numPlayers, long? coins, bool? privateGame, bool? roundsGame, bool? pairsGame, bool? fastGame, string[] invitees, string gameMode = null)
        {
            SFSObject parms = SFSObject.NewInstance();
            if (numPlayers != null && numPlayers > 0) {
                parms.PutInt("numUsers", (int)numPlayers);
            }
            if (coins != null && coins > 0) {
                parms.PutLong("coinsl", (long)coins);
            }
            if (privateGame != null) {
                parms.PutBool("private", (bool)privateGame);
            }
            parms.PutBool("guest", true);
            if (invitees != null && invitees.Length > 0) {
                parms.PutUtfStringArray("invitees", invitees);
            }
            if (roundsGame != null && (bool)roundsGame) {
                parms.PutInt("rounds", this.MaxRounds);
            }
            if (pairsGame != null) {
                parms.PutBool("pairs", (bool)pairsGame);
            }
            if (fastGame != null) {
                parms.PutBool("fast", (bool)fastGame);
            }
            
            if (!string.IsNullOrEmpty(gameMode))
            {
                parms.PutUtfString("gameMode", gameMode);
            }

            if (this.FeaturesLocalizedRooms()) {
                var locale = GetPreferedRoomLocale();
                if (!string.IsNullOrEmpty(locale)) {
                    parms.PutUtfString("lang", locale);
                }
            }

            return parms;
        }

        /// <summary>
        /// A mode with ForcePairs asks for 4 players with pairs on. Otherwise players is 0, which
        /// GetNewRoomParams leaves out, and pairs is sent as false.
        /// </summary>
        public virtual void RequestPlayNow(GameMode gameMode)
        {
            RequestPlayNow(gameMode.Name, gameMode.ForcePairs ? 4 : 0, gameMode.ForcePairs);
        }

        /// <summary>
        /// The request is sent only after the travel intro finishes, and only player count, pairs
        /// and preferred mode are set.
        /// </summary>
        public virtual void RequestPlayNow(string preferedMode=null, int? players = null, bool? pairs=null) {
            Traveler.Instance.PerformIntro(new Traveler.TravelStyle(1, Color.black, true),delegate () {
                var parms = GetNewRoomParams(players, null, null, null, pairs, null, null, preferedMode);
                SendExtensionRequest(CreateExtensionRequest("room.play", parms));
            });
        }

        /// <summary>
        /// The password must not be null; an empty one is left out of the request.
        /// </summary>
        public virtual void RequestRoomJoin(string roomName, string password="") {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("nameRoom", roomName);
            if (!password.Equals(string.Empty)) {
                parms.PutUtfString("password", password);
            }
            this.SendExtensionRequest(CreateExtensionRequest("room.join", parms));
        }

        public virtual void RequestRoomJoinAsSpectator(string roomName, string password = "") {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("nameRoom", roomName);
            if (!password.Equals(string.Empty)) {
                parms.PutUtfString("password", password);
            }
            this.SendExtensionRequest(CreateExtensionRequest("room.guest", parms));
        }

        public void RequestRepeat() {
            SFSObject parms = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("room.repeat", parms));
        }

        public void RequestUserVariables(long talsavikId, string z = null) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutLong("id", talsavikId);
            if (z != null) {
                parms.PutUtfString("z", z);
            }
            this.SendExtensionRequest(CreateExtensionRequest("lobby.userVariables", parms));
        }

        public virtual void RequestUserProfile(long talsavikId, string zone = null) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutLong("id", talsavikId);
            if (zone != null) {
                parms.PutUtfString("zone", zone);
            }
            this.SendExtensionRequest(CreateExtensionRequest("lobby.profile", parms));
        }

        /// <summary>
        /// Date bounds of 0 are left out, so the defaults request just the first result with no
        /// date filter.
        /// </summary>
        public void RequestUserPayments(int firstResult=0, int maxResults=1, long firstDate=0, long lastDate=0) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutInt("firstResult", firstResult);
            parms.PutInt("maxResults", maxResults);
            if (firstDate != 0) {
                parms.PutLong("firstDate", firstDate);
            }
            if(lastDate!=0) {
                parms.PutLong("lastDate", lastDate);
            }
            this.SendExtensionRequest(CreateExtensionRequest("currency.userPayments", parms));
        }

        public void RequestBasicVariables(long talsavikId, string z = null)
        {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutLong("id", talsavikId);
            if(!string.IsNullOrEmpty(z))
            {
                parms.PutUtfString("z", z);
            }
            this.SendExtensionRequest(CreateExtensionRequest("lobby.basicVariables", parms));
        }

        /// <summary>
        /// Nothing is sent while dailyBonusOpen is set.
        /// </summary>
        public void RequestDailyBonus() {
            if (!dailyBonusOpen)
            {
                SFSObject parms = SFSObject.NewInstance();
                this.SendExtensionRequest(CreateExtensionRequest("lobby.dailybonus", parms));
            }
        }

        public void CollectDailyBonus() {
            SFSObject parms = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("lobby.collectbonus", parms));
        }

        public void RequestRanges() {
            SFSObject parms = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("lobby.listRanges", parms));
        }

        /// <summary>
        /// The friend list and quiz managers are only started when the matching feature flag is on.
        /// </summary>
        public virtual void RequestLobbyListFriends()
        {
            if (this.FeaturesFriends())
            {
                FriendListManager.Instance.InitFriendList();
            }
        }

        public void RequestMiniGameQuiz()
        {
            if (this.FeaturesMiniGameQuiz())
            {
              QuizManager.Instance.InitQuiz();
            }
        }

        /// <summary>
        /// Leaving while still playing sets PendingShowLeaveGameCampaign before the request goes
        /// out.
        /// </summary>
        public void RequestExitRoom(bool notPlaying) {
            if (!notPlaying) {
                this.PendingShowLeaveGameCampaign = true;
            }

            SFSObject parms = SFSObject.NewInstance();
            parms.PutBool("notPlaying", notPlaying);
            PSLog.L(CommonLogCategories.Core, true).Invoke(PSLog.Format("{0} ; RequestExitRoom notPlaying?{1}",Time.realtimeSinceStartup, notPlaying));

            this.SendExtensionRequest(CreateExtensionRequest("room.lobby", parms));
        }

        /// <summary>
        /// The popup is opened or closed only when the request was sent or queued; the return value
        /// reports that.
        /// </summary>
        public bool RequestManualAbsent(bool absent)
        {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutBool("manualAbsent", absent);

            if (SendExtensionRequest(CreateExtensionRequest("game.manualAbsent", parms, GetLastJoinedRoom()))) {
                if (absent)  {
                    ShowManualAbsentPopup();
                } else { 
                    CloseManualAbsentPopup();
                }
                return true;
            }
            return false;            
        }

        /// <summary>
        /// ManualAbsentActive keeps a second popup from being opened on the same GameScene.
        /// </summary>
        public void ShowManualAbsentPopup()
        {

            this.WithScene<GameScene>(s => {
                if (!s.ManualAbsentActive) {
                    PSLog.L(CommonLogCategories.Core, true).Invoke(PSLog.Format("Opening Manual Absent Popup"));
                    s.ManualAbsentActive = true;
                    s.OpenPopupUnique<PopupManualAbsent>();
                }
            });
        }

        public void CloseManualAbsentPopup()
        {
            this.WithScene<GameScene>(s => {
                PSLog.L(CommonLogCategories.Core, true).Invoke(PSLog.Format("Closing Manual Absent Popup"));
                s.ManualAbsentActive = false;
                s.ClosePopup<PopupManualAbsent>();
            });
        }

        public void RequestInviteResponse(string inviter, bool response) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("inviter", inviter);
            parms.PutBool("response", response);

            this.SendExtensionRequest(CreateExtensionRequest("room.inviteresponse", parms));
        }

        public void RequestHaveRewardAction(string actionName, int usages)
        {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("d", actionName);
            parms.PutInt("u", usages);

            this.SendExtensionRequest(CreateExtensionRequest("lobby.haveRewardAction", parms));
        }

        public void RequestInvite(string invitee, GameMode preferedMode)
        {
            RequestInvite(invitee, preferedMode?.Name);
        }

        /// <summary>
        /// Starts from GetNewRoomParams with only the preferred mode set, then adds the single
        /// invitee.
        /// </summary>
        public void RequestInvite(string invitee, string preferedMode = null)
        {
            var parms = GetNewRoomParams(null, null, null, null, null, null, null, preferedMode);

            parms.PutUtfStringArray("invitees", new []{invitee});

            if (this.FeaturesLocalizedRooms()) {
                parms.PutUtfString("lang", GetPreferedRoomLocale());
            }

            this.SendExtensionRequest(CreateExtensionRequest("room.invite", parms));
        }

        /// <summary>
        /// Chat is the "chats" room group; NotifyLobbyJoin and NotifyRoomJoin switch this
        /// subscription.
        /// </summary>
        public void RequestSubscribeChat()
        {
            RequestSubscribeGroup("chats");
        }
        public void RequestUnsubscribeChat()
        {
            RequestUnsubscribeGroup("chats");
        }
        /// <summary>
        /// Group requests also go through SendExtensionRequest, which accepts any IRequest and so
        /// gives them the same pause queueing.
        /// </summary>
        public void RequestSubscribeGroup(string group) {
            this.SendExtensionRequest(new SubscribeRoomGroupRequest(group));
        }

        public void RequestUnsubscribeGroup(string group) {
            this.SendExtensionRequest(new UnsubscribeRoomGroupRequest(group));
        }

        public void RequestResendValidationMail()
        {
            SFSObject parms = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("lobby.resendValidationMail0", parms));
        }

        /// <summary>
        /// When chat is muted, a toast is shown and nothing is sent. A positive toID makes it a
        /// direct message.
        /// </summary>
        public void SendChatMessage(string message, long toID = 0) {
            if (!IsChatEnabled)
            {
                ToastManager.FireInfoToast(string.Empty, Locales.Instance.Get("Toast.ChatDisabled"));
                return;
            }

            var sfsObject = new SFSObject();
            sfsObject.PutUtfString("m", message);
            sfsObject.PutUtfString("l", LocaleCodes.LocaleCodeChat(Locales.Instance.LocaleCode)); // Chat Language
            if (toID > 0) {
                sfsObject.PutLong("id", toID); // Destination
            }

            SendExtensionRequest(CreateExtensionRequest("lobby.message", sfsObject));
        }

        /// <summary>
        /// Only sent when the newer campaign system is off.
        /// </summary>
        public void RequestCampaignList() {
            if(!CampaignManager.GameFeaturesV2Campaigns)
            {
                SFSObject parms = SFSObject.NewInstance();
                this.SendExtensionRequest(CreateExtensionRequest("campaign.list", parms));
            }
        }

        /// <summary>
        /// "campaign.showed" serves both cases; "a" false reports a display and "a" true
        /// (RequestCampaignAccepted) an acceptance.
        /// </summary>
        public void RequestCampaignShowed(int id) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutBool("a", false);
            parms.PutInt("ad", id);

            this.SendExtensionRequest(CreateExtensionRequest("campaign.showed", parms));
        }

        public void RequestCampaignAccepted(int id) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutBool("a", true);
            parms.PutInt("ad", id);

            this.SendExtensionRequest(CreateExtensionRequest("campaign.showed", parms));
        }

        public void RequestTimeServer() {
            SFSObject parms = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("lobby.timeserver", parms));
        }

        public void RequestPrivateGameItem() {
            RequestItemsByEquipmentType("lobby.private.game", "");
        }

        public void RequestPairsGameItem() {
            RequestItemsByEquipmentType("lobby.pair.game", "");
        }

        public void RequestFastGameItem() {
            RequestItemsByEquipmentType("lobby.fast.game", "");
        }

        /// <summary>
        /// An empty zone string is sent when none is given.
        /// </summary>
        public void RequestItemsByEquipmentType(string et, string zone = "") {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("et", et);
            parms.PutUtfString("zone", zone);
            this.SendExtensionRequest(CreateExtensionRequest("store.itemsByEquipmentType", parms));
        }

        /// <summary>
        /// Replaces the cached list for the response's "et" type. A missing item array stores an
        /// empty list, and a missing "et" stores it under the empty string key.
        /// </summary>
        private void CacheItemsByEquipmentType(ServerCommand cmd) {
            (cmd.SmartFoxEvent.Params["params"] as ISFSObject).Map(parms => {
                var equipType = parms.GetString("et", string.Empty);
                var items = parms.GetArray("items");
                var itemsAsObjects = items != null ? SFSObjectWrapper<Item>.CreateFromArray(items) : new List<Item>();

                this.ItemsByEquipmentType[equipType] = itemsAsObjects;
            });
        }

        /// <summary>
        /// True only when a non-empty list is cached for the type.
        /// </summary>
        public bool HasItemsByEquipmentType(string equipmentType) {
            return this.ItemsByEquipmentType.ContainsKey(equipmentType) && this.ItemsByEquipmentType[equipmentType] != null && this.ItemsByEquipmentType[equipmentType].Count > 0;
        }
        public void RequestInventory(ItemScope scope, string equipmentType, int requestId) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutInt("s", Item.ToInt(scope));
            parms.PutBool("t", false);
            parms.PutInt("c", requestId);
            if (equipmentType != null) {
                parms.PutUtfString("et", equipmentType);
            }
            this.SendExtensionRequest(CreateExtensionRequest("store.inventory", parms));
        }

        /// <summary>
        /// Options at or below zero are left out of the request.
        /// </summary>
        public void RequestOpenInventory(int equipmentTypeInventory = -1, int firstResult = -1, int maxResults = -1) {
            SFSObject parms = SFSObject.NewInstance();
            if (equipmentTypeInventory > 0) {
                parms.PutInt("equipmentTypeInventory", equipmentTypeInventory);
            }
            if (firstResult > 0) {
                parms.PutInt("firstResult", firstResult);
            }
            if (maxResults > 0) {
                parms.PutInt("maxResults", maxResults);
            }
            this.SendExtensionRequest(CreateExtensionRequest("store.openInventory", parms));
        }

        public void RequestAchievementList(long talsavikId) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutLong("id", talsavikId);
            this.SendExtensionRequest(CreateExtensionRequest("lobby.achievedAchievements", parms));
        }

        public virtual void OpenPopupFreeCoins() {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map(currentScene => currentScene.OpenPopup<PopupFreeCoins>());
        }

        

        /// <summary>
        /// Converts the currency enum to its integer code and delegates to the private overload.
        /// </summary>
        public virtual void RequestCurrencyPacks(CurrencyType currency, string paymentMethod = null, string country= null, string zone = null) {
            RequestCurrencyPacks(CurrencyTypeConv.ToInt(currency), paymentMethod, country, zone);
        }

        /// <summary>
        /// An empty payment method falls back to the project's payment platform; country and zone
        /// are added only when given.
        /// </summary>
        private void RequestCurrencyPacks(int currency, string paymentMethod = null, string country = null, string zone = null)
        {

            SFSObject parms = SFSObject.NewInstance();
            if (string.IsNullOrEmpty(paymentMethod)) //Fallback
            {
                paymentMethod = ProjectSettings.GetPaymentPlatform();
            }
            parms.PutUtfString("pm", paymentMethod);
            if (!string.IsNullOrEmpty(country))
            {
                parms.PutUtfString("country", country);
            }
            parms.PutInt("ct", currency);
            if (zone != null) {
                parms.PutUtfString("zone", zone);
            }

            this.SendExtensionRequest(CreateExtensionRequest("currency.packs", parms));
        }

        /// <summary>
        /// Same "currency.packs" command as above but without a "ct" currency filter.
        /// </summary>
        public void RequestAllPacks(string zone = null) {
            SFSObject parms = SFSObject.NewInstance();
            var paymentMethod = ProjectSettings.GetPaymentPlatform();
            parms.PutUtfString("pm", paymentMethod);
            if (zone != null) {
                parms.PutUtfString("zone", zone);
            }

            this.SendExtensionRequest(CreateExtensionRequest("currency.packs", parms));
        }

        public virtual void ShareGame()
        {
            PSPluginController.Instance.ShareController.ShareGameLink();
        }

        public void RequestStoreBuy(Item item, CurrencyType currency) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutInt("id", item.Id);
            parms.PutInt("type", CurrencyTypeConv.ToInt(currency));
            this.SendExtensionRequest(CreateExtensionRequest("store.buy", parms));
        }

        public void RequestStoreBuy(int id, CurrencyType currency) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutInt("id", id);
            parms.PutInt("type", CurrencyTypeConv.ToInt(currency));
            this.SendExtensionRequest(CreateExtensionRequest("store.buy", parms));
        }

        public void RequestStoreUse(long id, int value = 0) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutLong("id", id);
            parms.PutInt("c", value);
            this.SendExtensionRequest(CreateExtensionRequest("store.use", parms));
        }

        public void RequestStoreGifts() {
            SFSObject parms = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("store.gifts", parms));
        }

        /// <summary>
        /// The gift id is sent as a 32-bit int.
        /// </summary>
        public void RequestAcceptGift(long giftID, bool accept) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutInt("g", (int)giftID);
            parms.PutBool("a", accept);
            this.SendExtensionRequest(CreateExtensionRequest("store.actionGift", parms));
        }

        /// <summary>
        /// Game-scoped requests like this one pass the last joined room so the server routes them
        /// to that room.
        /// </summary>
        public void RequestTimeTurnEnd() {
            SFSObject parms = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("timeTurnEnd", parms, this.GetLastJoinedRoom()));
        }

        public void RequestRankingStatus() {
            SFSObject parms = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("ranking.rankingstatus", parms));
        }

        public void RequestRankingRanking(short prev = 0) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutShort("prev", prev);
            parms.PutBool("total", false);
            this.SendExtensionRequest(CreateExtensionRequest("ranking.ranking", parms));
        }

        public void RequestGameStart() {
            SFSObject parms = SFSObject.NewInstance();
            this.SendExtensionRequest(CreateExtensionRequest("game.start", parms, this.GetLastJoinedRoom()));
        }

        public void RequestGameConfirm(bool confirm) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutBool("confirm", confirm);
            this.SendExtensionRequest(CreateExtensionRequest("game.confirm", parms, this.GetLastJoinedRoom()));
        }

        public void RequestGamePartner(long talsavikId) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutLong("id", talsavikId);
            this.SendExtensionRequest(CreateExtensionRequest("game.partner", parms, GetLastJoinedRoom()));
        }

        public void RequestGuestRoom(string name, string password) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("roomName", name);
            if (!string.IsNullOrEmpty(password)) {
                parms.PutUtfString("password", password);
            }
            SendExtensionRequest(CreateExtensionRequest("room.guest", parms));
        }

        public void RequestRoomMatch(string psMatch) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("psMatch", psMatch);
            SendExtensionRequest(CreateExtensionRequest("room.match", parms));
        }

        /// <summary>
        /// An idBen of -1 or lower is left out. "inviteAllFriendsDirectPrize" first sends a
        /// separate "social.invite" action with the same count, and the action name itself travels
        /// in the "d" key.
        /// </summary>
        public void RequestLobbyAction(string action, int n, int idBen = -1) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("d", action);
            parms.PutInt("u", n);
            if (idBen > -1)
            {
                parms.PutInt("idBenefit", idBen);
            }
            if(action.Equals("inviteAllFriendsDirectPrize")) {
                RequestLobbyAction("social.invite", n);
            }

            RequestLobbyAction(action, parms);
        }

        /// <summary>
        /// Sends the parameters as given; the action name has to be in them already.
        /// </summary>
        public void RequestLobbyAction(string action, ISFSObject parameters) {
            SendExtensionRequest(CreateExtensionRequest("lobby.action", parameters));
        }

        /// <summary>
        /// The promo is cleared from the deep link only when the grant request was sent or queued,
        /// so it is retried later otherwise.
        /// </summary>
        public void RequestDeepLinkPromo()
        {
            DeepLink deepLink = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentDeepLink;
            if (deepLink != null && deepLink.Promo != null) {
                if (RequestGrantFastPromo(deepLink.Promo)) {
                    deepLink.SetPromo(null);                    
                }
            }
        }

        public bool RequestGrantFastPromo(string uid)
        {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("promo", uid);

            return SendExtensionRequest(CreateExtensionRequest("campaign.grantFastPromo", parms));
        }

        /// <summary>
        /// Both outcomes clear the friend link. Success refreshes the friend list; failure shows
        /// the expired message in the current scene.
        /// </summary>
        public void PutDeepLinkFriendLink() {
            DeepLink deepLink = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentDeepLink;
            if (deepLink != null && deepLink.FriendLink != null) {
                PSLog.L(CommonLogCategories.Friends, true).Invoke(PSLog.Format("Friend link", deepLink.FriendLink));
                FriendListManager.Instance.PutFriendLink(deepLink.FriendLink,
                    () =>
                    {
                        deepLink.SetFriendLink(null);
                        RequestLobbyListFriends();
                    },
                    () =>
                    {
                        deepLink.SetFriendLink(null);
                        Scene scene = GameController.GetCurrentScene();
                        if (scene != null) {
                            scene.ShowExpiredMessage();
                        }
                    });
            } else {
                PSLog.L(CommonLogCategories.Friends, true).Invoke(PSLog.Format("Friend link null"));
            }
        }

        public void RequestDoubleOrNothingStatus() {
            SFSObject parms = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("doubleOrNothing.status", parms, GetLastJoinedRoom()));
        }

        public void RequestDoubleOrNothingExecute(bool accept, int attempts = 1) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutBool("play", accept);
            parms.PutInt("attempts", attempts);
            SendExtensionRequest(CreateExtensionRequest("doubleOrNothing.execute", parms, GetLastJoinedRoom()));
        }

        /// <summary>
        /// The currency enum is sent as its integer value.
        /// </summary>
        public void RequestDeleteCurrency(string reason, long tip, CurrencyType currency) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("reason", reason);
            parms.PutLong("amount", tip);
            parms.PutInt("currencyType", (int)currency);
            SendExtensionRequest(CreateExtensionRequest("lobby.deleteCurrency", parms));
        }

        public void SendLobbyReport(string userMessage, string chatText) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("m", userMessage);
            parms.PutUtfString("h", chatText);
            SendExtensionRequest(CreateExtensionRequest("lobby.report", parms));
        }

        public void RequestChangeNickName(string newNick, bool test = false)
        {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("nickname",newNick);
            parms.PutBool("test", test);
            SendExtensionRequest(CreateExtensionRequest("lobby.changeNickname", parms));
        }

        public void RequestTournamentInfo(int idRound) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutInt("idRound", idRound);
            SendExtensionRequest(CreateExtensionRequest("tournament.info", parms));
        }

        public void RequestTournamentInfo() {
            SFSObject parms = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("tournament.info", parms));
        }

        public void RequestTournamentNext() {
            SFSObject parms = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("tournament.next", parms));
        }

        public void RequestTournamentJoin() {
            SFSObject parms = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("tournament.join", parms));
        }

        public void RequestRoomPlayTournament() {
            SFSObject parms = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("room.playTournament", parms));
        }

        public void RequestIncreaseBet(long amountToIncrease) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutLong("coins", amountToIncrease);
            SendExtensionRequest(CreateExtensionRequest("game.increaseBet", parms, GetLastJoinedRoom()));
        }

        public void RequestIncreaseBetResponse(bool accept) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutBool("accept", accept);
            SendExtensionRequest(CreateExtensionRequest("game.increaseBetResponse", parms, GetLastJoinedRoom()));
        }
        #endregion

        /// <summary>
        /// Returns -1 for a missing or empty round list. Otherwise it returns the index after the
        /// last round whose end is before AdjustedServerTime. With three rounds of which the first
        /// two have ended it returns 2, and with all three ended it returns 3.
        /// </summary>
        public static int GetTournamentNextRound(Tournament tournament) {
            int nextRound = -1;
            GameClient gameClient = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
            if (tournament != null && tournament.Rounds != null && tournament.Rounds.Count > 0) {
                nextRound = 0;
                for (int i = 0; i < tournament.Rounds.Count; i++) {
                    TournamentRound round = tournament.Rounds[i];
                    if (round.End < gameClient.AdjustedServerTime) {
                        nextRound = i + 1;
                    }
                }
            }
            return nextRound;
        }

        /// <summary>
        /// Spends the configured tip price when the player has enough of that currency; otherwise
        /// it requests currency packs in that currency.
        /// </summary>
        public void PalomasTips()
        {
            var price = GetPalomasTipPrice();
            var currency = GetPalomasTipCurrency();

            if (Player.UserVariables.HasEnoughCurrency(currency, price))
            {
                RequestDeleteCurrency(DEL_CURRENCY_TIPS, price, currency);
            }
            else
            {
                RequestCurrencyPacks(currency);
            }
        }

        /// <summary>
        /// The configuration entry is chosen by the player's test group index over the number of
        /// entries; 900 is used when no "palomastips" configuration exists.
        /// </summary>
        public int GetPalomasTipPrice()
        {
            var delCurrency = DefaultGameServerSettings.GetDeleteCurrencyByName("palomastips");
            if (delCurrency != null)
            {
                var currencyconfigIndex = Player.UserVariables.GetTestANIndex(delCurrency.Configurations.Count());
                var conf = delCurrency.Configurations.ElementAt(currencyconfigIndex);
                return conf.Amount;
            }
            return 900;
        }

        public CurrencyType GetPalomasTipCurrency()
        {
            var delCurrency = DefaultGameServerSettings.GetDeleteCurrencyByName("palomastips");
            if (delCurrency != null)
            {
                var currencyconfigIndex = Player.UserVariables.GetTestANIndex(delCurrency.Configurations.Count());
                var conf = delCurrency.Configurations.ElementAt(currencyconfigIndex);
                return CurrencyTypeConv.FromInt(conf.Currency) ?? CurrencyType.Coins;
            }
            return CurrencyType.Coins;
        }

        /// <summary>
        /// Same selection as the tip price, for any configured reason, falling back to
        /// defaultValue.
        /// </summary>
        public long GetDelCurrencyPrice(string reason, long defaultValue)
        {
            var delCurrency = DefaultGameServerSettings.GetDeleteCurrencyByName(reason);
            if (delCurrency != null)
            {
                var currencyconfigIndex = Player.UserVariables.GetTestANIndex(delCurrency.Configurations.Count());
                var conf = delCurrency.Configurations.ElementAt(currencyconfigIndex);
                return conf.Amount;
            }
            return defaultValue;
        }

        /// <summary>
        /// defaultValue is used only when no configuration exists; a found configuration whose
        /// currency code does not convert yields Coins.
        /// </summary>
        public CurrencyType GetDelCurrencyCurrency(string reason, CurrencyType defaultValue)
        {
            var delCurrency = DefaultGameServerSettings.GetDeleteCurrencyByName(reason);
            if (delCurrency != null)
            {
                var currencyconfigIndex = Player.UserVariables.GetTestANIndex(delCurrency.Configurations.Count());
                var conf = delCurrency.Configurations.ElementAt(currencyconfigIndex);
                return CurrencyTypeConv.FromInt(conf.Currency) ?? CurrencyType.Coins;
            }
            return defaultValue;
        }

        /// <summary>
        /// Benefit lookups return null or false while there is no Player.
        /// </summary>
        public Benefit FindBenefit(string description) {
            return this.Player == null ? null : this.Player.FindBenefit(description);
        }

        public Benefit FindBenefit(Benefit.BenefitDesc description) {
            return this.Player == null ? null : this.Player.FindBenefit(description);
        }

        public bool HasBenefit(string description) {
            return this.Player != null && this.Player.HasBenefit(description);
        }

        public bool HasBenefit(Benefit.BenefitDesc description) {
            return this.Player != null && this.Player.HasBenefit(description);
        }

        /// <summary>
        /// Hook called whenever the Player raises OnBenefitsUpdated; it does nothing unless a
        /// subclass overrides it.
        /// </summary>
        protected virtual void OnPlayerBenefitsUpdated() {
            // Not Implemented
        }

        /// <summary>
        /// Subclasses return their shouter and animation manager; a null result only triggers a
        /// warning in StartupSubsystems.
        /// </summary>
        protected virtual IShouter SpawnShouter()
        {
            return null;
        }

        protected virtual IAnimationManager SpawnAnimationManager()
        {
            return null;
        }

        /// <summary>
        /// Called from OnAwake. Shouter and animation manager come from the overridable factories,
        /// the settings managers from SubsystemRegistry, and each missing one is logged as a
        /// warning.
        /// </summary>
        private void StartupSubsystems()
        {
            Shouter = SpawnShouter();
            if (Shouter == null) { PSLog.W(CommonLogCategories.Shouter,true).Invoke(PSLog.Format("Failed to spawn shouter for game. Common shouter logic won't run!")); }
            AnimManager = SpawnAnimationManager();
            if(AnimManager == null) { PSLog.W(CommonLogCategories.AnimationManager, true).Invoke(PSLog.Format("Failed to spawn AnimationManager for game. Common animation logic won't run!")); }
            UserSettingsManager = SubsystemRegistry.UserSettingsManager;
            if (UserSettingsManager == null) { PSLog.W(CommonLogCategories.UserSettings, true).Invoke(PSLog.Format("Failed to spawn UserSettingsManager for game. User settings might be broken or unusable!")); }
            ServerSettingsManager = SubsystemRegistry.ServerSettingsManager;
            if (ServerSettingsManager == null) { PSLog.W(CommonLogCategories.GlobalProperties, true).Invoke(PSLog.Format("Failed to spawn ServerSettingsManager for game. User settings might be broken or unusable!")); }
        }

        /// <summary>
        /// Requires a UserSettingsManager; SaveOnly writes the settings without a full sync.
        /// </summary>
        public static void SaveUserSettings(Action<bool> onFinished = null)
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.UserSettingsManager.SyncSettings(SyncSettingsState.SaveOnly, onFinished);
        }

        public static void LoadLocalSettings()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.UserSettingsManager.LoadLocalSettings();
        }

        public virtual void RequestAdminAction(string action) {
            SFSObject parms = SFSObject.NewInstance();
            parms.PutUtfString("value", action);
            SendExtensionRequest(CreateExtensionRequest("lobby.admin", parms));
        }

        /*
         * Remote log
         */

        public void StartAdminServer() {
            // Creates the admin server once and calls Init whenever it is not listening.
            if (this.adminServer == null || !this.adminServer.IsListening) {
                if (this.adminServer == null) {
                    this.adminServer = new NetAdminServer("AdminServer");
                }
                this.adminServer.Init();
            }
        }

        public void StopAdminServer() {
            // Only a listening server is closed and released; a server that is not listening keeps
            // its instance for the next StartAdminServer.
            if (this.adminServer != null && this.adminServer.IsListening) {
                this.adminServer.Close();
                this.adminServer = null;
            }
        }

        public bool IsAdminServerActive() {
            return this.adminServer != null && this.adminServer.IsListening;
        }

        public bool IsRemoteLogActive() {
            return this.adminServer != null && this.adminServer.EnableRemoteLog;
        }

        /// <summary>
        /// No effect while there is no admin server.
        /// </summary>
        public void EnableRemoteLog(bool enable) {
            if (this.adminServer != null) {
                this.adminServer.EnableRemoteLog = enable;
            }
        }

        public void ToggleRemoteLog() {
            this.EnableRemoteLog(!this.IsRemoteLogActive());
        }

        /*
         * Admin Menu
         */
        private void OpenAdminMenu() {
            // Opens at most one menu and only for admin players. It records in PlayerPrefs that
            // the menu was open.
            if (this.adminMenu == null && this.IsPlayerAdmin()) {
                this.adminMenu = UnityEngine.Object.Instantiate(Redirector.LoadResource("Prefabs/Admin/OldAdminMenu")) as GameObject;
 
                PlayerPrefs.SetInt(ADMIN_MENU_PREF, 1);
                enableAdminMenu = true;
            }
        }

        /// <summary>
        /// Destroys the menu and clears the flag. With forceClose, as on login and logout, the
        /// saved preference keeps saying the menu was open.
        /// </summary>
        private void CloseAdminMenu(bool forceClose = false) {
            if (this.adminMenu != null) {
                Utils.Destroy(this.adminMenu);
                if (!forceClose) {
                    PlayerPrefs.SetInt(ADMIN_MENU_PREF, 0);
                }
            }
            enableAdminMenu = false;
        }

        /// <summary>
        /// Guarded by a lock, so SendAdminCommand can add entries while HandleAdminCommands copies
        /// them; the handlers themselves run on the update loop.
        /// </summary>
        private List<AdminCommand> deferredAdminCommands = new List<AdminCommand>();

        public void SendAdminCommand(AdminCommand command)
        {
            lock (deferredAdminCommands)
            {
                this.deferredAdminCommands.Add(command);
            }
        }
        /// <summary>
        /// Removing the delegate first means registering the same listener twice leaves only one
        /// copy in the multicast.
        /// </summary>
        public void RegisterAdminCommand(AdminCommandType command, OnAdminCommandDelegate listener)
        {
            UnregisterAdminCommand(command, listener);
            if (!adminCommandListeners.ContainsKey(command))
            {
                adminCommandListeners.Add(command, listener);
            }
            else
            {
                adminCommandListeners[command] += listener;
            }
        }

        public void UnregisterAdminCommand(AdminCommandType command, OnAdminCommandDelegate listener)
        {
            if (adminCommandListeners.ContainsKey(command))
            {
                adminCommandListeners[command] -= listener;
            }
        }

        public bool IsAdminMenuEnabled() {
            return EnableAdminMenu && IsPlayerAdmin();
        }

        /// <summary>
        /// For non-admin players it returns before touching the queue, so deferred commands are
        /// kept until an admin is logged in.
        /// </summary>
        private void HandleAdminCommands()
        {
            if (!IsPlayerAdmin())
            {
                return; // Sanity check
            }

            List<AdminCommand> commandsToFire = null;
            lock (deferredAdminCommands)
            {
                if (deferredAdminCommands.Count > 0)
                {
                    // The batch is copied and cleared under the lock, and the handlers run outside
                    // it, so a handler can queue new commands without blocking.
                    commandsToFire = new List<AdminCommand>(deferredAdminCommands);
                    deferredAdminCommands.Clear();
                }
            }
            if (commandsToFire != null)
            {
                foreach (AdminCommand command in commandsToFire)
                {
                    OnAdminCommandDelegate d;
                    if (adminCommandListeners.TryGetValue(command.Type, out d))
                    {
                        if (d != null) d(command);
                    }
                }
            }
        }

        /// <summary>
        /// Non-admins get NoAdminMenu. The connection is killed only when connected or connecting;
        /// every other case finishes with Error.
        /// </summary>
        public void AdminKillConnection(AdminCommand command)
        {
            if (!IsPlayerAdmin())
            {
                command.FinishCommand(AdminCommandResponseType.NoAdminMenu);
                return;
            }
            var result = AdminCommandResponseType.Error;
            if (this.smartfox != null)
            {
                if (this.smartfox.IsConnected || this.smartfox.IsConnecting)
                {
                    PSLog.W(CommonLogCategories.Admin, true).Invoke(PSLog.Format("DEBUG: Killing Connection"));
                    this.smartfox.KillConnection();
                    result = AdminCommandResponseType.Success;
                }
            }
            command.FinishCommand(result);
        }

        public void AdminToggleSFSDebug()
        {
            if (this.smartfox != null)
            {
                this.smartfox.Debug = !this.smartfox.Debug;
            }
        }

        public void ToggleAdminMenu()
        {
            GameClient.EnableAdminMenu = !GameClient.EnableAdminMenu;
        }

        /// <summary>
        /// The prefab is stored from the load callback; OpenPopupCurrencyAdded spawns particles
        /// only if the field is already set when it checks.
        /// </summary>
        protected virtual void LoadCoinsParticles() {
            PrefabSpawner.Load("Particles/ParticlesCoins", StringAssetRefType.Resources, delegate (GameObject obj) {
                this.coinsParticles = obj;
            });
        }

        protected virtual void LoadCreditsParticles() {
            PrefabSpawner.Load("Particles/ParticlesCredits", StringAssetRefType.Resources, delegate (GameObject obj) {
                this.creditsParticles = obj;
            });
        }

        protected virtual void LoadExpParticles() {
            PrefabSpawner.Load("Particles/ParticlesExperience", StringAssetRefType.Resources, delegate (GameObject obj) {
                this.expParticles = obj;
            });
        }

        /// <summary>
        /// Handles Coins, Credits and Exp; other currency types do nothing. Each case loads its
        /// particles if needed, raises OnPopupCurrencyAddedOpened, then spawns the particles under
        /// the current scene when they are available.
        /// </summary>
        public virtual void OpenPopupCurrencyAdded(CurrencyType type, int amount = 0) {
            Scene scene = GameController.GetCurrentScene();
            if (scene != null) {
                switch (type) {
                    case CurrencyType.Coins: {
                        	if (this.coinsParticles == null) {
                           		this.LoadCoinsParticles();
                        	}

                        	this.PopupCurrencyAddedNotify();

                            if (this.coinsParticles != null) {
                                PrefabSpawner.Instantiate(this.coinsParticles, scene.transform);
                            }
                        }
                        break;

                    case CurrencyType.Credits: {
                        	if (this.creditsParticles == null) {
                           		this.LoadCreditsParticles();
                        	}

                        	this.PopupCurrencyAddedNotify();

                            if (this.creditsParticles != null) {
                                PrefabSpawner.Instantiate(this.creditsParticles, scene.transform);
                            }
                        }
                        break;

                    case CurrencyType.Exp: {
                            if (this.expParticles == null) {
                                this.LoadExpParticles();
                            }

                            this.PopupCurrencyAddedNotify();

                            if (this.expParticles != null) {
                                PrefabSpawner.Instantiate(this.expParticles, scene.transform);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Raises OnPopupCurrencyAddedOpened when it has subscribers.
        /// </summary>
        protected void PopupCurrencyAddedNotify(){
            if(OnPopupCurrencyAddedOpened !=null)
            {
                OnPopupCurrencyAddedOpened();
            }
        }

        /// <summary>
        /// Called by CameraFreezeMutex through the hooks set in SetupSceneMutexes.
        /// </summary>
        private void OnFreezeCamera() {
            GameController.GetCurrentScene().Map(currentScene => currentScene.OnFreezeCamera());
        }

        private void OnUnfreezeCamera() {
            GameController.GetCurrentScene().Map(currentScene => currentScene.OnUnfreezeCamera());
        }

        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            base.OnTravelToSceneStarted(prevScene, newScene);
            
        }
        #endregion BACKEND ACTIONS

        public virtual void OnInitialBundleDownloaded(AssetBundleManager.MasterBundleConfig masterBundle)
        {
            InitialMasterBundle = masterBundle;
        }

        /// <summary>
        /// Builds GameModes; calls that look up modes depend on this having run.
        /// </summary>
        public virtual void OnInitialSetupFinished()
        {
            GameModes = InitGameModes();
        }

        [Obsolete("Please use GameBundleHelper.GetMasterBundle() instead")]
        public static AssetBundleManager.MasterBundleConfig GetMasterBundle(string masterBundle) {
            // Wraps the master bundle configuration whose name matches case-insensitively.
            return AssetBundleManager.MasterBundleConfig.CreateOrNull(FindMasterBundleWithName(masterBundle));
        }

        [Obsolete("Please use GameBundleHelper.HasMasterBundle() instead")]
        public static bool HasMasterBundle(string masterBundle)
        {
            // The name comparison ignores letter case.
            foreach (var bundle in BundleServerSettings.MasterBundles)
            {
                if (bundle.BundleName.EqualsIgnoreCase(masterBundle))
                {
                    return true;
                }
            }
            return false;
        }

        [Obsolete("Please use GameBundleHelper.FindMasterBundleWithName() instead")]
        private static MasterBundleHash FindMasterBundleWithName(string masterBundle)
        {
            foreach (var bundle in BundleServerSettings.MasterBundles)
            {
                if (bundle.BundleName.EqualsIgnoreCase(masterBundle))
                {
                    return bundle;
                }
            }
            return null;
        }

        /// <summary>
        /// Acts only on a "turnGame" entry. Each room option is passed only when its key is
        /// present, and "extraParams" is converted to an SFSObject through JSON. The "room.play"
        /// request is sent after the travel intro completes.
        /// </summary>
        public virtual void RoomPlay(Hashtable roomPlayData)
        {
            if (!roomPlayData.ContainsKey("turnGame"))
            {
                return;
            }
            var turnGameData = roomPlayData.GetHash("turnGame", new Hashtable());
            int? numUsers = turnGameData.ContainsKey("numUsers") ? (int?)turnGameData.GetInt("numUsers", 2) : null;
            long? coinsl = turnGameData.ContainsKey("coinsl") ? (long?)turnGameData.GetLong("coinsl", 6000) : null;
            bool? privateGame = turnGameData.ContainsKey("private") ? (bool?)turnGameData.GetBool("private", false) : null;
            bool? roundsGame = turnGameData.ContainsKey("rounds") ? (bool?)turnGameData.GetBool("rounds", false) : null;
            bool? pairs = turnGameData.ContainsKey("pairs") ? (bool?)turnGameData.GetBool("pairs", false) : null;
            bool? fast = turnGameData.ContainsKey("fast") ? (bool?)turnGameData.GetBool("fast",false) : null;
            var gameMode = !turnGameData.ContainsKey("gameMode") ? null : turnGameData.GetString("gameMode",null);
            SFSObject parms = GetNewRoomParams(numUsers, coinsl, privateGame, roundsGame, pairs, fast, null, gameMode);
            if (turnGameData.ContainsKey("extraParams"))
            {
                parms.PutSFSObject("extraParams", SFSObject.NewFromJsonData(turnGameData.GetHash("extraParams", new Hashtable()).ToJSONString()));
            }
            Traveler.Instance.PerformIntro(new Traveler.TravelStyle(1, Color.black, true), delegate () {
                SendExtensionRequest(CreateExtensionRequest("room.play", parms));
            });
        }

        /// <summary>
        /// Needs a SmartFox instance and lists only rooms of a group the client is subscribed to.
        /// </summary>
        public List<Room> GetSubscribedGroupRoomListByGroupName(string groupName)
        {
            return smartfox.RoomManager.GetRoomListFromGroup(groupName);
        }
        #region iOS background crash workaround
        /// <summary>
        /// Going to the background starts a pause cycle through DisconnectOnPause; coming back runs
        /// ReconnectOnPause.
        /// </summary>
        protected override void OnPause(bool pauseStatus)
        {
            IsPaused = pauseStatus;
            if(pauseStatus)
            {
                DisconnectOnPause();
            }
            else
            {
                ReconnectOnPause();
            }
        }

        /// <summary>
        /// ON iOS it crashes if you stay in background during some code
        /// It goes WatchDogTimeout death, so we need to put some safeguards for this
        /// Please follow message: Crash with WatchDogTimeout exit code done in 18.0.8
        /// Please contact https://developer.apple.com/forums/thread/645937
        /// 
        ///**Timeout Milliseconds may change
        ///This is a known issue where we are aware that applications may eventually be subject to stricter background time limits, we don't have an update on when this may come to pass (and it has been like this for more than 3 years already so don't hold your breath that this will change anytime soon).
        ///
        ///This is a watchdog timeout (WDT) present in armv7 devices that is triggered by an app not reporting an event within the expected timeframe.
        ///
        ///The particular end reason we see being given is WatchDogTimeout in <code>0x8badf00d</code> which means: 
        ///* 0x8badf00d - App failed to indicate within its timeout when it was foregrounded or backgrounded, or when the system was shutting down.
        ///
        ///Unfortunately there is no other way around that these stricter rules are being applied to applications that stay in the background for too long.
        ///
        ///As such, a possible solution to work around this issue is to free any resources when your application enters the background (and subsequently re-acquire them when the application is brought back to the foreground) so that the application doesn't exceed the allotted time to respond to suspension events and avoid the application being terminated.
        ///
        ///Unfortunately it is unclear of the exact amount of time the watchdog timer remains active so it is hard to advise a set amount of time an application can remain in the background for.
        ///
        ///While these devices are 32-bit, we are looking to follow the 64-bit requirements on those devices that are capable of supporting 64-bit, including releasing this restriction.
        ///
        ///If you are still seeing this on 64-bit devices and have captured more telemetry, can you please submit a new feedback.
        ///
        /// </summary>
        void DisconnectOnPause()
        {
            // Starts a pause cycle only while connected and not already pausing. A negative
            // DisconnectOnPauseMs only marks the pause, so sends are queued but the socket stays
            // open. Zero drops the socket at once, and a positive value drops it from a one-shot
            // timer after that many milliseconds. For example, 2000 with ReconnectAfterPauseMs
            // 60000 drops the socket two seconds after the pause.
            if(smartfox !=null && IsTheoreticallyConnected && !IsPausedInProgress)
            {
                var KillConnectionOnBackground = DefaultGameServerSettings.DisconnectOnPauseMs;

                if (disconnectTimer != null)
                { disconnectTimer.Close(); }
                pauseTimestamp = TimeUtils.GetUtcTimeNow();
                managedReconnection = null;
                IsPausedInProgress = true;

                //Miliseconds to force disconnection and avoid crash, temporal a rbitrary number
                if (KillConnectionOnBackground < 0) { return; }
                // The instance current at pause time is captured, so the callback acts on that
                // socket even if the field is replaced later.
                var currentSFS = smartfox;
                // System.Timers.Timer raises Elapsed on a thread pool thread. The callback drops
                // the socket only while the pause is still within ReconnectAfterPauseMs and stores
                // the reconnect action in managedReconnection.
                ElapsedEventHandler killConnection = (object sender, ElapsedEventArgs e) =>
                {
                    if((TimeUtils.GetUtcTimeNow() - pauseTimestamp).TotalMilliseconds <= DefaultGameServerSettings.ReconnectAfterPauseMs)
                    {
                        PSLog.L(CommonLogCategories.Core, true).Invoke(PSLog.Format("Forcing socket disconnection"));
                        managedReconnection = SmartFoxUtils.ManagedSocketDisconnectAndReconnect(currentSFS);
                    }
                };

                if (KillConnectionOnBackground == 0)
                {
                    killConnection(null, null);
                    return;
                }
                disconnectTimer = new Timer(KillConnectionOnBackground);
                disconnectTimer.Elapsed += killConnection;
                // AutoReset false makes the timer fire only once per pause.
                disconnectTimer.AutoReset = false;
                disconnectTimer.Enabled = true;
                disconnectTimer.Start();
            }
        }

        /// <summary>
        /// Also called from OnConnectionLost when the app returns during a pause cycle. It ensures
        /// a SmartFox instance exists and closes the pending timer so a drop cannot fire after the
        /// resume. It then ends the pause cycle before choosing how to recover.
        /// </summary>
        void ReconnectOnPause()
        {
            if (smartfox == null)
            {
                smartfox = CreateSmartFoxInstance();
            }

            if (IsPausedInProgress)
            {
                if (disconnectTimer != null)
                {
                    disconnectTimer.Close();
                    disconnectTimer = null;
                }

                IsPausedInProgress = false;
                Scene.UnblockInputStatic();

                // The elapsed pause time picks the recovery path. Past ReconnectAfterPauseMs, the
                // SFS session is rebuilt through the connection layer. Otherwise, a socket dropped
                // by the timer is revived through the stored managed reconnection. If neither
                // applies, the socket was never dropped. Requests queued during the pause are sent
                // once the socket is back.
                if ((TimeUtils.GetUtcTimeNow() - pauseTimestamp).TotalMilliseconds > DefaultGameServerSettings.ReconnectAfterPauseMs)
                {
                    PSLog.L(CommonLogCategories.Core, true).Invoke(PSLog.Format("Returned from pause after long time, reconnecting"));
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.Reconnect(DisconnectionFlag.SfsOnly, _ => ProcessPendingPausedRequests());
                }else
                if (managedReconnection != null)
                {
                    PSLog.L(CommonLogCategories.Core, true).Invoke(PSLog.Format("Returned from pause after a fast socket disconnect"));
                    // The socket is revived and a connection retry is simulated, so the connection
                    // layer follows the same path as a normal retry.
                    managedReconnection.SafeInvoke();
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.SimulateConnectionRetry();
                }
                else
                {
                    PSLog.L(CommonLogCategories.Core, true).Invoke(PSLog.Format("Returned from pause without disconnect"));
                    ProcessPendingPausedRequests();
                }
            }
        }
        #endregion

    }
}
