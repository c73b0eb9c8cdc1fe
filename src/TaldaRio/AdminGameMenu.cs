/*
 * An admin-menu page for overriding the server environment and host, the locale, the tk2d platform
 * resolution and the color theme, for reconnecting with an optional promo, and for toggling
 * long-press widget info. It also shows a text dump of runtime state. OnOpen fills each dropdown
 * from enum names or locale codes, selects the current value and wires the save and reset buttons.
 * Overrides live in Prefs, and the static readers (ValidateEnvironment, ValidateHost,
 * GetTk2dPlatformEnum, GetThemeOverride) return the stored value or the caller's fallback. Saving
 * an environment quits the app, while saving a platform reloads the startup scene and then
 * reconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Facebook.Unity;
using TaldaRio.Extensions;
using TaldaRio.Profiling;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TaldaRio
{
	public class AdminGameMenu : AdminMenuCategory<AdminGameMenu>
	{
		public const string MENU_TITLE = "General";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminGameMenu";

		/// <summary>
		/// The dropdown index is cast directly to and from this enum, and the index is what Prefs
		/// stores, so RES_4x is 0, RES_2x is 1 and RES_1x is 2. Reordering the members changes what
		/// an already saved value means.
		/// </summary>
		public enum PlatformResolution { RES_4x, RES_2x, RES_1x }

		private const string ENV_PROP = "environment";
		private const string HOST_URL_PROP = "hosturl";
        /// <summary>
        /// Unlike the other keys, this one is read and written as it stands, without going through
        /// GetPropKey.
        /// </summary>
        private const string LONG_PRESS_INFO_PROP = "ui.longpressinfo";
        private const string TK2D_PLATFORM_PROP = "tk2dplatform";

		public Dropdown environmentDropdown;
		public InputField environmentHost;
		public UnityEngine.UI.Button environmentSaveButton;
		public UnityEngine.UI.Button environmentResetButton;
		public Dropdown localeDropdown;
		public UnityEngine.UI.Button localeSaveButton;
		public UnityEngine.UI.Button localeResetButton;

		private const string THEME_PROP = "theme.override";
		public Dropdown themeDropdown;
		public InputField themeCustom;
		public UnityEngine.UI.Button themeSaveButton;
		public UnityEngine.UI.Button themeResetButton;

        public Dropdown platformDropdown;
        public UnityEngine.UI.Button platformSaveButton;
        public UnityEngine.UI.Button platformResetButton;

        public InputField psPromoInput;

        public UnityEngine.UI.Button reconnectButton;

        public Toggle showWidgetInfoOnLongPress;

		public Text gameInfoText;

		public static AdminMenu.Category CreateCategory()
		{
			return new AdminMenu.Category() { AdminOnly = false, Title = MENU_TITLE, PrefabResource = MENU_PREFAB };
		}

		/// <summary>
		/// The override is stored as an int and cast back to the enum. When nothing is stored, the
		/// currentEnv passed in is the default that Prefs.Get returns.
		/// </summary>
		public static GameController.EnvironmentType ValidateEnvironment(GameController.EnvironmentType currentEnv)
		{
			return (GameController.EnvironmentType)Prefs.Get(GetPropKey(ENV_PROP), (int)currentEnv);
		}

		/// <summary>
		/// A stored empty host counts as no override. For example, SaveEnvironment run with a blank
		/// host field stores "", and this method then returns currentHost.
		/// </summary>
		public static string ValidateHost(string currentHost)
		{
			string hostUrl = Prefs.Get(GetPropKey(HOST_URL_PROP), currentHost);
			return string.IsNullOrEmpty(hostUrl) ? currentHost : hostUrl;
		}

        /// <summary>
        /// Only the exact strings "4x" and "2x" map to the higher resolutions. Any other string,
        /// including null, falls to the default branch and yields RES_1x.
        /// </summary>
        public static PlatformResolution CurrentScreenTk2dPlatformEnum()
        {
            switch(ScreenUtils.CurrentScreenTk2dPlatform())
            {
                case "4x":
                    return PlatformResolution.RES_4x;
                case "2x":
                    return PlatformResolution.RES_2x;
                default:
                    return PlatformResolution.RES_1x;
            }
        }


        /// <summary>
        /// Returns the saved platform override if there is one. Otherwise it returns the value
        /// derived from the current screen. OnOpen uses the result to select the dropdown entry,
        /// and GetTk2dPlatform turns it back into a string.
        /// </summary>
        public static PlatformResolution GetTk2dPlatformEnum()
        {
            return (PlatformResolution) Prefs.Get(GetPropKey(TK2D_PLATFORM_PROP), (int) CurrentScreenTk2dPlatformEnum());
        }

        /// <summary>
        /// The inverse of the mapping in CurrentScreenTk2dPlatformEnum. For example, a stored value
        /// of 1 becomes RES_2x, which becomes "2x".
        /// </summary>
        public static string GetTk2dPlatform()
        {
            switch(GetTk2dPlatformEnum())
            {
                case PlatformResolution.RES_4x:
                    return "4x";
                case PlatformResolution.RES_2x:
                    return "2x";
                default:
                    return "1x";
            }
        }

        /// <summary>
        /// OnOpen reads this to set the toggle, and OnLongPressChanged writes the same key.
        /// </summary>
        public static bool ShowWidgetInfoOnLongPress()
        {
            return Prefs.Get<bool>(LONG_PRESS_INFO_PROP);
        }

		public override void OnOpen()
		{
			base.OnOpen();

			// Environment

			environmentDropdown.AddOptions(MiscExt.EnumNames(typeof(GameController.EnvironmentType)).ToList());
			// Casting the enum to int and using it as the dropdown index requires option i to be
			// the name of the enum member whose value is i.
			environmentDropdown.value = (int)ProjectSettings.GetEnvironment();
			// The listener is added after the initial value is assigned. Setting value fires
			// onValueChanged, and adding the listener first would make OnEnvChanged overwrite the
			// host field on open.
			environmentDropdown.onValueChanged.AddListener(OnEnvChanged);

			// Shows the host currently in use. If this text is edited before Save, the edited host
			// is what gets stored.
			environmentHost.text = ProjectSettings.GetGameHost();
			environmentSaveButton.onClick.AddListener(SaveEnvironment);
			environmentResetButton.onClick.AddListener(ResetEnvironment);

			// Locales

			List<string> localeLabels = LocaleCodes.LocaleCultures.ToList();
			localeDropdown.AddOptions(localeLabels);
			// IndexOf returns -1 when the current culture code is not one of LocaleCultures.
			localeDropdown.value = localeLabels.IndexOf(Locales.GetInstance().LocaleCultureCode);
			localeSaveButton.onClick.AddListener(SaveLocale);
			localeResetButton.onClick.AddListener(ResetLocale);

            // Platform (ttk2d)

            platformDropdown.AddOptions(MiscExt.EnumNames(typeof(PlatformResolution)).ToList());
            // Follows the same index-equals-enum rule. For example, a saved RES_2x selects option
            // 1.
            platformDropdown.value = (int) GetTk2dPlatformEnum();
            platformSaveButton.onClick.AddListener(SavePlatform);
            platformResetButton.onClick.AddListener(ResetPlatform);

            // Reconnect

            reconnectButton.onClick.AddListener(Reconnect);

            // Color theme

			themeDropdown.AddOptions(MiscExt.EnumNames(typeof(ThemeManager.PredefinedThemes)).ToList());
			try
			{
				themeDropdown.value = (int)ThemeManager.Instance.CurrentTheme.ToEnum<ThemeManager.PredefinedThemes>();
			}
			// If the current theme doesn't exist, default to the first one
			catch(Exception) { themeDropdown.value = 0; }
			// Registered after the initial selection so that opening the menu does not fire
			// OnThemeChanged.
			themeDropdown.onValueChanged.AddListener(OnThemeChanged);

			// The field shows the actual theme name. That name can be a custom one even when the
			// dropdown fell back to option 0.
			themeCustom.text = ThemeManager.Instance.CurrentTheme;
			themeSaveButton.onClick.AddListener(SaveTheme);
			themeResetButton.onClick.AddListener(ResetTheme);

            // Long Press
            showWidgetInfoOnLongPress.isOn = ShowWidgetInfoOnLongPress();
            // Added after isOn is set so that the initial assignment does not write the pref back.
            showWidgetInfoOnLongPress.onValueChanged.AddListener(OnLongPressChanged);

			// In the shown code the info text is generated only here, so it reflects the state at
			// the moment the menu was opened.
			RefreshInfoText();
		}

        private void OnLongPressChanged(bool enabled)
        {
            Prefs.Set(LONG_PRESS_INFO_PROP, enabled);
        }

        /// <summary>
        /// Stores the selected index, which GetTk2dPlatformEnum reads back as the enum. It then
        /// loads the startup scene, closes the admin menu and reconnects, passing along any promo
        /// typed in psPromoInput.
        /// </summary>
        private void SavePlatform()
        {
            Prefs.Set(GetPropKey(TK2D_PLATFORM_PROP), platformDropdown.value);
            ReloadFromStartup();
            Reconnect();
        }

        /// <summary>
        /// With the key deleted, GetTk2dPlatformEnum falls back to the platform derived from the
        /// screen.
        /// </summary>
        private void ResetPlatform()
        {
            Prefs.DeleteKey(GetPropKey(TK2D_PLATFORM_PROP));
            ReloadFromStartup();
            Reconnect();
        }

		/// <summary>
		/// Previews the default host for the chosen environment and replaces any hand-edited host.
		/// Nothing is stored until SaveEnvironment runs.
		/// </summary>
		private void OnEnvChanged(int value)
		{
			environmentHost.text = ProjectSettings.GetGameHost((GameController.EnvironmentType)value);
		}

		/// <summary>
		/// Stores the environment index and whatever host text is present, then clears persistent
		/// storage. ReloadGame then quits the app instead of reloading a scene.
		/// </summary>
		private void SaveEnvironment()
		{
			Prefs.Set(GetPropKey(ENV_PROP), environmentDropdown.value);
			Prefs.Set(GetPropKey(HOST_URL_PROP), environmentHost.text);
            Prefs.ClearPersistentStorage();
			ReloadGame();
		}

		private void ResetEnvironment()
		{
			Prefs.DeleteKey(GetPropKey(ENV_PROP));
			Prefs.DeleteKey(GetPropKey(HOST_URL_PROP));
            Prefs.ClearPersistentStorage();
			ReloadGame();
		}

		/// <summary>
		/// Indexes the same LocaleCultures list that filled the dropdown in OnOpen, so option i
		/// maps to culture i.
		/// </summary>
		private void SaveLocale()
		{
			Locales.GetInstance().ReloadLocales(LocaleCodes.LocaleCultures[localeDropdown.value]);
		}

		/// <summary>
		/// Reloads locales for the device's system language. It then deletes the
		/// "game.locale.current" key directly through PlayerPrefs, bypassing Prefs and GetPropKey.
		/// </summary>
		private void ResetLocale()
		{
			Locales.GetInstance().ReloadLocales(LocaleCodes.LanguageCultureName(UnityEngine.Application.systemLanguage));
			PlayerPrefs.DeleteKey("game.locale.current");
		}

		/// <summary>
		/// Closes the admin menu after the scene load has been requested.
		/// </summary>
		private void ReloadFromStartup()
		{
			Redirector.LoadScene(ProjectSettings.GetInstance().SceneSettings.StartupScene.Name);
			AdminMenu.Close();
		}

		/// <summary>
		/// Quit runs inside the disconnect callback, so it happens only after ForceDisconnect
		/// reports back, whatever the success value. Application.Quit has no effect in the Unity
		/// editor.
		/// </summary>
		private void ReloadGame()
		{
			GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.None, (success) =>
			{
				Application.Quit();
			});
		}

		/// <summary>
		/// Only fills the name field from the predefined theme. Applying it still needs SaveTheme.
		/// </summary>
		private void OnThemeChanged(int value)
		{
			themeCustom.text = ThemeManager.GetThemeName((ThemeManager.PredefinedThemes)value);
		}

		/// <summary>
		/// Stores the typed text as it is, so names outside PredefinedThemes can be saved.
		/// </summary>
		private void SaveTheme()
		{
            SetThemeOverride(themeCustom.text);
		}

		/// <summary>
		/// Clears the override and, while playing, switches to "default". The dropdown is then
		/// re-synced from the current theme. Setting the value fires OnThemeChanged only when the
		/// index actually changes, so themeCustom is refreshed only in that case.
		/// </summary>
		private void ResetTheme()
		{
            ClearThemeOverride();

			try
			{
				themeDropdown.value = (int)ThemeManager.Instance.CurrentTheme.ToEnum<ThemeManager.PredefinedThemes>();
			}
			// If the current theme doesn't exist, default to the first one
			catch(Exception) { themeDropdown.value = 0; }
		}

		private void BackToEntry()
		{
			GameController.GetCurrentScene().TravelToScene(ProjectSettings.GetInstance().SceneSettings.EntryScene.Name);
		}

        public static string GetThemeOverride(string currentTheme)
        {
            return Prefs.Get<string>(GetPropKey(THEME_PROP), currentTheme);
        }

        /// <summary>
        /// The pref is always written. The live theme and background music are updated only when
        /// Application.isPlaying, so the music refresh follows the theme change.
        /// </summary>
        public static void SetThemeOverride(string theme)
        {
            Prefs.Set(GetPropKey(THEME_PROP), theme);

            if (Application.isPlaying)
            {
                ThemeManager.Instance.UpdateTheme(theme);
                GameController.GetCurrentScene().RefreshBackgroundMusic();
            }
        }

        /// <summary>
        /// The counterpart of SetThemeOverride. While playing, it applies the "default" theme name
        /// instead of the cleared value.
        /// </summary>
        public static void ClearThemeOverride()
        {
            Prefs.DeleteKey(GetPropKey(THEME_PROP));

            if (Application.isPlaying)
            {
                ThemeManager.Instance.UpdateTheme("default");
                GameController.GetCurrentScene().RefreshBackgroundMusic();
            }
        }

        /// <summary>
        /// A non-empty promo is set on the current deep link, and the link is marked as not yet
        /// sent to SFS before reconnecting. An empty field leaves the deep link untouched.
        /// </summary>
        private void Reconnect()
        {
            string promo = psPromoInput.text;
            if (!string.IsNullOrEmpty(promo))
            {
                GameController.Instance.Connection.CurrentDeepLink.SetPromo(promo);
                GameController.Instance.Connection.CurrentDeepLink.SentToSFS = false;
            }

            GameClient.Instance.Reconnect();
        }

		/// <summary>
		/// The General, Auth, Device, SmartFox and Profiler sections are always written. The
		/// Credentials, Configuration, Guest, Campaigns and Player sections appear only when their
		/// source object is non-null. The &lt;b&gt; tags are rich-text markup for the UI Text.
		/// </summary>
		public static string GenerateInfoText()
		{
			StringBuilder infIoText = new StringBuilder();

			// General
			infIoText.AppendLine("<b>GENERAL:</b>");
			infIoText.AppendLineFormat(" - Env: {0}", ProjectSettings.GetEnvironmentLabel());
            infIoText.AppendLineFormat(" - Platform: {0}", ProjectSettings.GetPlatformLabel());
			infIoText.AppendLineFormat(" - Locale: {0}", Locales.GetInstance().LocaleCode);
			infIoText.AppendLineFormat(" - ParentName: {0}", ProjectSettings.GetParentName());
			infIoText.AppendLineFormat(" - GameName: {0}", ProjectSettings.GetGameName());
			infIoText.AppendLineFormat(" - Game Host: {0}", ProjectSettings.GetGameHost());
			infIoText.AppendLineFormat(" - Admin Port: {0}", 5050);
			infIoText.AppendLineFormat(" - PublicIp: {0}", NetUtils.GetPublicIp());
			infIoText.AppendLineFormat(" - PrivateIp: {0}", NetUtils.GetPrivateIp());
			infIoText.AppendLineFormat(" - Version: v{0} [{1}]", GameClient.Instance.GameVersionLabel, GameClient.Instance.GameVersion);
            infIoText.AppendLineFormat(" - Chat Active: {0}", GameClient.Instance.ChatSubscribed);
			infIoText.AppendLineFormat(" - Unity version: {0}", Application.unityVersion);

			// Auth
			infIoText.AppendLine("\n<b>AUTH:</b>");
			infIoText.AppendLineFormat(" - Login Type: {0}", GameController.Instance.Connection.CurrentLoginType);
			infIoText.AppendLineFormat(" - Token: {0}", TalsavikConnection.CurrentToken.Token);

			// Credentials
            if (TalsavikConnection.CurrentCredentials != null)
            {
                infIoText.AppendLine("\n<b>CREDENTIALS:</b>");
                infIoText.AppendLineFormat(" - User: {0}", TalsavikConnection.CurrentCredentials.Username);
                infIoText.AppendLineFormat(" - IdUser: {0}", TalsavikConnection.CurrentCredentials.IdUser);
                infIoText.AppendLineFormat(" - IdVideoGame: {0}", TalsavikConnection.CurrentCredentials.IdVideoGame);
                infIoText.AppendLineFormat(" - ShowPubli: {0}", TalsavikConnection.CurrentCredentials.ShowPubli);
                infIoText.AppendLineFormat(" - ShowRewards: {0}", TalsavikConnection.CurrentCredentials.ShowRewards);
                infIoText.AppendLineFormat(" - ShowOfferwalls: {0}", TalsavikConnection.CurrentCredentials.ShowOfferwalls);
                infIoText.AppendLineFormat(" - Environment: {0}", TalsavikConnection.CurrentCredentials.Environment);
                infIoText.AppendLineFormat(" - Locale: {0}", TalsavikConnection.CurrentCredentials.Locale);
                infIoText.AppendLineFormat(" - AuthType: {0}", TalsavikConnection.CurrentCredentials.AuthType);
                infIoText.AppendLineFormat(" - TalsavikToken: {0}", TalsavikConnection.CurrentCredentials.TalsavikToken);
            }

			// Configuration
            if (TalsavikConnection.CurrentConfiguration != null)
            {
                infIoText.AppendLine("\n<b>CONFIGURATION:</b>");
                infIoText.AppendLineFormat(" - Timestamp: {0}", TalsavikConnection.CurrentConfiguration.Timestamp);
                infIoText.AppendLineFormat(" - Host: {0}", TalsavikConnection.CurrentConfiguration.Host);
                infIoText.AppendLineFormat(" - Port: {0}", TalsavikConnection.CurrentConfiguration.Port);
                infIoText.AppendLineFormat(" - Zone: {0}", TalsavikConnection.CurrentConfiguration.Zone);
            }

            // Guest
            if (TalsavikConnection.CurrentGuestInfo != null)
            {
                infIoText.AppendLine("\n<b>GUEST:</b>");
                infIoText.AppendLineFormat(" - Token: {0}", TalsavikConnection.CurrentGuestInfo.Token);
                infIoText.AppendLineFormat(" - ShouldAskForMerge: {0}", TalsavikConnection.CurrentGuestInfo.ShouldAskForMerge);
                infIoText.AppendLineFormat(" - ShouldKnockCantMergeCampaign: {0}", TalsavikConnection.CurrentGuestInfo.ShouldKnockCantMergeCampaign);
                infIoText.AppendLineFormat(" - ShouldKnockPostMergeCampaign: {0}", TalsavikConnection.CurrentGuestInfo.ShouldKnockPostMergeCampaign);
            }

            if (CampaignManager.Instance != null)
            {
                infIoText.AppendLine("\n<b>CAMPAIGNS:</b>");
                infIoText.AppendLineFormat(" - AlreadyKnocking: {0}", CampaignManager.Instance.AlreadyKnocking);
                // Prints "None" when there is no current knock data, rather than reading
                // DecisionPoint from it.
                infIoText.AppendLineFormat(" - Current Decision: {0}", CampaignManager.Instance.CurrentKnockData != null ? CampaignManager.Instance.CurrentKnockData.DecisionPoint.ToString() : "None");

                List<CampaignManager.KnockData> pendingDecisions = CampaignManager.Instance.PendingDecisions;
                infIoText.AppendLineFormat(" - Pending Decisions: {0}", pendingDecisions.Count);
                foreach (CampaignManager.KnockData decision in pendingDecisions)
                {
                    infIoText.AppendLineFormat("   - {0}", decision.DecisionPoint);
                }
            }
			
            Player player = GameClient.Instance.Player;
            if (player != null)
            {
                infIoText.AppendLine("\n<b>PLAYER:</b>");

                // Player info
                infIoText.AppendLineFormat(" - TalsavikId: {0}", player.UserVariables.TalsavikId);
                infIoText.AppendLineFormat(" - PlayerId: {0}", player.UserVariables.PlayerId);
                infIoText.AppendLineFormat(" - Coins: {0}", player.UserVariables.Coins);
                infIoText.AppendLineFormat(" - Credits: {0}", player.UserVariables.Credits);
                infIoText.AppendLineFormat(" - Country: {0}", player.UserVariables.Country);
                infIoText.AppendLineFormat(" - RealName: {0}", player.UserVariables.RealName);
                infIoText.AppendLineFormat(" - NickName: {0}", player.UserVariables.NickName);
                infIoText.AppendLineFormat(" - EconomicLogType: {0}", player.UserVariables.EconomicLogType);
            }

			// Device identifiers
			infIoText.AppendLine("\n<b>DEVICE:</b>");
            infIoText.AppendLineFormat(" - DPI: {0}", Screen.dpi);
            infIoText.AppendLineFormat(" - Resolution: {0}x{1}", Screen.width, Screen.height);
            infIoText.AppendLineFormat(" - ttk2d Platform: {0}", tk2dSystem.CurrentPlatform);
            infIoText.AppendLineFormat(" - Memory: {0}", SystemInfo.systemMemorySize);
            infIoText.AppendLineFormat(" - GPU Memory: {0}", SystemInfo.graphicsMemorySize);
            infIoText.AppendLineFormat(" - CPU: {0} ({1})", SystemInfo.processorType, SystemInfo.processorCount);
            infIoText.AppendLineFormat(" - Model: {0} ({1} - {2})", SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceType);
            infIoText.AppendLineFormat(" - UID: {0}", SystemInfo.deviceUniqueIdentifier);
            infIoText.AppendLineFormat(" - OS: {0}", SystemInfo.operatingSystem);
            infIoText.AppendLineFormat(" - DeviceId: {0}", DeviceIdentification.DeviceId);
            infIoText.AppendLineFormat(" - TalsaVikDeviceId: {0}", DeviceIdentification.TalsaVikDeviceId);
            infIoText.AppendLineFormat(" - AdvertisingId: {0}", DeviceIdentification.AdvertisingId);
			
			// SmartFox instance
			infIoText.AppendLine("\n<b>SMARTFOX:</b>");
			infIoText.AppendLineFormat(" - Connected: {0}", GameClient.Instance.IsConnected);
			infIoText.AppendLineFormat(" - Debug: {0}", GameClient.Instance.IsSmartfoxDebug());
			infIoText.AppendLineFormat(" - Host: {0}:{1}", GameClient.Instance.GetSmartfoxIP(), GameClient.Instance.GetSmartfoxPort());
            infIoText.AppendLineFormat(" - Version: {0}", GameClient.Instance.GetSmartfoxVersion());
            infIoText.AppendLineFormat(" - Zone: {0}", GameClient.Instance.GetSmartfoxZone());
            infIoText.AppendLineFormat(" - Connection mode: {0}", GameClient.Instance.GetSmartfoxConnectionMode());

            Sfs2X.Entities.Room lastJoinedRoom = GameClient.Instance.GetLastJoinedRoom();
			// Prints "---" when no room has been joined.
			infIoText.AppendLineFormat(" - Room: {0}", lastJoinedRoom == null ? "---" : lastJoinedRoom.Name);

            // Profiling
            infIoText.AppendLine("\n<b>PROFILER:</b>");
            infIoText.AppendLineFormat(" - Enabled: {0}", ScriptProfiler.IsEnabled);

            // Entries whose Count is 0 are skipped inside the loop. If every tracked stat has a
            // count of 0, the " - Stats:" header is printed with nothing under it.
            if (ScriptProfiler.StatContainer.Count > 0)
            {
                infIoText.AppendLine(" - Stats:");
                foreach (KeyValuePair<string, StatData> stat in ScriptProfiler.StatContainer)
                {
                    if (stat.Value.Count > 0)
                    {
                        infIoText.AppendLineFormat("   - <b>{0}</b>:\n{1}", stat.Key, stat.Value.ToStringHumanReadable());
                    }
                }
            }
            else
            {
                infIoText.AppendLine(" - No stats tracked");
            }
			
			return infIoText.ToString();
		}

		private void RefreshInfoText()
		{
			gameInfoText.text = GenerateInfoText();
		}
	}
}
