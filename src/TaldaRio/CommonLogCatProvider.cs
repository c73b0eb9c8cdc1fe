/*
 * Supplies the log categories for the common code, which of them start enabled, and a set of named
 * log profiles. IsDefaultEnabled turns on a fixed list of CommonLogCategories values and leaves
 * every other value to the base provider. CreateProfiles adds to the base profiles. Each added
 * profile selects cachedLogs entries whose Category string contains one of its keywords, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using TaldaRio.Settings;

namespace TaldaRio
{
	public class CommonLogCatProvider : LogCatProvider
	{
		public override Type GetEnumCategories()
		{
			return typeof(CommonLogCategories);
		}

		/// <summary>
		/// The stacked case labels fall through, so every listed category reaches the single return
		/// true. Values not listed get whatever the base class decides.
		/// </summary>
		public override bool IsDefaultEnabled(Enum category)
		{
			switch ((CommonLogCategories) category)
			{
			///////////
			// Auth
			//
			case CommonLogCategories.Auth:
			case CommonLogCategories.TalsavikAuth:
			case CommonLogCategories.GooglePlayAuth:
			case CommonLogCategories.AccountKitAuth:
			case CommonLogCategories.FacebookAuth:
			case CommonLogCategories.Credentials:
			case CommonLogCategories.Connection:

			//////////////
			// Locales
			//
			case CommonLogCategories.LocaleEditor:
			case CommonLogCategories.LocalesStartup:

			//////////////
			// Network
			//
			case CommonLogCategories.HTTP:
			case CommonLogCategories.SmartFox:

			//////////////
			// Core
			//
			case CommonLogCategories.Core:
			case CommonLogCategories.GloablEventManager:
			case CommonLogCategories.ScriptProfiler:
			case CommonLogCategories.Settings:
			case CommonLogCategories.GlobalProperties:

			//////////////
			// Tools
			//
			case CommonLogCategories.Editor:
			case CommonLogCategories.Builder:
			case CommonLogCategories.CIS:
			case CommonLogCategories.Admin:

			//////////////
			// Game
			//
			case CommonLogCategories.Campaigns:
			case CommonLogCategories.GameController:
			case CommonLogCategories.GameClient:
			case CommonLogCategories.Store:
			case CommonLogCategories.Traveler:
			case CommonLogCategories.WebView:

			///////////////////
			// Social
			case CommonLogCategories.Facebook: 
				return true;

			default: return base.IsDefaultEnabled(category);
			}
		}

		public override List<DebugUserSettings.LogProfile> CreateProfiles()
		{
			var profiles = base.CreateProfiles();
			// Matching is by case-insensitive substring, not exact category, so a keyword also
			// picks up any longer name containing it. For example, "Auth" in the Auth profile
			// matches TalsavikAuth, GooglePlayAuth, AccountKitAuth and FacebookAuth. A log entry
			// can fall into several profiles; HTTP entries appear in the HTTP, Auth and Campaigns
			// profiles.
			profiles.Add(DebugUserSettings.LogProfile.CreateProfile("Advertising", cachedLogs.Where(x => x.Category.ContainsIgnoreCase("Advertising") || x.Category.ContainsIgnoreCase("Integrations") || x.Category.ContainsIgnoreCase("WebView")).ToList(), true));
			profiles.Add(DebugUserSettings.LogProfile.CreateProfile("SmartFox", cachedLogs.Where(x => x.Category.ContainsIgnoreCase("SmartFox")).ToList(), true));
			profiles.Add(DebugUserSettings.LogProfile.CreateProfile("HTTP", cachedLogs.Where(x => x.Category.ContainsIgnoreCase("HTTP") || x.Category.ContainsIgnoreCase("RESTClient")).ToList(), true));
			profiles.Add(DebugUserSettings.LogProfile.CreateProfile("Auth", cachedLogs.Where(x => x.Category.ContainsIgnoreCase("HTTP") || x.Category.ContainsIgnoreCase("RESTClient") || x.Category.ContainsIgnoreCase("Auth") || x.Category.ContainsIgnoreCase("SmartFox") || x.Category.ContainsIgnoreCase("Connection") || x.Category.ContainsIgnoreCase("Credentials")).ToList(), true));
			profiles.Add(DebugUserSettings.LogProfile.CreateProfile("Settings", cachedLogs.Where(x => x.Category.ContainsIgnoreCase("Settings")).ToList(), true));
			// Any category containing "UserSettings" also contains "Settings", so this profile
			// selects the same entries as the Settings profile.
			profiles.Add(DebugUserSettings.LogProfile.CreateProfile("UserSettings", cachedLogs.Where(x => x.Category.ContainsIgnoreCase("UserSettings") || x.Category.ContainsIgnoreCase("Settings")).ToList(), true));
			// A two-letter substring matches widely: the Builder category contains "ui" and so
			// lands in this profile too.
			profiles.Add(DebugUserSettings.LogProfile.CreateProfile("UI", cachedLogs.Where(x => x.Category.ContainsIgnoreCase("UI")).ToList(), true));
			profiles.Add(DebugUserSettings.LogProfile.CreateProfile("Campaigns", cachedLogs.Where(x => x.Category.ContainsIgnoreCase("Campaigns") || x.Category.ContainsIgnoreCase("Traveler") || x.Category.ContainsIgnoreCase("HTTP") || x.Category.ContainsIgnoreCase("RESTClient") || x.Category.ContainsIgnoreCase("WebView")).ToList(), true));
			return profiles;
		}
	}
}
