/*
 * Defines the main game settings group and the tree of Hashable types it is built from: host
 * routes and URLs, notifications, reporter, chat, Facebook permissions, game options, themes and
 * currency-removal tables. Each value sits in a private field tagged with HashableField and is
 * exposed through a read-only property. DefaultGameServerSettings adds static properties that read
 * from Instance, so callers reach settings without holding an object. Beyond getters, the only
 * logic is in GetDeleteCurrencyByName, NotificationsConfiguration.FromHash and the music lookup of
 * ThemePresets.
 */
using System.Collections;

namespace TaldaRio.Settings {
    /// <summary>
    /// Every static accessor returns the stored reference from Instance, so the arrays and nested
    /// objects it hands out are the live settings and not copies; editing one changes what all
    /// other readers see.
    /// </summary>
    public class DefaultGameServerSettings : GameServerSettings<DefaultGameServerSettings, DefaultGameServerSettingsChangedEvent> {
        // © Configuration

        [HashableField("configuration", null, "Configuration")]
        private GameConfiguration configuration;

        /// <summary>
        /// The field has no initializer, so this is null on a fresh object; the same holds for
        /// Options, DeleteCurrency and Theme below.
        /// </summary>
        public static GameConfiguration Configuration {
            get {
                return Instance.configuration;
            }
        }

        // © Options

        [HashableField("options", null, "Options")]
        private GameOptions options;

        public static GameOptions Options {
            get {
                return Instance.options;
            }
        }

        // © Delete Currency

        [HashableField("delete_currency", null, "DeleteCurrency")]
        private DeleteCurrencyHash[] deleteCurrency;

        /// <summary>
        /// GetDeleteCurrencyByName reads this array directly, so it must be non-null before that
        /// lookup runs.
        /// </summary>
        public static DeleteCurrencyHash[] DeleteCurrency {
            get {
                return Instance.deleteCurrency;
            }
        }

        /// <summary>
        /// A linear scan that returns the first entry whose name equals the argument under ordinal,
        /// case-sensitive comparison. E.g. with entries named "a" and "b", a lookup of "b" returns
        /// the second entry and "B" returns null. A null name never matches, because
        /// string.Equals(null) is false.
        /// </summary>
        public static DeleteCurrencyHash GetDeleteCurrencyByName(string name) {
            foreach (DeleteCurrencyHash hash in DeleteCurrency) {
                if (hash.DeleteCurrencyName.Equals(name)) {
                    return hash;
                }
            }

            return null;
        }

        // © Themes

        [HashableField("theme", null, "Theme")]
        private ThemeOptions theme;

        public static ThemeOptions Theme {
            get {
                return Instance.theme;
            }
        }

        // © Cache Version

        [HashableField("cache_version", 0, "CacheVersion")]
        private int cacheVersion;

        public static int CacheVersion {
            get {
                return Instance.cacheVersion;
            }
        }

        // © New ranking active

        [HashableField("new_ranking_active", false, "NewRankingActive")]
        private bool newRankingActive;

        public static bool NewRankingActive {
            get {
                return Instance.newRankingActive;
            }
        }

        // © Campaign web view cache version

        [HashableField("cache_campaing_webview", 0, "CacheCampaingWebView")]
        private int cacheCampaingWebView;

        public static int CacheCampaingWebView {
            get {
                return Instance.cacheCampaingWebView;
            }
        }

        //Revision Key
        [HashableField("review_version", -1, "ReviewVersion")]
        private int reviewVersion = -1;

        public static int ReviewVersion {
            get {
                return Instance.reviewVersion;
            }
        }

        /// <summary>
        /// The initializer holds four ascending values while the attribute default is null; the
        /// static getter hands out this same array instance.
        /// </summary>
        [HashableField("bet_sprite_segments", null, "BetSpriteSegments")]
        private int[] betSpriteSegments = new[] { 13000, 30000, 80000, 150000 };

        public static int[] BetSpriteSegments {
            get {
                return Instance.betSpriteSegments;
            }
        }

        //Lobby Tutorial count
        [HashableField("lobby_tutorial_max_step", 3, "LobbyTutorialMaxStep")]
        private int lobbyTutorialMaxStep = 3;
        public static int LobbyTutorialMaxStep {
            get {
                return Instance.lobbyTutorialMaxStep;
            }
        }

        //Minimum bet amount to allow game start
        [HashableField("minimum_bet_amount_matchlisting", 10000, "MinimumBetAmountMatchListing")]
        private long minimumBetAmountMatchListing = 10000;
        public static long MinimumBetAmountMatchListing {
            get {
                return Instance.minimumBetAmountMatchListing;
            }
        }

