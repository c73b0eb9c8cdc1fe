using UnityEngine;
using System.Collections.Generic;
using TaldaRio.Extensions;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace TaldaRio {

public class ProjectSettings : BaseSettings<ProjectSettings> {

    public ProjectSettings () : base () { }

	public bool IsClone {
		get { return CheckCloneType (CloneType.Clone); }
	}

	public bool IsOriginal {
		get { return CheckCloneType (CloneType.Original); }
	}

	public bool IsAffiliate {
		get { return CheckCloneType (CloneType.Affiliate); }
	}

	// Store platforms
	public enum SupportedPlatforms
	{
	    Unsupported = -1,
		Android,
		Ios,
		UWP,
	};

	public enum DeviceType {
		Unknown = -1,
		Flash,
		Android,
		Ios,
		UWP,
	};

	public enum SpinnerType
	{
		None,
		Default,
		Random,
		Game
	}

	public enum CloneType {
		Original = 0,
		Clone,
        Affiliate,
	}

	// Special settings section

	[System.Serializable]
	public class PlatformSettingsEntry : ICopyable<PlatformSettingsEntry>
	{
		public SupportedPlatforms Platform;

		public string BundleIdentifier;
		public string ScriptDefines;
		public string GooglePlayPublicKey;

		[HideInInspector]
		public int GameVersion;

        // appstore testing
        public bool UseMockBilling;

		public int AndroidBundleVersionCode;
		public int IosBundleVersionCode;

		// Windows AppxManifest
		public string WSAPackage;
		public string WSAPublisherIdentity;
		public string WSAPublisherName;
		public string WSAPackageFamilyName;
		public string WSAPackageSID;
		public string WSAStoreID;
		public int WSABundleVersionCode;

		public PlatformSettingsEntry()
		{
			
		}

		public PlatformSettingsEntry GenerateCopy()
		{
			PlatformSettingsEntry copy = new PlatformSettingsEntry();
			copy.Platform = Platform;
			copy.BundleIdentifier = BundleIdentifier.Copy ();
			copy.ScriptDefines = ScriptDefines.Copy ();
			copy.GooglePlayPublicKey = GooglePlayPublicKey.Copy ();
			copy.GameVersion = GameVersion;
			copy.AndroidBundleVersionCode = AndroidBundleVersionCode;
			copy.IosBundleVersionCode = IosBundleVersionCode;
			copy.UseMockBilling = UseMockBilling;
			copy.WSAPackage = WSAPackage;
			copy.WSAPublisherIdentity = WSAPublisherIdentity;
			copy.WSAPublisherName = WSAPublisherName;
			copy.WSAPackageFamilyName = WSAPackageFamilyName;
			copy.WSAPackageSID = WSAPackageSID;
			copy.WSAStoreID = WSAStoreID;
			copy.WSABundleVersionCode = WSABundleVersionCode;
			return copy;
		}
	}


	[System.Serializable]
	public class UnknownPlatformSettingsEntry : PlatformSettingsEntry
	{
		public UnknownPlatformSettingsEntry()
		{
			Platform = SupportedPlatforms.Unsupported;
		}
	}

	[System.Serializable]
	public class AndroidPlatformSettingsEntry : PlatformSettingsEntry
	{
		public AndroidPlatformSettingsEntry()
		{
			Platform = SupportedPlatforms.Android;
			AndroidBundleVersionCode = -1;
		}
	}

	[System.Serializable]
	public class IosPlatformSettingsEntry : PlatformSettingsEntry
	{
		public IosPlatformSettingsEntry()
		{
			Platform = SupportedPlatforms.Ios;
		}
	}

	[System.Serializable]
	public class UWPPlatformSettingsEntry : PlatformSettingsEntry
	{
		public UWPPlatformSettingsEntry()
		{
			Platform = SupportedPlatforms.UWP;
		}
	}

	[System.Serializable]
	public class CloneSettingsEntry : ICopyable<CloneSettingsEntry>
	{
		public CloneType Type;
		public string AffiliateId;

		public CloneSettingsEntry()
		{
		}

		public CloneSettingsEntry GenerateCopy()
		{
			CloneSettingsEntry copy = new CloneSettingsEntry();
			copy.Type = Type;
			copy.AffiliateId = AffiliateId.Copy ();
			return copy;
		}
	}

	[System.Serializable]
	public class PushNotificationSettingsEntry : ICopyable<PushNotificationSettingsEntry>
	{
		public string GoogleConsoleProjectId = string.Empty;
		public bool EnableInAppNotifications;

		public PushNotificationSettingsEntry()
		{
		}

		public PushNotificationSettingsEntry GenerateCopy()
		{
			PushNotificationSettingsEntry copy = new PushNotificationSettingsEntry();
			copy.GoogleConsoleProjectId = GoogleConsoleProjectId.Copy ();
			copy.EnableInAppNotifications = EnableInAppNotifications;
			return copy;
		}
	}

	[System.Serializable]
	public class AnalyticsSettingsEntry : ICopyable<AnalyticsSettingsEntry>
	{
		public bool EnableAnalytics = true;
		public bool EnableCrashReporting = true;

		public AnalyticsSettingsEntry()
		{
		}

		public AnalyticsSettingsEntry GenerateCopy()
		{
			AnalyticsSettingsEntry copy = new AnalyticsSettingsEntry();
			copy.EnableAnalytics = EnableAnalytics;
			copy.EnableCrashReporting = EnableCrashReporting;
			return copy;
		}
	}

    [System.Serializable]
	public class LocaleFileSettingsEntry : ICopyable<LocaleFileSettingsEntry>
	{
        [Header("Locale File")]
		public string LocaleFile;
		public string BasePath;

        [Header("Remote File")]
		public string Category;
		public string SubCaterogy;

		[System.NonSerialized, HideInInspector]
		public int LocaleIndex;

        [Header("Common Configuration")]
        public List<SupportedPlatforms> SuportedPlatforms = new List<SupportedPlatforms>();

		public LocaleFileSettingsEntry()
		{
		}

		public string GetCachePrefKey()
		{
			return GetLocalFilePath ();
		}

		public string GetLocalFilePath()
		{
			return Utils.CombinePaths(BasePath, LocaleFile);
		}

		public string GetRemoteFilePath(string localeCultureCode = null)
		{
			return Utils.CombineURL(BaseSettings<ProjectSettings>.GetInstance().GameSettings.ProdGameHost, "api", "translations", Category,
				string.Format("{0}_{1}.properties", SubCaterogy, !string.IsNullOrEmpty(localeCultureCode) ? localeCultureCode : Locales.Instance.LocaleCultureCode));
		}

        public string GetRemoteFileUpdatePath(string localeCultureCode = null)
        {
            return Utils.CombineURL(BaseSettings<ProjectSettings>.GetInstance().GameSettings.ProdGameHost, "api", "translations", Category, 
                string.Format("{0}_{1}/lastUpdate", SubCaterogy, !string.IsNullOrEmpty(localeCultureCode) ? localeCultureCode : Locales.Instance.LocaleCultureCode));
        }

		public LocaleFileSettingsEntry GenerateCopy()
		{
			LocaleFileSettingsEntry copy = new LocaleFileSettingsEntry();
			copy.LocaleFile = LocaleFile.Copy ();
			copy.BasePath = BasePath.Copy ();
			copy.Category = Category.Copy ();
			copy.SubCaterogy = SubCaterogy.Copy ();
            copy.SuportedPlatforms = SuportedPlatforms;
			return copy;
		}
	}

    [System.Serializable]
	public class LocalizationSettingsEntry : ICopyable<LocalizationSettingsEntry>
	{
        [Header("Locale Settings")]
        [Tooltip("Specify the local cultures (en_US for example) that are allowed, if not we will fallback to the default locale culture. If empty all cultures are allowed.")]
        public List<string> AllowedCultures = new List<string>();

        [System.NonSerialized]
        private List<string> allowedCulturesCache;

        [Header("Locale Fallback Settings")]
		public string FallbackLocaleCode = "en";
        public string FallbackLangCultureName = "en_GB";

        [Header("Locale Files")]
		public List<LocaleFileSettingsEntry> LocaleFileSettings = new List<LocaleFileSettingsEntry>();

        public LocalizationSettingsEntry()
		{
		}

        void CacheLocaleCodes()
        {
            if (allowedCulturesCache == null)
            {
                allowedCulturesCache = new List<string>();
                foreach (string culture in AllowedCultures)
                {
                    if (System.Array.IndexOf(LocaleCodes.LocaleCultures, culture) > -1)
                    {
                        allowedCulturesCache.Add(culture);
                    }
                }
            }
        }

        public string ValidateCulture(string culture)
        {
            CacheLocaleCodes();
            return allowedCulturesCache.Count != 0 &&
                       !allowedCulturesCache.Contains (culture) ? // the specified locale culture is not among them
                       FallbackLangCultureName : culture;
        }

        public string ValidateLocaleCode(string localeCode)
        {
            CacheLocaleCodes();
            return allowedCulturesCache.Count != 0 &&
                       allowedCulturesCache.FindAll(c => c.StartsWith(localeCode)).Count <= 0 ? // the specified locale code is not among them
                       FallbackLocaleCode : localeCode;
        }

		public LocalizationSettingsEntry GenerateCopy()
		{
			LocalizationSettingsEntry copy = new LocalizationSettingsEntry();
			copy.FallbackLocaleCode = FallbackLocaleCode.Copy ();
			copy.FallbackLangCultureName = FallbackLangCultureName.Copy ();
            copy.AllowedCultures = AllowedCultures;
			copy.LocaleFileSettings = LocaleFileSettings.GenerateListCopy<LocaleFileSettingsEntry> ();
			return copy;
		}
	}

	[System.Serializable]
	public class ResourceRedirectorEntry : ICopyable<ResourceRedirectorEntry>
	{
        [Header("Redirection")]
        public string Original;
		public string Redirector;

		public ResourceRedirectorEntry()
		{
		}

		public ResourceRedirectorEntry GenerateCopy()
		{
			ResourceRedirectorEntry copy = new ResourceRedirectorEntry();
			copy.Original = Original.Copy ();
			copy.Redirector = Redirector.Copy();
			return copy;
		}
	}

	[System.Serializable]
	public class ResourceFolderRedirectorEntry : ICopyable<ResourceFolderRedirectorEntry>
	{
        [Header("Folder Redirection")]
        public string Original;
		public string Redirector;

		public ResourceFolderRedirectorEntry()
		{
		}

		public ResourceFolderRedirectorEntry GenerateCopy()
		{
			ResourceFolderRedirectorEntry copy = new ResourceFolderRedirectorEntry();
			copy.Original = Original.Copy ();
			copy.Redirector = Redirector.Copy();
			return copy;
		}
	}

	[System.Serializable]
	public class SceneRedirectorEntry : ICopyable<SceneRedirectorEntry>
	{
        [Header("Scene Redirection")]
        public string Original;
		public string Redirector;

		public SceneRedirectorEntry()
		{
		}

		public SceneRedirectorEntry GenerateCopy()
		{
			SceneRedirectorEntry copy = new SceneRedirectorEntry();
			copy.Original = Original.Copy ();
			copy.Redirector = Redirector.Copy();
			return copy;
		}
	}

	[System.Serializable]
	public class ResourceSettingsEntry : ICopyable<ResourceSettingsEntry>
	{
		public List<ResourceRedirectorEntry> ResourceRedirectors = new List<ResourceRedirectorEntry>();

		public List<ResourceFolderRedirectorEntry> ResourceFolderRedirectors = new List<ResourceFolderRedirectorEntry>();

		public List<SceneRedirectorEntry> SceneRedirectors = new List<SceneRedirectorEntry>();

	    [HideInInspector]
		public List<string> AvailableResources = new List<string>();

		public ResourceSettingsEntry()
		{
		}

		public ResourceSettingsEntry GenerateCopy()
		{
			ResourceSettingsEntry copy = new ResourceSettingsEntry();
			copy.ResourceRedirectors = ResourceRedirectors.GenerateListCopy<ResourceRedirectorEntry> ();
			copy.ResourceFolderRedirectors = ResourceFolderRedirectors.GenerateListCopy<ResourceFolderRedirectorEntry> ();
			copy.SceneRedirectors = SceneRedirectors.GenerateListCopy<SceneRedirectorEntry> ();
			return copy;
		}
	}

    [System.Serializable]
	public class LogSettingsEntry : ICopyable<LogSettingsEntry>
	{
	    public List<LogCatItem> LogCategories = new List<LogCatItem>();

		public LogSettingsEntry()
		{
		}

		public LogSettingsEntry GenerateCopy()
		{
			LogSettingsEntry copy = new LogSettingsEntry();
			copy.LogCategories = LogCategories.GenerateListCopy<LogCatItem> ();
			return copy;
		}
	}

	[System.Serializable]
	public class AdminMenuSettingsEntry : ICopyable<AdminMenuSettingsEntry>
	{
	    public bool OpenOnStartup;
	    public List<AdminMenu.Category> Categories;

		public AdminMenuSettingsEntry()
		{
		}

		public AdminMenuSettingsEntry GenerateCopy()
		{
			AdminMenuSettingsEntry copy = new AdminMenuSettingsEntry();
			copy.OpenOnStartup = OpenOnStartup;
			copy.Categories = Categories.GenerateListCopy<AdminMenu.Category>();
			return copy;
		}
	}

	[System.Serializable]
	public class SubsystemSettingsEntry : ICopyable<SubsystemSettingsEntry>
	{
        [Tooltip ("Class responsible to load the subsystems in")]
		public string SubsystemLoaderClass = "TaldaRio.IOC.DefaultSubsystemLoader";

		public SubsystemSettingsEntry()
		{
		}

		public SubsystemSettingsEntry GenerateCopy()
		{
			SubsystemSettingsEntry copy = new SubsystemSettingsEntry();
			copy.SubsystemLoaderClass = SubsystemLoaderClass.Copy ();
			return copy;
		}
	}

	[System.Serializable]
	public class GameSettingsEntry : ICopyable<GameSettingsEntry>
	{
        /* Mandatory settings */
		public string ParentName;
        public string GameName;
		public string ResourcesName;

        public int Id;
        public string UnityProjectID;
        public string UnityProjectName;
        public string UnityProjectOrganization;

		public bool IsHorizontal = true;

		public string CompanyName = "Talsavik S.L.";
        [Tooltip("Use the unity splash screen or not")]
        public bool ShowUnitySplashScreen;

        [Tooltip("Required space in MB that we need to start the game")]
        public long RequiredDiskSpace = 5;

		// Minimum number of coins that the user can play with
		public int MinCoinsGame = 5000;

		public string FirebaseProjectId;
		public string FabricApiKey;

		public bool GameFeaturesDoubleOrNothing = true;

		// Build settings
		public string BuildID;
		public int BuildNumber;
		public string BundleVersion;

        // arcade rounds settings
        public int MaxRounds;
        public int MaxPointsRounds;

        
		// popup dim amount to use in Android and IOS
		public float PopupsDimAmount = 0.8f;

		public bool HasLobbyChat = true;

        // game host env
        public string ProdGameHost;
        public string DemoGameHost;
        public string DevGameHost;

        // admin host env
        public string ProdAdminHost = "https://admin.gamehost.example";
        public string DemoAdminHost = "https://demo.gamehost.example/admin";
        public string DevAdminHost = "https://203.0.113.1:9443/admin";

        [Tooltip("Number of parallel asset bundle downloads we can have at any given moment")]
		public int MaxActiveBundleDownloads = 5;
        [Tooltip("Number of parallel image downloads we can have at any given moment")]
		public int MaxActiveDownloads = 5;
        [Tooltip("Max size of the internal mem cache in byte")]
		public int MaxDownloadCacheSize = 10*1024*1024;
		public int PurgeRate = 5;
		public bool ShowPubli = true;

        public bool UseCustomCurrencies;
        public bool UseCustomGiftSystem;

		public bool StoreFCMNotifications;

        public bool UseHackyAABB;

        public PushNotificationSettingsEntry PushNotifications = new PushNotificationSettingsEntry ();
        public CloneSettingsEntry CloneSettings = new CloneSettingsEntry ();
		public AnalyticsSettingsEntry AnalyticsSettings = new AnalyticsSettingsEntry ();
        public LocalizationSettingsEntry LocalizationSettings = new LocalizationSettingsEntry ();
		public ResourceSettingsEntry ResourceSettings = new ResourceSettingsEntry ();
		public LogSettingsEntry LogSettings = new LogSettingsEntry ();
		public AdminMenuSettingsEntry AdminMenuSettings = new AdminMenuSettingsEntry ();
		public SubsystemSettingsEntry SubsystemSettings = new SubsystemSettingsEntry();

		public GameSettingsEntry()
		{
		}

		public GameSettingsEntry GenerateCopy()
		{
			GameSettingsEntry copy = new GameSettingsEntry();
			copy.ParentName = ParentName.Copy ();
			copy.GameName = GameName.Copy ();
			copy.ResourcesName = ResourcesName.Copy ();
		    copy.Id = Id;
		    copy.UnityProjectID = UnityProjectID.Copy();
		    copy.UnityProjectName = UnityProjectName.Copy();
		    copy.UnityProjectOrganization = UnityProjectOrganization.Copy();
			copy.IsHorizontal = IsHorizontal;
			copy.RequiredDiskSpace = RequiredDiskSpace;
            copy.ShowUnitySplashScreen = ShowUnitySplashScreen;
			copy.FirebaseProjectId = FirebaseProjectId;
			copy.FabricApiKey = FabricApiKey;
			copy.BuildID = BuildID.Copy ();
			copy.BuildNumber = BuildNumber;
			copy.BundleVersion = BundleVersion;
            copy.MaxRounds = MaxRounds;
            copy.MaxPointsRounds = MaxPointsRounds;
            copy.MinCoinsGame = MinCoinsGame;
            copy.HasLobbyChat = HasLobbyChat;
            copy.ProdGameHost = ProdGameHost.Copy ();
            copy.DemoGameHost = DemoGameHost.Copy ();
			copy.DevGameHost = DevGameHost.Copy ();
            copy.ProdAdminHost = ProdAdminHost.Copy();
            copy.DemoAdminHost = DemoAdminHost.Copy();
            copy.DevAdminHost = DevAdminHost.Copy();
			copy.GameFeaturesDoubleOrNothing = GameFeaturesDoubleOrNothing;
			copy.PopupsDimAmount = PopupsDimAmount;
			copy.MaxActiveDownloads = MaxActiveDownloads;
			copy.PurgeRate = PurgeRate;
			copy.MaxDownloadCacheSize = MaxDownloadCacheSize;
			copy.ShowPubli = ShowPubli;
            copy.UseCustomCurrencies = UseCustomCurrencies;
            copy.UseCustomGiftSystem = UseCustomGiftSystem;
			copy.StoreFCMNotifications = StoreFCMNotifications;
            copy.UseHackyAABB = UseHackyAABB;
			copy.PushNotifications = PushNotifications.GenerateCopy ();
			copy.CloneSettings = CloneSettings.GenerateCopy ();
			copy.AnalyticsSettings = AnalyticsSettings.GenerateCopy ();
			copy.LocalizationSettings = LocalizationSettings.GenerateCopy ();
			copy.ResourceSettings = ResourceSettings.GenerateCopy ();
			copy.LogSettings = LogSettings.GenerateCopy ();
			copy.AdminMenuSettings = AdminMenuSettings.GenerateCopy ();
			copy.SubsystemSettings = SubsystemSettings.GenerateCopy ();
			return copy;
		}
	}

	[System.Serializable]
	public class GameStyleSettingsEntry : ICopyable<GameStyleSettingsEntry>
	{
		public GameObject DefaultSpinnerPrefab;
		public GameObject RandomSpinnerPrefab;
		public GameObject GameSpinnerPrefab;

		public float AutoMoveDuration = 1.0f;
		public Tweener.EasingFunction AutoMoveFunction = Tweener.EasingFunction.Circ;

		public bool UsesLetterBox;
		public Color LetterBoxColor;

		public GameStyleSettingsEntry()
		{
		}

		public GameStyleSettingsEntry GenerateCopy()
		{
			GameStyleSettingsEntry copy = new GameStyleSettingsEntry();
			copy.DefaultSpinnerPrefab = DefaultSpinnerPrefab;
			copy.RandomSpinnerPrefab = RandomSpinnerPrefab;
			copy.GameSpinnerPrefab = GameSpinnerPrefab;
			copy.AutoMoveDuration = AutoMoveDuration;
			copy.AutoMoveFunction = AutoMoveFunction;
			copy.UsesLetterBox = UsesLetterBox;
			copy.LetterBoxColor = LetterBoxColor;
			return copy;
		}
	}

	[System.Serializable]
	public class DebugSettingsEntry : ICopyable<DebugSettingsEntry>
	{
		public bool UseDebugLogin;
		public string editorQuickLoginUser;
		public string editorQuickLoginId;
		public string editorQuickLoginPSUser;
		public string editorQuickLoginPSpass;
        public string ProdSFSPasd;
        public string DemoSFSPasd;
		public string DevSFSPasd;

		public DebugSettingsEntry()
		{
		}

		public DebugSettingsEntry GenerateCopy()
		{
			DebugSettingsEntry copy = new DebugSettingsEntry();
			copy.UseDebugLogin = UseDebugLogin;
			copy.editorQuickLoginUser = editorQuickLoginUser.Copy ();
			copy.editorQuickLoginId = editorQuickLoginId.Copy ();
			copy.editorQuickLoginPSUser = editorQuickLoginPSUser.Copy ();
			copy.editorQuickLoginPSpass = editorQuickLoginPSpass.Copy ();
			copy.ProdSFSPasd = ProdSFSPasd.Copy ();
            copy.DemoSFSPasd = DemoSFSPasd.Copy();
            copy.DevSFSPasd = DevSFSPasd.Copy ();
			return copy;
		}
	}

	[System.Serializable]
	public class SceneItemSettingsEntry : ICopyable<SceneItemSettingsEntry>
	{
		public string Name;
		public bool Enable;
		public bool Downloadable;
		public string BackgroundMusic = string.Empty;
		public float DefaultBackgroundVolume = 0.3f;
		public List<SupportedPlatforms> Platforms = new List<SupportedPlatforms>();

		public SceneItemSettingsEntry(string name)
		{
			Name = name;
			Enable = true;
		}

		public SceneItemSettingsEntry(SceneItemSettingsEntry other)
		{
			Name = other.Name.Copy();
			Enable = other.Enable;
			Downloadable = other.Downloadable;
			BackgroundMusic = other.BackgroundMusic.Copy();
			DefaultBackgroundVolume = other.DefaultBackgroundVolume;
			Platforms.AddRange(other.Platforms);
		}

		public bool IsLobbyScene { get { return BaseSettings<ProjectSettings>.GetInstance().SceneSettings.LobbySceneName.Equals(Name); } }
		public bool IsTabletGameScene { get { return BaseSettings<ProjectSettings>.GetInstance().SceneSettings.TabletGameSceneName.Equals(Name); } }
		public bool IsGameScene { get { return BaseSettings<ProjectSettings>.GetInstance().SceneSettings.GameSceneName.Equals(Name); } }
		public bool IsSquareScreen { get { return BaseSettings<ProjectSettings>.GetInstance().SceneSettings.AspectRatio4x3GameSceneName.Equals (Name); } }

		public SceneItemSettingsEntry GenerateCopy()
		{
			return new SceneItemSettingsEntry(this);
		}
	}

	[System.Serializable]
	public class SceneNameSettingsEntry : ICopyable<SceneNameSettingsEntry>
	{
		public string Name;
		public bool CustomScene;

		public SceneNameSettingsEntry(string name)
		{
			Name = name;
			CustomScene = false;
		}

		public SceneNameSettingsEntry(SceneNameSettingsEntry other)
		{
			Name = other.Name.Copy();
			CustomScene = other.CustomScene;
		}

		public SceneNameSettingsEntry GenerateCopy()
		{
			return new SceneNameSettingsEntry(this);
		}
	}

	[System.Serializable]
	public class SceneSettingsEntry : ICopyable<SceneSettingsEntry>
	{
        [Header("Engine Scenes")]
		public SceneNameSettingsEntry StartupScene = new SceneNameSettingsEntry(ProjectSettings.STARTUP_SCENE_NAME);

		public SceneNameSettingsEntry TransitionScene = new SceneNameSettingsEntry(ProjectSettings.TRANSITION_SCENE_NAME);

		public SceneNameSettingsEntry EntryScene = new SceneNameSettingsEntry(ProjectSettings.ENTRY_SCENE_NAME);

		public SceneNameSettingsEntry LoginScene = new SceneNameSettingsEntry(ProjectSettings.LOGIN_SCENE_NAME);

		public string LobbySceneName = "LobbyScene";
		public string SpecialSceneName = "SpecialScene";
		public string GameSceneName = "GameScene";
		public string TabletGameSceneName = "GameScene";
		public string AspectRatio4x3GameSceneName = "GameScene";
		public string GameCameraName = "GameCamera";

        [Header("Game Scenes")]
        public List<SceneItemSettingsEntry> Scenes = new List<SceneItemSettingsEntry>();

        public SceneSettingsEntry()
		{
		}

		public SceneSettingsEntry GenerateCopy()
		{
			SceneSettingsEntry copy = new SceneSettingsEntry();
			copy.StartupScene = StartupScene.GenerateCopy();
            copy.TransitionScene = TransitionScene.GenerateCopy();
            copy.EntryScene = EntryScene.GenerateCopy();
			copy.LoginScene = LoginScene.GenerateCopy();
			copy.LobbySceneName = LobbySceneName.Copy ();
			copy.SpecialSceneName = SpecialSceneName.Copy ();
			copy.GameSceneName = GameSceneName.Copy ();
            copy.TabletGameSceneName = TabletGameSceneName.Copy();
			copy.AspectRatio4x3GameSceneName = AspectRatio4x3GameSceneName.Copy ();
			copy.GameCameraName = GameCameraName.Copy ();
			copy.Scenes = Scenes.GenerateListCopy<SceneItemSettingsEntry> ();
			return copy;
		}
	}

	[System.Serializable]
	public class MusciSettingsEntry : ICopyable<MusciSettingsEntry>
	{
		public string BackgroundMusicPath = "Common/Audio/background";
		public string GameBackgroundMusicPath = "Common/Audio/background";
		public float DefaultBackgroundVolume = 0.3f;
		public float DefaultSFXVolume = 0.5f;

		public MusciSettingsEntry()
		{
		}

		public MusciSettingsEntry GenerateCopy()
		{
			MusciSettingsEntry copy = new MusciSettingsEntry();
			copy.BackgroundMusicPath = BackgroundMusicPath.Copy ();
			copy.GameBackgroundMusicPath = GameBackgroundMusicPath.Copy ();
			copy.DefaultBackgroundVolume = DefaultBackgroundVolume;
			copy.DefaultSFXVolume = DefaultSFXVolume;
			return copy;
		}
	}

	[System.Serializable]
	public class IntegrationItemSettingsEntry : ICopyable<IntegrationItemSettingsEntry>
	{
		public string Name;
		public List<SupportedPlatforms> Platforms = new List<SupportedPlatforms>();

		public IntegrationItemSettingsEntry()
		{
		}

		public IntegrationItemSettingsEntry GenerateCopy()
		{
			IntegrationItemSettingsEntry copy = new IntegrationItemSettingsEntry();
			copy.Name = Name.Copy ();
			copy.Platforms = Platforms;
			return copy;
		}
	}

	[System.Serializable]
	public class IntegrationSettingsEntry : ICopyable<IntegrationSettingsEntry>
	{
		public List<IntegrationItemSettingsEntry> Integrations = new List<IntegrationItemSettingsEntry>();

		public IntegrationSettingsEntry()
		{
		}

		public IntegrationSettingsEntry GenerateCopy()
		{
			IntegrationSettingsEntry copy = new IntegrationSettingsEntry();
			copy.Integrations = Integrations.GenerateListCopy<IntegrationItemSettingsEntry> ();
			return copy;
		}
	}

	[System.Serializable]
	public class FacebookSettingsEntry : ICopyable<FacebookSettingsEntry>
	{
		// server pending
		public string ProdAppId;
		public string ProdClientToken;
        public string DemoAppId;
		public string DemoClientToken;
		public string DevAppId;
		public string DevClientToken;
		public string LoginPermissions = "email,user_birthday,user_friends";
		public string GraphAPIVersion = "v2.6";


		public FacebookSettingsEntry()
		{
		}

		public FacebookSettingsEntry GenerateCopy()
		{
			FacebookSettingsEntry copy = new FacebookSettingsEntry();
			copy.ProdAppId = ProdAppId.Copy ();
			copy.DemoAppId = DemoAppId.Copy ();
			copy.DevAppId = DevAppId.Copy ();
			copy.LoginPermissions = LoginPermissions.Copy ();
			copy.GraphAPIVersion = GraphAPIVersion.Copy ();
			return copy;
		}
	}

	[System.Serializable]
	public class GooglePlusSettingsEntry : ICopyable<GooglePlusSettingsEntry>
	{
		// server pending
        [Tooltip("Use 'Web application' credentials")]
		public string ServerOAuthClientId;

		public GooglePlusSettingsEntry()
		{
		}

		public GooglePlusSettingsEntry GenerateCopy()
		{
			GooglePlusSettingsEntry copy = new GooglePlusSettingsEntry();
			copy.ServerOAuthClientId = ServerOAuthClientId.Copy ();
			return copy;
		}
	}


	[System.Serializable]
	public class RuntimeSettingsEntry : ICopyable<RuntimeSettingsEntry>
	{
		[HideInInspector]
		public GameController.EnvironmentType Environment;

        [HideInInspector]
		public GameController.BuildType BuildType;


		public RuntimeSettingsEntry()
		{
		}

		public RuntimeSettingsEntry GenerateCopy()
		{
			RuntimeSettingsEntry copy = new RuntimeSettingsEntry();
			copy.Environment = Environment;
			copy.BuildType = BuildType;
			return copy;
		}
	}


	/*
	 * VARIABLES
	 */

    public const string STARTUP_SCENE_NAME = "StartupScene";
    public const string TRANSITION_SCENE_NAME = "TransitionScene";
    public const string ENTRY_SCENE_NAME = "EntryScene";
	public const string LOGIN_SCENE_NAME = "LoginScene";
	public const string LOGIN_SCENE_THEME_NAME = "login";
	public const string LOBBY_SCENE_NAME = "LobbyScene";
	public const string LOBBY_SCENE_THEME_NAME = "lobby";
	public const string GAME_SCENE_NAME = "GameScene";
	public const string GAME_SCENE_THEME_NAME = "game";

	public const string SPLASH_FOLDER = "Splash";
	public const string GAME_SPLASH_ASSET = "splash-game";
    public const string COMPANY_SPLASH_ASSET = "splash-talsavik";

    [Header("Game Config")]
	public string ConfigName = string.Empty;

    [Space(10)]
    [Header("Project Settings")]
    public List<PlatformSettingsEntry> PlatformSettings = new List<PlatformSettingsEntry>();

	public GameSettingsEntry GameSettings = new GameSettingsEntry();
	public GameStyleSettingsEntry GameStyleSettings = new GameStyleSettingsEntry();

	public SceneSettingsEntry SceneSettings = new SceneSettingsEntry();
	public MusciSettingsEntry MusicSettings = new MusciSettingsEntry();

    public IntegrationSettingsEntry IntegrationSettings = new IntegrationSettingsEntry();
	public FacebookSettingsEntry FacebookSettings = new FacebookSettingsEntry();
	public GooglePlusSettingsEntry GooglePlusSettings = new GooglePlusSettingsEntry();


	public RuntimeSettingsEntry RuntimeSettings = new RuntimeSettingsEntry();

    // Caches for frequently used settings
    // this can be reset during runtime by clearing the value
    // temporarily

    public const string PREV_GAME_VERSION = "ps.game.prev.version";

    public static string CDN_GR_BASE_PATH = "graphicsResources/mobile/{0}";
    public static string CDN_GAME_ICONS_PATH = "icons/{0}";
    public static string CDN_GAME_WELCOME_PATH = "welcome/{0}";
    public static string CDN_GAME_ITEMS_PATH = "items/{0}";

    static string cachedEnvironmentLabel;
    static string cachedPlatformLabel;
    static string cachedPaymentPlatform;
    static string cachedPaymentEndpoint;
    static string cachedFacebookAppId;
    static string cachedFacebookRuntimeAppId;
    static string cachedFacebookAPIVersion;
    static string cachedNameHost;
    static string cachedAdminHost;
    static int cachedEnvironmentType = -1;
    static int cachedBuildType = -1;
    static string cachedBundleVersion;
    static int cachedGameVersion = -1;
    static string cachedGameVersionLabel;
    static string cachedGameName;
    static string cachedParentName;
    static string cachedResourcesName;
    static string cachedConfigName;
    static string cachedResourceFolderCommon;
    static string cachedResourceFolderGame;
    static int cachedGameId = -1;
    static string cachedUPID;
    static bool? cachedUsesLetterBox;

    protected override void OnLoad()
	{
		base.OnLoad ();

		// Only set redirector when running
		if(Application.isPlaying)
			Redirector.Init(this);
	}

	// Platform functions

	public static PlatformSettingsEntry GetPlatformSettings()
	{
		var settings = BaseSettings<ProjectSettings>.GetInstance ();
		if (settings != null) {
		    return settings.GetCurrentPlatformSettings ();
		} else {
			return new UnknownPlatformSettingsEntry();
		}
	}

	public PlatformSettingsEntry GetPlatformSettings(SupportedPlatforms platform)
	{
		for (int i = 0; i < PlatformSettings.Count; i++) {
			if (PlatformSettings[i].Platform == platform) {
				return PlatformSettings[i];
			}
		}

		return new UnknownPlatformSettingsEntry();
	}


	public PlatformSettingsEntry GetCurrentPlatformSettings()
    {
        return GetPlatformSettings (GetCompiledPlatform ());
    }

    /*
     * STATIC FUNCTIONS
     */

    public static SupportedPlatforms GetCompiledPlatform()
    {
        #if UNITY_EDITOR
        if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.Android)
	        return SupportedPlatforms.Android;
        if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.iOS)
            return SupportedPlatforms.Ios;
        if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.WSAPlayer)
	        return SupportedPlatforms.UWP;
        #else
        #if UNITY_ANDROID
        return SupportedPlatforms.Android;
        #elif UNITY_IOS
        return SupportedPlatforms.Ios;
		#elif UNITY_WSA_10_0
		return SupportedPlatforms.UWP;
        #endif
        #endif

	    return SupportedPlatforms.Android;
    }

	public DeviceType GetDeviceType()
	{
		switch(GetCurrentPlatformSettings().Platform)
		{
		case SupportedPlatforms.Android:
			return DeviceType.Android;
		case SupportedPlatforms.Ios:
			return DeviceType.Ios;
		case SupportedPlatforms.UWP:
			return DeviceType.UWP;
		default:
			throw new System.Exception("Unknown Platform");
		}
	}

    public static GameController.EnvironmentType GetEnvironment()
    {
        if (cachedEnvironmentType != -1)
            return (GameController.EnvironmentType)cachedEnvironmentType;

        var settings = BaseSettings<ProjectSettings>.GetInstance();
        if (settings != null)
        {
            cachedEnvironmentType = (int) AdminGameMenu.ValidateEnvironment (settings.RuntimeSettings.Environment);
        }

        return (GameController.EnvironmentType) cachedEnvironmentType;
    }

    public static GameController.BuildType GetBuildType()
    {
        if (cachedBuildType != -1)
            return (GameController.BuildType)cachedBuildType;

        var settings = BaseSettings<ProjectSettings>.GetInstance();
        if (settings != null)
        {
            cachedBuildType = (int)settings.RuntimeSettings.BuildType;
        }

        return (GameController.BuildType)cachedBuildType;
    }

    public static string GetEnvironmentLabel()
	{
        if (!string.IsNullOrEmpty(cachedEnvironmentLabel))
            return cachedEnvironmentLabel;

        GameController.EnvironmentType env = GetEnvironment();

        switch (env)
		{
		case GameController.EnvironmentType.Demo:
            cachedEnvironmentLabel = "demo";
			break;
		case GameController.EnvironmentType.Dev:
            cachedEnvironmentLabel = "dev";
			break;
		default:
            cachedEnvironmentLabel = "prod";
			break;
		}

        return cachedEnvironmentLabel;
    }

    public static string GetPlatformLabel()
	{
        if (!string.IsNullOrEmpty(cachedPlatformLabel))
            return cachedPlatformLabel;

        var platform = GetPlatformSettings ();
		if (platform != null) {
		
			switch (platform.Platform) {
			case SupportedPlatforms.Android:
                cachedPlatformLabel = "ANDROID";
				break;
			case SupportedPlatforms.Ios:
                cachedPlatformLabel = "IOS";
				break;
			case SupportedPlatforms.UWP:
                cachedPlatformLabel = "UWP";
				break;
			default:
                cachedPlatformLabel = "unknown";
				break;
			}
		}

        return cachedPlatformLabel;
    }

    public static string GetPaymentPlatform()
	{
        if (!string.IsNullOrEmpty(cachedPaymentPlatform))
            return cachedPaymentPlatform;

        var platform = GetPlatformSettings ();
		if (platform != null) {

			switch (platform.Platform) {
			case SupportedPlatforms.Android:
				cachedPaymentPlatform = "PLAYSTORE";
				break;
			case SupportedPlatforms.Ios:
				cachedPaymentPlatform = "ITUNES";
				break;
			case SupportedPlatforms.UWP:
				cachedPaymentPlatform = "UWP";
				break;
			default:
				cachedPaymentPlatform = "UNKOWN";
				break;
			}
		}
			
		return cachedPaymentPlatform;
	}

	public static string GetPaymentEndpoint()
	{
        if (!string.IsNullOrEmpty(cachedPaymentEndpoint))
            return cachedPaymentEndpoint;

        PlatformSettingsEntry platform = GetPlatformSettings ();
		if (platform != null) {

			switch (platform.Platform) {
			case SupportedPlatforms.Android:
                cachedPaymentEndpoint = "payment/android";
				break;
			case SupportedPlatforms.Ios:
                cachedPaymentEndpoint = "payment/itunes";
				break;
			case SupportedPlatforms.UWP:
                cachedPaymentEndpoint = "payment/uwp";
				break;
			default:
                cachedPaymentEndpoint = "payment/unkown";
				break;
			}
		}

        return cachedPaymentEndpoint;

    }
	
	public static bool IsDev()
	{
        return GetEnvironment() == GameController.EnvironmentType.Dev;
	}

	public static bool IsDemo()
	{
		return GetEnvironment() == GameController.EnvironmentType.Demo;
	}

	public static bool IsProd()
	{
		return GetEnvironment() == GameController.EnvironmentType.Production;
	}

	public static string GetCDNGameUrl(string gameName)
	{
		return Utils.CombinePaths(string.Format(CDN_GR_BASE_PATH, gameName.ToLowerInvariant()));
	}

	public static string GetCDNIconUrl(string gameName, string icon)
	{
		return Utils.CombinePaths(GetCDNGameUrl(gameName), string.Format(CDN_GAME_ICONS_PATH, icon.ToLowerInvariant()));
	}

	public static string GetCDNWelcomeUrl(string gameName, string icon)
	{
		return Utils.CombinePaths(GetCDNGameUrl(gameName), string.Format(CDN_GAME_WELCOME_PATH, icon.ToLowerInvariant()));
	}


    public static string GetCDNCurrentGameUrl()
    {
        return GetCDNGameUrl(ProjectSettings.GetParentName());
    }

    public static string GetCDNCurrentGameResourceUrl(string resource)
    {
        return Utils.CombineURL(GetCDNGameUrl(ProjectSettings.GetParentName()), resource.ToLowerInvariant());
    }

	public static string GetCDNItemURL(string item)
	{
		return Utils.CombinePaths(GetCDNGameUrl("common"), string.Format(CDN_GAME_ITEMS_PATH, item));
	}

	public static string GetFacebookAppId()
	{
        if (!string.IsNullOrEmpty(cachedFacebookAppId))
            return cachedFacebookAppId;

        var settings = BaseSettings<ProjectSettings>.GetInstance();
		if (settings != null)
		{	
			switch (GetEnvironment())
			{
			    case GameController.EnvironmentType.Demo:
				    cachedFacebookAppId = settings.FacebookSettings.DemoAppId;
				    break;
			    case GameController.EnvironmentType.Dev:
				    cachedFacebookAppId = settings.FacebookSettings.DevAppId;
				    break;
			    default:
				    cachedFacebookAppId = settings.FacebookSettings.ProdAppId;
				    break;
			}
		}

        return cachedFacebookAppId;
    }

	public static string GetFacebookRuntimeAppId()
	{
        if (!string.IsNullOrEmpty(cachedFacebookRuntimeAppId))
            return cachedFacebookRuntimeAppId;

        var settings = BaseSettings<ProjectSettings>.GetInstance();
		if (settings != null) 
		{		
			switch (GetEnvironment()) 
			{
			    case GameController.EnvironmentType.Demo:
				    cachedFacebookRuntimeAppId = settings.FacebookSettings.DemoAppId;
				    break;
			    case GameController.EnvironmentType.Dev:
				    cachedFacebookRuntimeAppId = settings.FacebookSettings.DevAppId;
				    break;
			    default:
				    cachedFacebookRuntimeAppId = settings.FacebookSettings.ProdAppId;
				    break;
			}
		}

        return cachedFacebookRuntimeAppId;
    }

	public static string GetFacebookGraphAPIVersion()
	{
        if (!string.IsNullOrEmpty(cachedFacebookAPIVersion))
            return cachedFacebookAPIVersion;

        var settings = BaseSettings<ProjectSettings>.GetInstance();
		if (settings != null)
			return cachedFacebookAPIVersion = settings.FacebookSettings.GraphAPIVersion;

        return cachedFacebookAPIVersion;
    }

	public static string GetGameHost()
    {
        if (!string.IsNullOrEmpty(cachedNameHost))
            return cachedNameHost;
        
        var settings = BaseSettings<ProjectSettings>.GetInstance();
		if (settings != null)
		{
			switch (GetEnvironment ()) 
			{
			    case GameController.EnvironmentType.Demo:
				    cachedNameHost = settings.GameSettings.DemoGameHost;
				    break;
			    case GameController.EnvironmentType.Dev:
				    cachedNameHost = settings.GameSettings.DevGameHost;
				    break;
			    default:
				    cachedNameHost = settings.GameSettings.ProdGameHost;
				    break;
			}

            cachedNameHost = AdminGameMenu.ValidateHost(cachedNameHost);
		}

        return cachedNameHost;  
    }

    public static string GetAdminHost()
    {
        if (!string.IsNullOrEmpty(cachedAdminHost))
            return cachedAdminHost;

        var settings = BaseSettings<ProjectSettings>.GetInstance();
        if (settings != null)
        {
            switch (GetEnvironment())
            {
                case GameController.EnvironmentType.Demo:
                    cachedAdminHost = settings.GameSettings.DemoAdminHost;
                    if (string.IsNullOrEmpty(cachedAdminHost))
                       cachedAdminHost = "{0}/admin".Fmt(GetGameHost());
                    break;
                case GameController.EnvironmentType.Dev:
                    cachedAdminHost = settings.GameSettings.DevAdminHost;
                    if (string.IsNullOrEmpty(cachedAdminHost))
                       cachedAdminHost = "{0}/admin".Fmt(GetGameHost());
                    break;
                default:
                    cachedAdminHost = settings.GameSettings.ProdAdminHost;
                     if (string.IsNullOrEmpty(cachedAdminHost))
                       cachedAdminHost = "https://admin.gamehost.example";
                    break;
            }

            cachedAdminHost = AdminGameMenu.ValidateHost(cachedAdminHost);
        }

        return cachedAdminHost;
    }

	public static string GetGameHost(GameController.EnvironmentType env)
	{
		var settings = BaseSettings<ProjectSettings>.GetInstance();
		if (settings != null)
		{
			switch (env) 
			{
			case GameController.EnvironmentType.Demo:
				return settings.GameSettings.DemoGameHost;
			case GameController.EnvironmentType.Dev:
				return settings.GameSettings.DevGameHost;
			default:
				return settings.GameSettings.ProdGameHost;
			}
		}

		return null;
	}

	public static string GetBundleVersion()
    {
        if (cachedBundleVersion != null)
            return cachedBundleVersion;

        var version = BaseSettings<ProjectSettings>.GetInstance().GameSettings.BundleVersion;

        cachedBundleVersion = version;

        return cachedBundleVersion;

    }

    public static bool HasVersionChanged()
    {
        var prevVersion = Prefs.Get<int>(PREV_GAME_VERSION, -1);
        var currVersion = ProjectSettings.GetGameVersion();

        if (prevVersion == -1 || prevVersion != currVersion)
        {
            Prefs.Set(PREV_GAME_VERSION, currVersion);
            return true;
        }

        return false;
    }

	public static int GetGameVersion()
	{
		if (cachedGameVersion != -1)
			return cachedGameVersion;

	    var platform = GetPlatformSettings ();
        if (platform.Platform != SupportedPlatforms.Unsupported)
			cachedGameVersion = platform.GameVersion;

	    return cachedGameVersion;
	}

	public static string GetGameVersionLabel()
	{
		if (!string.IsNullOrEmpty (cachedGameVersionLabel)) {
			return cachedGameVersionLabel;
		}

		var versionNumber = GetBundleVersion ();
		var versionCode = GetBundleVersionCode ();

		var projectSettings = ProjectSettings.GetInstance ();
		var environmentName = GetEnvironmentLabel ();
		cachedGameVersionLabel = "v{0}.{1}-{2}.{3}.{4}".Fmt(versionNumber, versionCode, 
                                     projectSettings.GameSettings.BuildNumber, 
                                     string.IsNullOrEmpty(projectSettings.GameSettings.BuildID)?"ps":projectSettings.GameSettings.BuildID, 
                                     environmentName);

		return cachedGameVersionLabel;
	}

    public static int GetBundleVersionCode()
    {
        var platform = GetPlatformSettings();
        if (platform != null)
        {
            switch (platform.Platform)
            {
                case SupportedPlatforms.Android:
                    return platform.AndroidBundleVersionCode;
                case SupportedPlatforms.Ios:
                    return platform.IosBundleVersionCode;
                case SupportedPlatforms.UWP:
                    return platform.WSABundleVersionCode;
            }
        }
        return 0;

    }

    public static string GetGameName()
    {
        if (!string.IsNullOrEmpty(cachedGameName))
            return cachedGameName;

        var settings = GetInstance();
        if (settings != null)
        cachedGameName = settings.GameSettings.GameName;

        return cachedGameName;
    }

    public static string GetParentName()
    {
        if (!string.IsNullOrEmpty(cachedParentName))
            return cachedParentName;

        var settings = GetInstance();
        if (settings != null)
        cachedParentName = settings.GameSettings.ParentName;

        return cachedParentName;
    }

    public static string GetResourcesName()
    {
        if (!string.IsNullOrEmpty(cachedResourcesName))
            return cachedResourcesName;

        var settings = GetInstance();
        if (settings != null)
        cachedResourcesName = settings.GameSettings.ResourcesName;

        return cachedResourcesName;
    }

    public static string GetConfigName()
    {
        if (!string.IsNullOrEmpty(cachedConfigName))
            return cachedConfigName;

        var settings = GetInstance();
        if (settings != null)
        cachedConfigName = settings.ConfigName;

        return cachedConfigName;
    }

    public static string GetResourceFolder(bool common = false)
    {
        if (common && !string.IsNullOrEmpty(cachedResourceFolderCommon))
            return cachedResourceFolderCommon;

        if (!common && !string.IsNullOrEmpty(cachedResourceFolderGame))
            return cachedResourceFolderGame;

        var settings = GetInstance();

        var resourceFolder = string.Empty;

        if (settings != null)
        {
            if (common)
            {
                cachedResourceFolderCommon = "common";
                resourceFolder = cachedResourceFolderCommon;
            }
            else
            {
                cachedResourceFolderGame = settings.GameSettings.ResourcesName;
                resourceFolder = cachedResourceFolderGame;
            }
        }

        return resourceFolder;
    }

	public static int GetGameId()
	{
        if (cachedGameId != -1)
            return cachedGameId;

        var settings = GetInstance();
        if (settings != null)
            cachedGameId = settings.GameSettings.Id;

        return cachedGameId;
	}

	public static string GetUPID()
	{
        if (!string.IsNullOrEmpty(cachedUPID))
            return cachedUPID;

        var settings = GetInstance();
	    if (settings != null)
            cachedUPID = settings.GameSettings.UnityProjectID;

        return cachedUPID;
	}

    public static bool UsesLetterBox()
    {
        if (cachedUsesLetterBox.HasValue)
            return cachedUsesLetterBox.Value;

        var settings = GetInstance();
        if (settings != null)
            cachedUsesLetterBox = settings.GameStyleSettings.UsesLetterBox;

        return cachedUsesLetterBox.HasValue && cachedUsesLetterBox.Value;
    }

    public static Color GetLetterBoxColor()
    {
        var settings = GetInstance();
        if (settings != null)
            return settings.GameStyleSettings.LetterBoxColor;

        return Color.black;
    }

    public static GameObject GetSpinner(SpinnerType type)
    {
        var settings = GetInstance();
        if (settings != null)
        {
            switch (type)
            {
                case SpinnerType.Default:
                    return settings.GameStyleSettings.DefaultSpinnerPrefab;
                case SpinnerType.Random:
                    return settings.GameStyleSettings.RandomSpinnerPrefab;
                case SpinnerType.Game:
                    return settings.GameStyleSettings.GameSpinnerPrefab;
            }
        }

        return null;
    }

	public static SceneItemSettingsEntry GetSceneSettings(string sceneName)
	{
		var settings = GetInstance();
		if (settings != null) {
			for (int i = 0; i < settings.SceneSettings.Scenes.Count; i++) {
				var item = settings.SceneSettings.Scenes [i];

				if (item.Enable && item.Name.EqualsIgnoreCase (sceneName)) {
					return item;
				}
			}
		}

		return null;
	}

	public static CloneSettingsEntry GetCloneSettings()
	{
		var settings = GetInstance();
		if (settings != null) {
			return settings.GameSettings.CloneSettings;
		}

		return null;
	}

	public static bool CheckCloneType(CloneType type)
	{
		var setting = GetCloneSettings ();
		return setting != null && setting.Type == type;
	}
}

}
