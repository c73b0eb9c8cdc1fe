/*
 * Tracks the active visual theme and applies themed remote backgrounds and logos to the current
 * scene. A MultiGate tracks that work, and its open state is exposed as IsReady. Initialize
 * subscribes to travel events: starting a travel closes the gate, and a loaded scene triggers
 * RefreshTheme. RefreshTheme either opens the gate at once or replaces it with one sized to the
 * sprite loads it starts, and each load callback knocks once. UpdateTheme recomputes the theme and
 * its music path, and refreshes only when the name changed. Static helpers build server resource
 * paths, and StartupPreload fills the download cache with login, lobby and game images ahead of
 * time.
 */
using System;
using TaldaRio;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Guest;
using TaldaRio.Guest.Settings;
using TaldaRio.Jobs;
using TaldaRio.Settings;
using TaldaRio.Profiling;
using UnityEngine;

namespace TaldaRio
{
	public class ThemeManager : SingletonDefault<ThemeManager>
	{
		public enum PredefinedThemes
		{
			defaultTheme,
			christmas,
			halloween,
			sanvalentin
		}

		public ThemeManager() { }

		private const string REMOTE_BG_URL = "graphicsResources/mobile/{0}/themes/{1}/{2}/bg";
		private const string REMOTE_LOGO_URL = "graphicsResources/mobile/{0}/themes/{1}/{2}/logo";
		private const string REMOTE_RESOURCE_URL = "graphicsResources/mobile/{0}/themes/{1}/{2}/";
		public const string DEFAULT_THEME = "default";
		/// <summary>
		/// defaultTheme maps to "default", and every other value uses its enum name, so sanvalentin
		/// gives "sanvalentin".
		/// </summary>
		public static string GetThemeName(PredefinedThemes theme)
		{
			switch (theme)
			{
				case PredefinedThemes.defaultTheme: return DEFAULT_THEME;
			}

			return theme.ToString();
		}

		public string CurrentTheme { get; private set; }
		public string CurrentBackgroundMusic { get; private set; }
		public bool IsReady { get { return gate.IsOpen; } }

		public bool IsDefaultTheme
		{
			get { return CurrentTheme.EqualsIgnoreCase(DEFAULT_THEME); }
		}

		private MultiGate gate;
		/// <summary>
		/// This replaces the gate object rather than resetting it; pending load callbacks knock
		/// whichever gate the field holds when they run.
		/// </summary>
		public void SetGate(int knocks)
		{
			gate = new MultiGate(knocks);
		}

		public void OpenGate()
		{
			gate.Open();
		}

		public void KnockGate()
		{
			gate.Knock();
		}

		public void UpdateTheme(string theme)
		{
			// Computed before the override is applied, so it compares the requested name, not the
			// overridden one, with the current theme.
			bool changed = !CurrentTheme.EqualsIgnoreCase(theme);

			CurrentTheme = AdminGameMenu.GetThemeOverride(theme);
			// The second argument is the default music path, for example
			// "Common/Audio/background-christmas" for theme christmas.
			CurrentBackgroundMusic = DefaultGameServerSettings.Theme.Presets.GetThemeMusicOrDefault(CurrentTheme, string.Format("Common/Audio/background-{0}", CurrentTheme));

			if (changed)
			{
				RefreshTheme();
			}
			else
			{
				//if not changed, we don't need to refresh stuff
				gate.Open();
			}
		}

		/// <summary>
		/// Only renames the theme: music, the gate and scene sprites are left untouched.
		/// </summary>
		public void ChangeCurrentThemeName(string theme)
		{
			CurrentTheme = AdminGameMenu.GetThemeOverride(theme);
		}