        // Disconnect the player anter being paused longer that this time (ms)
        [HashableField("disconnect_on_pause_ms", 20*1000, "DisconnectOnPauseMs")]
        private int disconnectOnPauseMs = 20*1000;
        /// <summary>
        /// 20*1000 is 20000 ms, i.e. 20 seconds; the initializer and the attribute default use the
        /// same expression, so the two agree.
        /// </summary>
        public static int DisconnectOnPauseMs {
            get { return Instance.disconnectOnPauseMs; }
        }

        // Try to reconnect after being paused longer that this time (ms)
        [HashableField("reconnect_after_pause_ms", 60*1000, "ReconnectAfterPauseMs")]
        private int reconnectAfterPauseMs = 60*1000;
        /// <summary>
        /// 60*1000 is 60000 ms, one minute, which is three times the disconnect threshold above.
        /// </summary>
        public static int ReconnectAfterPauseMs {
            get { return Instance.reconnectAfterPauseMs; }
        }
    }

    /// <summary>
    /// One named entry of the delete_currency list; GetDeleteCurrencyByName matches the argument
    /// against DeleteCurrencyName. The name field starts initialized, so on a fresh object it is
    /// not null.
    /// </summary>
    public class DeleteCurrencyHash : Hashable {
        /// <summary>
        /// Null on a fresh object; each element pairs an Amount with a Currency.
        /// </summary>
        [HashableField("configurations", null, "Configurations")]
        private DeleteCurrencyConfiguration[] configurations;

        [HashableField("name", "", "Name")]
        private string deleteCurrencyName = string.Empty;

        public string DeleteCurrencyName {
            get {
                return deleteCurrencyName;
            }
        }

        public DeleteCurrencyConfiguration[] Configurations {
            get {
                return configurations;
            }
        }
    }

    /// <summary>
    /// Both values are plain ints and start at 0, which matches their attribute defaults.
    /// </summary>
    public class DeleteCurrencyConfiguration : Hashable {
        [HashableField("amount", 0, "Amount")]
        private int amount;

        [HashableField("currency", 0, "Currency")]
        private int currency;

        public int Amount {
            get {
                return amount;
            }
        }

        public int Currency {
            get {
                return currency;
            }
        }
    }

    /* DefaultGameConfigFile */

    public class GameConfiguration : Hashable {
        /// <summary>
        /// HostRoutes stays a raw Hashtable and not a typed Hashable. The nested notifications,
        /// reporter, chat and facebook objects have no initializers and are null on a fresh object,
        /// while every URL string and flag here starts at the value its attribute lists.
        /// </summary>
        [HashableField("hostroutes", null, "HostRoutes")]
        private Hashtable hostRoutes;

        [HashableField("static_content_server_url", "", "StaticContentServerUrl")]
        private string staticContentServerUrl = string.Empty;

        [HashableField("item_store_server_url", "html5/itemshop/index.html", "ItemStoreServerUrl")]
        private string itemStoreServerUrl = "html5/itemshop/index.html";

        [HashableField("avatar_api_url", "", "AvatarApiUrl")]
        private string avatarApiUrl = string.Empty;

        [HashableField("notifications", null, "Notifications")]
        private NotificationsConfiguration notifications;

        [HashableField("reporter", null, "Reporter")]
        private ReporterConfiguration reporter;

        [HashableField("chat", null, "Chat")]
        private ChatConfiguration chat;

        [HashableField("facebook", null, "Facebook")]
        private FacebookConfiguration facebook;

        [HashableField("auto_login_config", AutoLoginConfiguration.FacebookOnly, "AutoLoginConfig")]
        private AutoLoginConfiguration autoLoginConfig = AutoLoginConfiguration.FacebookOnly;

        [HashableField("load_initial_bundle_in_entry", false, "LoadInitialBundleInEntry")]
        private bool loadInitialBundleInEntry = false;

        public Hashtable HostRoutes {
            get {
                return hostRoutes;
            }
        }

        public string StaticContentServerUrl {
            get {
                return staticContentServerUrl;
            }
        }

        public string ItemStoreServerUrl {
            get {
                return itemStoreServerUrl;
            }
        }

        public string AvatarApiUrl {
            get {
                return avatarApiUrl;
            }
        }

        public NotificationsConfiguration Notifications {
            get {
                return notifications;
            }
        }

        public ReporterConfiguration Reporter {
            get {
                return reporter;
            }
        }

        public ChatConfiguration Chat {
            get {
                return chat;
            }
        }

        public FacebookConfiguration Facebook {
            get {
                return facebook;
            }
        }