		/// <summary>
		/// True only when a GameController exists, a theme name is set, and the current scene is
		/// non-null and not a game scene.
		/// </summary>
		public static bool ShouldThemeOverride()
		{
			if(GameController.Instance)
			{ 
				ThemeManager themeManagerInstance = Instance;
				Scene currentSceneInstance = GameController.Instance.CurrentScene;

				return !string.IsNullOrEmpty(themeManagerInstance.CurrentTheme) && currentSceneInstance != null && !currentSceneInstance.IsGame;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Also requires that Redirector.Exists reports the theme's music path.
		/// </summary>
		public static bool ShouldThemeOverrideBackgroundMusic()
		{
			return ShouldThemeOverride() && Redirector.Exists(Instance.CurrentBackgroundMusic);
		}

		protected override void Initialize()
		{
			base.Initialize();

			gate = new MultiGate(1);

			GlobalEventManager.AddListener<AppLifeCycleTravelStartedEvent>(OnTravelToSceneStarted);
			GlobalEventManager.AddListener<AppLifeCycleTravelNewSceneLoadedEvent>(OnTravelToSceneCompleted);

			// Assigning the active theme first means UpdateTheme sees no change, so startup opens
			// the gate without refreshing scene sprites, though music and the override are still
			// applied.
			CurrentTheme = DefaultGameServerSettings.Theme.Active;
			UpdateTheme(CurrentTheme);
		}

		private void OnTravelToSceneStarted(AppLifeCycleTravelStartedEvent e)
		{
			// Keeps IsReady false from the start of travel until the new scene's theme work
			// finishes.
			gate.Close();
		}

		private void OnTravelToSceneCompleted(AppLifeCycleTravelNewSceneLoadedEvent e)
		{
			RefreshTheme();
		}

		private void RefreshTheme()
		{
			Scene scene = GameController.Instance.CurrentScene;

			// Scenes that don't opt in, and a missing scene, need no themed assets, so the gate
			// opens immediately.
			if(scene == null || !scene.ShouldOverrideTheme)
			{
				gate.Open();
				return;
			}

			// The gate is passed by ref so the scene can replace or knock it itself; true means
			// the scene took over.
			if(scene.HandleTheme(ref gate))
			{
				//scene handled the gate, we're done
				return;
			}

			Scene.SceneType sceneType = scene.GetSceneType();
			switch(sceneType)
			{
				case Scene.SceneType.Entry:
					gate.Open();
					break;
				case Scene.SceneType.Login:
					// Uses the configured login background name; if that is null or empty,
					// UpdateLoginTheme falls back to the scene's own name.
					UpdateLoginTheme(scene, GuestLoginSettings.LoginSceneBackgroundName);
					break;
				case Scene.SceneType.Lobby:
					UpdateLobbyTheme(scene);
					break;
				case Scene.SceneType.Game:
					UpdateGameTheme(scene);
					break;
				default:
					// Unknown scene types still open the gate so IsReady does not stay false, then
					// report the gap through the assert.
					gate.Open();
					DebugUtils.Assert("Missing theme handling for scene {0}", sceneType);
					break;
			}
		}

		public void UpdateLoginTheme(Scene scene, string sceneName = null)
		{
			string sceneNameToUse = !string.IsNullOrEmpty(sceneName) ? sceneName : scene.GetSceneName();

			// Two knocks, one from the background and one from the logo. Each Apply method knocks
			// even when the object or RemoteSprite is missing, so the count is reached either way.
			SetGate(2);
			ApplyRemoteBackgroundTo(scene.GetChildGameObject("GameBg"), sceneNameToUse);
			ApplyRemoteLogoTo(scene.GetChildGameObject("GameLogo"), sceneNameToUse);
		}

		public void UpdateLobbyTheme(Scene scene, string sceneName = null)
		{
			string sceneNameToUse = !string.IsNullOrEmpty(sceneName) ? sceneName : scene.GetSceneName();

			SetGate(2);
			ApplyRemoteBackgroundTo(scene.GetChildGameObject("Background"), sceneNameToUse);
			ApplyRemoteLogoTo(scene.GetChildGameObject("SpriteLogo"), sceneNameToUse);
		}

		public void UpdateGameTheme(Scene scene, string sceneName = null)
		{
			string sceneNameToUse = !string.IsNullOrEmpty(sceneName) ? sceneName : scene.GetSceneName();

			// Game scenes only get a background, hence a single knock.
			SetGate(1);
			ApplyRemoteBackgroundTo(scene.GetChildGameObject("Background"), sceneNameToUse);
		}

		public void ApplyRemoteBackgroundTo(GameObject go, string sceneName)
		{
			RemoteSprite sprite = go != null ? go.GetComponent<RemoteSprite>() : null;
			if(sprite != null)
			{
				sprite.CacheType = DownloadController.CacheType.Version;
				// Knocks whether or not the sprite loaded, so a failed download still counts
				// toward opening the gate.
				sprite.SetSprite(GetBackgroundPath(sceneName), (success) => { gate.Knock(); });
			}
			else
			{
				gate.Knock();
			}
		}

		public string GetBackgroundPath(string resourceName)
		{
			return GetBackgroundPathStatic(resourceName, CurrentTheme);
		}

		public string GetLogoPath(string resourceName)
		{
			return GetLogoPathStatic(resourceName, CurrentTheme);
		}

		public void ApplyRemoteLogoTo(GameObject go, string sceneName)
		{
			RemoteSprite sprite = go != null ? go.GetComponent<RemoteSprite>() : null;
			if (sprite != null)
			{
				sprite.CacheType = DownloadController.CacheType.Version;
				sprite.SetSpriteLocale(GetLogoPath(sceneName), null, (success) => { gate.Knock(); });//it needs to be localized
			}
			else
			{
				gate.Knock();
			}
		}

		public string GetResourcePath(string resourceName)
		{	
			return GetResourcePathStatic(resourceName, CurrentTheme);
		}


		/// <summary>
		/// When localized, appends "/&lt;locale code&gt;", so ".../logo" becomes ".../logo/en" for
		/// locale "en".
		/// </summary>
		public static string LocalizeResourceConditionl(string resource, bool localized)
	    {
			return localized ? resource + "/" + Locales.Instance.LocaleCode : resource;
		}

		/// <summary>
		/// With game "mygame", theme null, active theme "christmas" and resource "lobby", this
		/// gives "graphicsResources/mobile/mygame/themes/christmas/lobby/bg".
		/// </summary>
		public static string GetBackgroundPathStatic(string resourceName, string theme = null, bool localized = false)
	    {
			return LocalizeResourceConditionl(REMOTE_BG_URL.Fmt(ProjectSettings.GetGameName(), (theme != null ? theme : DefaultGameServerSettings.Theme.Active), resourceName), localized);
		  }

	    public static string GetLogoPathStatic(string resourceName, string theme = null, bool localized = false)
	    {
			string path = REMOTE_LOGO_URL.Fmt(ProjectSettings.GetGameName(), (theme != null ? theme : DefaultGameServerSettings.Theme.Active), resourceName);
			return LocalizeResourceConditionl(path, localized);
		}

	    public static string GetResourcePathStatic(string resourceName, string theme = null, bool localized = false)
	    {
			return LocalizeResourceConditionl(REMOTE_RESOURCE_URL.Fmt(ProjectSettings.GetGameName(), (theme != null ? theme : DefaultGameServerSettings.Theme.Active), resourceName), localized);
	    }

	    public static void StartupPreload(Action onFinished = null)
		{
	        ScriptProfiler.Start<EntryPreloadStat>();
			DownloadController downloadController = GameController.GetInstance().DownloadController;

			// The base knock is the one from ThemeSettings.StartupPreload below. Login adds two
			// (background and logo), and lobby and game add one each, so login plus game gives 4.
			int knocksToPreload = 1;
			if (ThemeSettings.PreloadLogin)
			{
				knocksToPreload += 2;
			}
			if (ThemeSettings.PreloadLobby)
			{
				knocksToPreload += 1;
			}
			if (ThemeSettings.PreloadGame)
			{
				knocksToPreload += 1;
			}
			
			// The profiler stop always waits for the gate. onFinished only waits for it in
			// blocking mode; in non-blocking mode it is called at the end of this method instead.
			MultiGate preloadGate = new MultiGate(knocksToPreload, ()=>  {
				if(ThemeSettings.BlockingStartupPreload) 
				{
					onFinished.SafeInvoke();
				}
				ScriptProfiler.Stop<EntryPreloadStat>();
			});

			if (ThemeSettings.PreloadLogin)
			{
				downloadController.DownloadImage(GetBackgroundPathStatic(GuestLoginSettings.LoginSceneBackgroundName ?? "login", null, false), DownloadController.CacheType.Version, null, (sucess, texture) => {
					if(preloadGate != null) { preloadGate.Knock(); };
				});
				// The login logo is requested localized while the background is not. Both use the
				// configured login background name, or "login" when it is null.
				downloadController.DownloadImage(GetLogoPathStatic(GuestLoginSettings.LoginSceneBackgroundName ?? "login", null, true), DownloadController.CacheType.Version, null, (sucess, texture) => {
					if (preloadGate != null) { preloadGate.Knock(); };
				});
			}

			if (ThemeSettings.PreloadLobby)
			{
				downloadController.DownloadImage(GetBackgroundPathStatic("lobby", null, false), DownloadController.CacheType.Version, null, (sucess, texture) => preloadGate.Knock());
			}

			if (ThemeSettings.PreloadGame)
			{
				downloadController.DownloadImage(GetBackgroundPathStatic("game", null, false), DownloadController.CacheType.Version, null, (sucess, texture) => { if (preloadGate != null) { preloadGate.Knock(); }; });
			}

			ThemeSettings.StartupPreload(() => {
				if (preloadGate != null)
				{
					preloadGate.Knock();
				}
			});

			// In non-blocking mode the caller continues at once while the downloads proceed in the
			// background.
			if (!ThemeSettings.BlockingStartupPreload)
			{
				onFinished.SafeInvoke();
			}
		}

		/// <summary>
		/// RawPath downloads the path as given, while the other types build a themed path from the
		/// active theme and the asset's localization flag. Any type not listed starts no download
		/// and never calls onFinished.
		/// </summary>
		public static void PreloadAsset(PreloadAssetDefinition asset, System.Action<bool> onFinished = null)
		{
			DownloadController downloadController = GameController.GetInstance().DownloadController;
			switch (asset.Type)
			{
				case PreloadAssetDefinition.AssetType.RawPath:
					downloadController.DownloadImage(asset.Path, DownloadController.CacheType.Version, null, (success, texture) => { onFinished.SafeInvoke(success); });
					break;
				case PreloadAssetDefinition.AssetType.Background:
					downloadController.DownloadImage(GetBackgroundPathStatic(asset.Path, null, asset.IsLocalized), DownloadController.CacheType.Version, null, (success, texture) => { onFinished.SafeInvoke(success); });
					break;
				case PreloadAssetDefinition.AssetType.Logo:
					downloadController.DownloadImage(GetLogoPathStatic(asset.Path, null, asset.IsLocalized), DownloadController.CacheType.Version, null, (success, texture) => { onFinished.SafeInvoke(success); });
					break;
				case PreloadAssetDefinition.AssetType.Resources:
					downloadController.DownloadImage(GetResourcePathStatic(asset.Path, null, asset.IsLocalized), DownloadController.CacheType.Version, null, (success, texture) => { onFinished.SafeInvoke(success); });
					break;
			}
		}
	}
}