        public AutoLoginConfiguration AutoLoginConfig {
            get {
                return autoLoginConfig;
            }
        }

        public bool LoadInitialBundleInEntry {
            get {
                return loadInitialBundleInEntry;
            }
        }
    }

    /// <summary>
    /// Both flags start true, matching their attributes; the language list gets its value in
    /// FromHash below.
    /// </summary>
    public class NotificationsConfiguration : Hashable {
        [HashableField("always_enabled", true, "AlwaysEnabled")]
        private bool alwaysEnabled = true;

        [HashableField("in_app_enabled", true, "InAppEnabled")]
        private bool inAppEnabled = true;

        [HashableField("known_langs", null, "KnownLangs")]
        private string[] knownLangs;

        public bool AlwaysEnabled {
            get {
                return alwaysEnabled;
            }
        }

        public bool InAppEnabled {
            get {
                return inAppEnabled;
            }
        }

        public string[] KnownLangs {
            get {
                return knownLangs;
            }
        }

        /// <summary>
        /// Lets the base class apply the hash first and only then checks the result. If the field
        /// is still null or holds an empty array, it takes LocaleCodes.LocalesNotifications
        /// instead. E.g. a hash whose known_langs gives an empty array ends with the fallback list,
        /// while a one-element list is kept unchanged.
        /// </summary>
        public override void FromHash(Hashtable hash, bool dataOnly = false) {
            base.FromHash(hash, dataOnly);

            if (knownLangs == null || knownLangs.Length == 0) {
                knownLangs = LocaleCodes.LocalesNotifications;
            }
        }
    }

    /// <summary>
    /// Starts disabled, and LogLines starts at -1; both values match their attribute defaults.
    /// </summary>
    public class ReporterConfiguration : Hashable {
        [HashableField("enabled", false, "Enabled")]
        private bool enabled = false;

        [HashableField("log_lines", -1, "LogLines")]
        private int logLines = -1;

        public bool Enabled {
            get {
                return enabled;
            }
        }

        public int LogLines {
            get {
                return logLines;
            }
        }
    }

    /// <summary>
    /// LastLifetime (60.0f) and QueueRate (5) start at their attribute values. The Twitter and
    /// Periodic sub-objects have no initializer and are null on a fresh object, so a read such as
    /// Chat.Twitter.Enabled needs both levels present.
    /// </summary>
    public class ChatConfiguration : Hashable {
        [HashableField("last_lifetime", 60.0f, "LastLifetime")]
        private float lastLifetime = 60.0f;

        public float LastLifetime {
            get {
                return lastLifetime;
            }
        }

        [HashableField("twitter", null, "Twitter")]
        private ChatTwitterConfiguration twitter;

        public ChatTwitterConfiguration Twitter {
            get {
                return twitter;
            }
        }

        [HashableField("periodic", null, "Periodic")]
        private ChatPeriodicConfiguration periodic;

        public ChatPeriodicConfiguration Periodic {
            get {
                return periodic;
            }
        }

        [HashableField("queue_rate", 5, "QueueRate")]
        private int queueRate = 5;

        public int QueueRate {
            get {
                return queueRate;
            }
        }
    }

    /// <summary>
    /// Disabled, with null Accounts, on a fresh object.
    /// </summary>
    public class ChatTwitterConfiguration : Hashable {
        [HashableField("enabled", false, "Enabled")]
        private bool enabled;

        [HashableField("accounts", null, "Accounts")]
        private string[] accounts;

        public bool Enabled {
            get {
                return enabled;
            }
        }

        public string[] Accounts {
            get {
                return accounts;
            }
        }
    }

    /// <summary>
    /// Enabled, with Interval 120, on a fresh object; both match their attribute values.
    /// </summary>
    public class ChatPeriodicConfiguration : Hashable {
        [HashableField("enabled", true, "Enabled")]
        private bool enabled = true;

        public bool Enabled {
            get {
                return enabled;
            }
        }

        [HashableField("interval", 120, "Interval")]
        private int interval = 120;

        public int Interval {
            get {
                return interval;
            }
        }
    }

    /// <summary>
    /// A flat set of feature flags and values. Fields with initializers mirror their attribute
    /// defaults, and the fields without one (createGameItemsPreferCredits, roundsGameMinimumBet,
    /// showSpecialOfferSticker, minilobbyRefreshTime, enablePromotionalCode) rely on C# zero
    /// values, which also match. The nested changeNick and lobbyButtons objects are null on a fresh
    /// object.
    /// </summary>
    public class GameOptions : Hashable {
        [HashableField("fb_connect_reward", 900, "FbConnectReward")]
        private int fbConnectReward = 900;

        public int FbConnectReward {
            get {
                return fbConnectReward;
            }
        }

        [HashableField("create_game_items_prefer_credits", false, "CreateGameItemsPreferCredits")]
        private bool createGameItemsPreferCredits;

        public bool CreateGameItemsPreferCredits {
            get {
                return createGameItemsPreferCredits;
            }
        }

        [HashableField("rounds_game_minimum_bet", 0, "RoundsGameMinimumBet")]
        private long roundsGameMinimumBet;

        public long RoundsGameMinimumBet {
            get {
                return roundsGameMinimumBet;
            }
        }

        [HashableField("change_nick", null, "ChangeNick")]
        private ChangeNickOptions changeNick;

        public ChangeNickOptions ChangeNick {
            get {
                return changeNick;
            }
        }

        [HashableField("enable_lag_disconnect", true, "EnableLagDisconnect")]
        private bool enableLagDisconnect = true;

        public bool EnableLagDisconnect {
            get {
                return enableLagDisconnect;
            }
        }

        [HashableField("lobby_buttons", null, "LobbyButtons")]
        private LobbyButtonsOptions lobbyButtons;

        public LobbyButtonsOptions LobbyButtons {
            get {
                return lobbyButtons;
            }
        }

        /// <summary>
        /// Its getter, SpecialOfferPackId, appears further down next to the popup pack id.
        /// </summary>
        [HashableField("special_offer_pack_id", "PACK-ITEMPACK-GENERIC-LABEL", "SpecialOfferPackId")]
        private string specialOfferPackId = "PACK-ITEMPACK-GENERIC-LABEL";

        [HashableField("show_special_offer_sticker", false, "ShowSpecialOfferSticker")]
        private bool showSpecialOfferSticker;

        public bool ShowSpecialOfferSticker {
            get {
                return showSpecialOfferSticker;
            }
        }

        [HashableField("minilobby_refresh_time", 0f, "MinilobbyRefreshTime")]
        private float minilobbyRefreshTime;

        public float MinilobbyRefreshTime {
            get {
                return minilobbyRefreshTime;
            }
        }

        [HashableField("show_popup_no_ads", true, "ShowPopupNoAds")]
        private bool showPopupNoAds = true;

        [HashableField("popup_no_ads_pack_id", "PACK-ITEMPACK-GENERIC-SP1", "PopupNoAdsPackId")]
        private string popupNoAdsPackId = "PACK-ITEMPACK-GENERIC-SP1";

        public string SpecialOfferPackId {
            get {
                return specialOfferPackId;
            }
        }

        public bool ShowPopupNoAds {
            get {
                return showPopupNoAds;
            }
        }

        public string PopupNoAdsPackId {
            get {
                return popupNoAdsPackId;
            }
        }

        [HashableField("show_piggy_button", true, "ShowPiggyButton")]
        private bool showPiggyButton = true;

        public bool ShowPiggyButton {
            get {
                return showPiggyButton;
            }
        }

        [HashableField("increase_bet_button_enabled", false, "IncreaseBetButtonEnabled")]
        private bool increaseBetButtonEnabled = false;

        public bool IncreaseBetButtonEnabled {
            get {
                return increaseBetButtonEnabled;
            }
        }

        [HashableField("minislots_native", false, "MinislotsNative")]
        private bool minislotsNative = false;

        public bool MinislotsNative {
            get {
                return minislotsNative;
            }
        }

        [HashableField("enable_promotional_code", false, "EnablePromotionalCode")]
        private bool enablePromotionalCode;

        public bool EnablePromotionalCode {
            get {
                return enablePromotionalCode;
            }
        }

        [HashableField("show_lobby_minigame", true, "ShowLobbyMinigame")]
        private bool showLobbyMinigame = true;

        public bool ShowLobbyMinigame {
            get {
                return showLobbyMinigame;
            }
        }

        [HashableField("show_welcome_popup", true, "ShowWelcomePopup")]
        private bool showWelcomePopup = true;

        public bool ShowWelcomePopup {
            get {
                return showWelcomePopup;
            }
        }
        [HashableField("rookie_hide_buttons", false, "RookieHideButtons")]
        private bool rookieHideButtons = false;

        public bool RookieHideButtons {
            get {
                return rookieHideButtons;
            }
        }

        [HashableField("rookie_show_waiting", true, "RookieShowWaiting")]
        private bool rookieShowWaiting = true;

        public bool RookieShowWaiting {
            get {
                return rookieShowWaiting;
            }
        }

        [HashableField("features_no_personalization_mode", false, "FeaturesNoPersonalizationMode")]
        private bool featuresNoPersonalizationMode = false;
        public bool FeaturesNoPersonalizationMode {
            get {
                return featuresNoPersonalizationMode;
            }
        }

        [HashableField("share_button_enabled", false, "ShareButtonEnabled")]
        private bool shareButtonEnabled = false;

        public bool ShareButtonEnabled {
            get {
                return shareButtonEnabled;
            }
        }
    }

    /// <summary>
    /// Neither flag has an initializer, so both are false on a fresh object.
    /// </summary>
    public class ChangeNickOptions : Hashable {
        [HashableField("change_nick_for_all", false, "ChangeNickForAll")]
        private bool changeNickForAll;

        [HashableField("change_nick_is_active", null, "ChangeNickIsActive")]
        private bool changeNickIsActive;

        public bool ChangeNickForAll {
            get {
                return changeNickForAll;
            }
        }

        public bool ChangeNickIsActive {
            get {
                return changeNickIsActive;
            }
        }
    }

    /// <summary>
    /// Active names the chosen theme and is "default" unless set. Presets has no initializer, so a
    /// lookup such as Presets.GetThemeMusicOrDefault(Active, fallback) needs Presets to be non-null
    /// first.
    /// </summary>
    public class ThemeOptions : Hashable {
        [HashableField("active", "default", "Active")]
        private string active = "default";

        public string Active {
            get {
                return active;
            }
        }

        [HashableField("presets", null, "Presets")]
        private ThemePresets presets;

        public ThemePresets Presets {
            get {
                return presets;
            }
        }
    }

    /// <summary>
    /// A string-keyed collection of ThemePreset entries, read through Get from the base class; the
    /// public music lookup goes by theme name, and the preset overload stays private.
    /// </summary>
    public class ThemePresets : StringKeyHashable<ThemePreset> {
        /// <summary>
        /// Gets the theme's music or returns the default value 
        /// </summary>
        /// <param name="themeName">The theme name</param>
        /// <param name="defaultValue">The default value</param>
        /// <returns>The theme's music or the default value</returns>
        public string GetThemeMusicOrDefault(string themeName, string defaultValue) {
            // A null result from Get, i.e. no usable preset for that name, goes straight to
            // defaultValue; otherwise the private overload inspects the preset's music.
            var preset = Get(themeName, null);
            if (preset == null) {
                return defaultValue;
            }
            return GetThemeMusicOrDefault(preset, defaultValue);
        }
        /// <summary>
        /// Gets the theme's music filename or returns the default value 
        /// </summary>
        /// <param name="preset">The theme preset</param>
        /// <param name="defaultValue">The default value</param>
        /// <returns>The theme's music filename or the default value</returns>
        string GetThemeMusicOrDefault(ThemePreset preset, string defaultValue) {
            // Music counts only when it is non-null and non-empty. E.g. if preset "x" has no
            // music, GetThemeMusicOrDefault("x", "main.ogg") returns "main.ogg".
            var themeMusic = preset.Music;
            if (string.IsNullOrEmpty(themeMusic)) {
                return defaultValue;
            }

            return themeMusic;
        }
    }

    /// <summary>
    /// Music starts initialized, so a preset with no music applied takes the default branch above.
    /// </summary>
    public class ThemePreset : Hashable {
        [HashableField("music", "", "Music")]
        private string music = string.Empty;

        public string Music {
            get {
                return music;
            }
        }
    }

    /// <summary>
    /// Permissions leads to Read and Publish, each a FacebookPermissionConfiguration; every level
    /// has no initializer and is null on a fresh object, so a deep read needs the whole chain
    /// present.
    /// </summary>
    public class FacebookConfiguration : Hashable {
        [HashableField("permissions", null, "Permissions")]
        private FacebookPermissions permissions;

        public FacebookPermissions Permissions {
            get { return permissions; }
        }
    }

    public class FacebookPermissions : Hashable {
        [HashableField("read", null, "Read")]
        private FacebookPermissionConfiguration read;

        public FacebookPermissionConfiguration Read {
            get { return read; }
        }

        [HashableField("publish", null, "Publish")]
        private FacebookPermissionConfiguration publish;

        public FacebookPermissionConfiguration Publish {
            get { return publish; }
        }
    }

    /// <summary>
    /// Enabled starts true, independent of Scope, so a configuration with an empty scope still
    /// reports itself enabled.
    /// </summary>
    public class FacebookPermissionConfiguration : Hashable {
        [HashableField("scope", "", "Scope")]
        private string scope = string.Empty;

        public string Scope {
            get {
                return scope;
            }
        }

        [HashableField("enabled", true, "Enabled")]
        private bool enabled = true;

        public bool Enabled {
            get {
                return enabled;
            }
        }
    }
}
