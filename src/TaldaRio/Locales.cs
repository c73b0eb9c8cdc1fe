/*
 * A singleton that loads key/value localization tables for the selected culture and answers
 * lookups by trimmed, lower-cased key. InitLocales resets caches when the game version changes and
 * reads the saved and device culture (FetchConfig). It then fills one raw table per configured
 * locale file, from cached text kept through Prefs or from bundled resources, and merges them into
 * localizations. Unless forceLocal is set, each file's remote last-update stamp is then requested,
 * and a newer file is downloaded, parsed, merged and cached, raising OnLocalesUpdated.
 * rawLocalizations is indexed by each entry's LocaleIndex, so GetLocaleList must number the
 * entries before any table is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class Locales : SingletonDefault<Locales>
	{
		/// <summary>
		/// These characters are stripped from keys before lookup and are also passed to the
		/// properties parser. " Title\r" becomes "title" after ToLowerInvariant.
		/// </summary>
		public static readonly char[] TRIM_CHARS = new char[]{' ', '\r'};

		public delegate void OnLocalesUpdatedDelegate(string localeCode);

		public const string LOCALE_VERSION_PREF= "game.locale.version";
		public const string LOCALE_DEVICE_PREF	= "game.locale.devicelocale";
		public const string LOCALE_FORCE_LOCAL_PREF = "game.locale.forcelocal";
		public const string LOCALE_CURRENT_PREF	= "game.locale.current";

		/// <summary>
		/// {0} is filled with the entry's GetCachePrefKey(), giving each locale file one content
		/// pref and one timestamp pref.
		/// </summary>
		public const string LOCALE_CACHE_CONTENT_PREF = "game.locale.cache.{0}.content";
		public const string LOCALE_CACHE_UPDATE_PREF = "game.locale.cache.{0}.update";

		private string _currentSelectedLanguage;

		/// <summary>
		/// Setting this reloads everything immediately through ReloadLocales, including deleting
		/// the cached file contents.
		/// </summary>
		public string CurrentSelectedLanguage
		{
			get { return _currentSelectedLanguage; }
			set
			{
				_currentSelectedLanguage = value;

				ReloadLocales(_currentSelectedLanguage);
			}
		}

		public string LocaleCode { get; protected set; }
		public string LocaleCultureCode { get; protected set; }

		public CultureInfo CI { get; private set; }

		/// <summary>
		/// Ordered from the furthest fallback to the selected culture by GetCulturePriorityList.
		/// GetCultureValue reads it from the end.
		/// </summary>
		private List<string> cultureList;

		private Dictionary<string, string> commonBackupLocalizations;
		private Dictionary<string, string> commonLocalizations;
		
		private Dictionary<string, string> gameBackupLocalizations;
		private Dictionary<string, string> gameLocalizations;

		/// <summary>
		/// The merged view of all raw tables, and the only table that lookups read. It is null
		/// after ClearDicts until InitCollections runs.
		/// </summary>
		private Dictionary<string, string> localizations;

		/// <summary>
		/// One table per locale file, at position LocaleIndex.
		/// </summary>
		private List<Dictionary<string, string>> rawLocalizations;

		private List<ProjectSettings.LocaleFileSettingsEntry> localeList;

		private bool TriedFallbackCommon;
		public Locales.OnLocalesUpdatedDelegate OnLocalesUpdated;

		private bool forceLocal;

		public void InitLocales()
		{
			int gameVersion = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersion;
			// A mismatch, including a first run with no stored version, clears both the in-memory
			// tables and the cached files before the new version is stored.
			if (gameVersion != PlayerPrefs.GetInt(LOCALE_VERSION_PREF, -1))
			{
				ClearDicts();
				ClearPrefs();

				PlayerPrefs.SetInt(LOCALE_VERSION_PREF, gameVersion);
			}

			// FetchConfig must run first, because it sets LocaleCultureCode and localeList, which
			// InitCollections needs to choose and index the files.
			FetchConfig();
			InitCollections();

			if (!forceLocal)
			{
				CheckLastUpdate();
			}
			else
			{
				PSLog.W(CommonLogCategories.Locales).Invoke(PSLog.Format("Using local localization files only!"));
				// No download runs in this mode, so listeners are told right away.
				NotifyLocalesUpdated(callDelegate: true);
			}
		}

		public void ReloadLocales(string newLocale = null)
		{
			if (!string.IsNullOrEmpty(newLocale))
			{
				_currentSelectedLanguage = newLocale;

				// The new culture is also written to prefs, because FetchConfig inside InitLocales
				// reads the language back from there.
				LocaleCode = LocaleCodes.LocaleCode(_currentSelectedLanguage);
				LocaleCultureCode = _currentSelectedLanguage;
				CI = LocaleCodes.LanguageCultureInfo(_currentSelectedLanguage);

				PlayerPrefs.SetString(LOCALE_CURRENT_PREF, LocaleCultureCode);
			}

			// Deleting the cached contents makes LoadDeviceLocales read bundled files for the new
			// culture instead of text cached for the old one.
			ClearPrefs();

			ClearDicts();
			InitLocales();
		}

		private void FetchConfig()
		{
			const string logMsg = "Fetching locales config:\n"
				+ "- Previous system locale: {0}\n"
				+ "- Current system locale: {1}";

			string systemLocale = PriroVio.PSPluginController.GetDeviceLocale();
			string prevSystemLocale = PlayerPrefs.GetString(LOCALE_DEVICE_PREF, string.Empty);

			PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format(logMsg, () => new object[]{prevSystemLocale, systemLocale}));

			// A first run only records the device locale. A changed device locale also drops
			// cached tables, so the files are loaded again.
			if (prevSystemLocale == string.Empty)
				PlayerPrefs.SetString(LOCALE_DEVICE_PREF, systemLocale);
			else if (prevSystemLocale != string.Empty && systemLocale != prevSystemLocale)
			{
				PlayerPrefs.SetString(LOCALE_DEVICE_PREF, systemLocale);
				ClearPrefs();
				ClearDicts();
			}

			// A language saved in prefs takes priority. The device locale is only the default.
			_currentSelectedLanguage = LocaleCodes.ValidateCultureName(PlayerPrefs.GetString(Locales.LOCALE_CURRENT_PREF, systemLocale));

			LocaleCode = LocaleCodes.LocaleCode(_currentSelectedLanguage);
			LocaleCultureCode = _currentSelectedLanguage;
			CI = LocaleCodes.LanguageCultureInfo(_currentSelectedLanguage);

			cultureList = new List<string>();
			GetCulturePriorityList(LocaleCultureCode, ref cultureList);

			PSLog.L(CommonLogCategories.LocalesStartup).Invoke(PSLog.Format("Fetching locales config ended: {0} [{1}]", LocaleCode, LocaleCultureCode));

			localeList = GetLocaleList();
		}

		private void InitCollections()
		{
			localizations = new Dictionary<string, string>();
			rawLocalizations = new List<Dictionary<string, string>>();

			LoadDeviceLocales();
		}


		public string GetRaw(string key)
		{
			// Unlike Get, a missing key returns the normalized key, and no formatting is applied.
			key = key.Trim(TRIM_CHARS).ToLowerInvariant();
			if (localizations != null && localizations.ContainsKey(key))
				return localizations[key];
			PSLog.W(CommonLogCategories.Locales).Invoke(PSLog.Format("Key not found: {0}", key));
			return key;
		}

		public string GetDefault(string key, string def, params object[] args)
		{
			key = key.Trim(TRIM_CHARS).ToLowerInvariant();
			if (localizations != null && localizations.ContainsKey(key))
			{
				string locale;
				try
				{
					// If formatting throws, the error is logged and TryToFormat retries with '??'
					// filling the missing arguments.
					locale = localizations[key].Format(args);
				}
				catch (Exception e)
				{
					PSLog.E(CommonLogCategories.Locales).Invoke(PSLog.Format("Error formating the Locale key: {0} e: {1}", key, e));
					locale = TryToFormat(key, args);
				}
				return locale;
			}
			PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format("Key not found: {0}", key));
			return def;
		}

		public string Get(string key, params object[] args)
		{
			// The untouched key is also the default, so a miss shows the caller's text, such as
			// "Shop.Title", not its lower-cased form.
			return GetDefault(key, key, args);
		}

		/// <summary>
		/// Each failed attempt retries with paramsToAdd set to the last array length plus one, so
		/// the padding grows quickly (1, 3, 5, 11...). A format error that padding can't fix returns
		/// the unformatted text.
		/// </summary>
		private string TryToFormat(string key, object[] args, int paramsToAdd = 1)
		{
			key = key.Trim(TRIM_CHARS).ToLowerInvariant();

			// Trace: one argument and a text using {0} to {2}. The first try has 2 slots and
			// fails. 2 is below the 3 placeholders, so the retry uses 1+3=4 slots, with the extra
			// slots set to "??".
			object[] fixParams = new object[args.Length + paramsToAdd];
			for (int i = 0; i < args.Length; i++)
			{
				fixParams[i] = args[i];
			}
			for (int i = args.Length; i < fixParams.Length; i++)
			{
				fixParams[i] = "??";
			}

			try
			{
				return localizations[key].Format(fixParams);
			}
			catch
			{
				// Each retry makes the array longer, so this bound is what ends the recursion.
				if (fixParams.Length >= GetPlaceholderCount(localizations[key]))
				{
					return localizations[key];
				}
				return TryToFormat(key, args, fixParams.Length + 1);
			}
		}

		private static int GetPlaceholderCount(string text)
		{
			int needed = 0;
			// Counts by highest index, not by occurrences: "{0} of {3}" needs 4 and "{1}{1}" needs
			// 2.
			foreach (Match m in Regex.Matches(text, @"\{(\d+)"))
			{
				int index;
				if (int.TryParse(m.Groups[1].Value, out index) && index >= needed)
				{
					needed = index + 1;
				}
			}
			return needed;
		}

		public bool TryGet(string key, out string localized, params object[] args)
		{
			key = key.Trim(TRIM_CHARS).ToLowerInvariant();
			if (localizations != null && localizations.ContainsKey(key))
			{
				// A formatting exception here is not caught and reaches the caller.
				localized = localizations[key].Format(args);
				return true;
			}
			else
			{
				localized = string.Empty;
				return false;
			}
		}

		public List<string> GetMatching(Regex regex)
		{
			List<string> matches = new List<string>();
			// Keys are stored lower-cased, so the regex is tested against lower-case text. Only
			// the values are returned.
			foreach (KeyValuePair<string, string> entry in localizations)
			{
				if (regex.IsMatch(entry.Key)){
					matches.Add(entry.Value);
				}
			}
			return matches;
		}

		public bool HasKey(string key)
		{
			key = key.Trim(TRIM_CHARS).ToLowerInvariant();
			return localizations != null && localizations.ContainsKey(key);
		}

		private static void ClearPrefs()
		{
			// Reads the list from project settings, so this also works when the instance's
			// localeList is not set yet.
			List<ProjectSettings.LocaleFileSettingsEntry> localeList = GetLocaleList();
			foreach( ProjectSettings.LocaleFileSettingsEntry localeFile in localeList)
			{	
				Prefs.DeleteKey(GetCacheContentKey(localeFile), false, true, false);
				Prefs.DeleteKey(GetCacheUpdateKey(localeFile), false, true, false);
			}

			// With the version pref gone, the next InitLocales sees a mismatch and clears the
			// tables and cache again before storing the version.
			Prefs.DeleteKey(LOCALE_VERSION_PREF, false, true, false);
		}

		private void ClearDicts()
		{
			rawLocalizations = null;
			localizations = null;
		}


		public static string GetLocaleCategory()
		{
			ProjectSettings projectSettings = ProjectSettings.GetInstance();
			// Affiliate builds get a game-specific category, "unity-" followed by the game name.
			return (projectSettings.IsAffiliate) ? $"unity-{projectSettings.GameSettings.GameName}" : "unity";
		}

		public static List<ProjectSettings.LocaleFileSettingsEntry> GetLocaleList()
		{
			List<ProjectSettings.LocaleFileSettingsEntry> localeFileSettings = ProjectSettings.GetInstance().GameSettings.LocalizationSettings.LocaleFileSettings;

			// Assign each entry its position in the list.
			for(int lfsIndex = 0; lfsIndex < localeFileSettings.Count; lfsIndex++)
			{
				localeFileSettings[lfsIndex].LocaleIndex = lfsIndex;
			}
			
			// An empty list is only logged. Callers then build no tables, and localizations stays
			// empty.
			if (localeFileSettings.Count == 0)
			{
				PSLog.E(CommonLogCategories.Locales).Invoke(PSLog.Format("Current ProjectSettings does not have any locale file settings set! Missing a GameConfig update?"));
			}
			
			return localeFileSettings;
		}

		// Helpers to get/set prefs on the localFile context
		public static string GetCacheContentKey(ProjectSettings.LocaleFileSettingsEntry localeFile)
		{
			return string.Format(LOCALE_CACHE_CONTENT_PREF, localeFile.GetCachePrefKey());
		}

		public static string GetCacheContent(ProjectSettings.LocaleFileSettingsEntry localeFile)
		{
			return Prefs.Get(GetCacheContentKey(localeFile), string.Empty, false, false);
		}

		public static void SetCacheContent(ProjectSettings.LocaleFileSettingsEntry localeFile, string value)
		{
			Prefs.Set(GetCacheContentKey(localeFile), value, false, true, false);
		}


		public static string GetCacheUpdateKey(ProjectSettings.LocaleFileSettingsEntry localeFile)
		{
			return string.Format(LOCALE_CACHE_UPDATE_PREF, localeFile.GetCachePrefKey());
		}

		public static long GetCacheUpdate(ProjectSettings.LocaleFileSettingsEntry localeFile)
		{
			return Prefs.Get<long>(GetCacheUpdateKey(localeFile), 0, false, false);
		}
		
		public static void SetCacheUpdate(ProjectSettings.LocaleFileSettingsEntry localeFile, long value)
		{
			Prefs.Set(GetCacheUpdateKey(localeFile), value, false, true, false);
		}



		private void CheckLastUpdate()
		{
			foreach (ProjectSettings.LocaleFileSettingsEntry localeFile in localeList)
			{
				CheckLocale(localeFile);
			}
		}

		private void CheckLocale(ProjectSettings.LocaleFileSettingsEntry localeFile)
		{
			string url = localeFile.GetRemoteFileUpdatePath();
			 	
			// The callback runs later, separately for each file, so files can finish in any order.
			HTTPClient.GetStatic(url, delegate(HTTPClient.ResponseData response)
			{
				if (response.HasError)
				{
					PSLog.E(CommonLogCategories.Locales).Invoke(PSLog.Format("Error CheckingLastUpdate locale lastUpdate: {0}\n-{1}", url, response.DisplayError)); 
					
					// When the stamp request fails, the cache is applied with update set, which
					// rebuilds this file's table and notifies listeners. An empty cache changes
					// nothing.
					UseCachedLocales(localeFile);
					return;
				}

				// long.Parse throws if the body is not a plain integer.
				long lastUpdate = long.Parse(response.GetResultString());
				long cacheUpdate = GetCacheUpdate(localeFile);

				// Trace: a cached stamp of 1000 and a server stamp of 1200 start a download. An
				// equal or older server stamp keeps the tables loaded at startup.
				if (cacheUpdate < lastUpdate)
				{
					PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format("'{0}' Server locales has been updated, serverLU: {1} - deviceLU: {2}. Starting download.", url, lastUpdate, cacheUpdate));

					DownloadNewLocales(localeFile);
				}
				else
				{
					PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format("'{0}' Current cache is valid, no need to download new locales.", url));
				}
			}, 30f);
		}

		private void DownloadNewLocales(ProjectSettings.LocaleFileSettingsEntry localeFile)
		{
			DownloadLocale(localeFile, delegate(HTTPClient.ResponseData response)
			{
				if (response.HasError)
				{
					PSLog.E(CommonLogCategories.Locales).Invoke(PSLog.Format("Download locale for file {0} failed with error {1}", localeFile.GetCachePrefKey(), response.DisplayError));
				}
				else
				{
					DownloadedLocaleSuccess(response.GetResultString(), localeFile);
				}
			});
		}

		public string GetRawLocaleContent(ProjectSettings.LocaleFileSettingsEntry localeFile)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> entry in rawLocalizations[localeFile.LocaleIndex])
			{
				// Newlines are written as the two characters \ and n, so each entry stays on one
				// line of the cached text.
				sb.AppendLineFormat("{0}={1}", entry.Key, entry.Value.Replace("\n", "\\n"));
			}

			return sb.ToString();
		}

		private void DownloadedLocaleSuccess(string downloadedLocale, ProjectSettings.LocaleFileSettingsEntry localeFile)
		{
			PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format("'{0}' Using downloaded locales", () => new object[]{localeFile.GetCachePrefKey()}));

			UpdateLocaleContent(localeFile, downloadedLocale);

			// The cache stores this file's combined table, bundled entries plus the download, not
			// the raw download.
			SetCacheContent(localeFile, GetRawLocaleContent(localeFile));

			//last update
			long temp_cacheUpdate = 0;
			// The stamp comes from the downloaded data's __last_update__ entry, not from the stamp
			// request. Without a positive value the old stamp stays, so the next start downloads
			// again.
			if(rawLocalizations[localeFile.LocaleIndex].ContainsKey("__last_update__") )
			{
				if(long.TryParse(rawLocalizations[localeFile.LocaleIndex]["__last_update__"], out temp_cacheUpdate) && temp_cacheUpdate > 0)
				{
					SetCacheUpdate(localeFile, temp_cacheUpdate);
				}
			}
		}

		
		private bool UseCachedLocales(ProjectSettings.LocaleFileSettingsEntry localeFile, bool update = true)
		{
			PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format("'{0}' Using Cached locales", () => new object[]{localeFile.GetCachePrefKey()}));
			
			return UpdateLocaleContent(localeFile, GetCacheContent(localeFile), update);
		}

		private void NotifyLocalesUpdated(bool callDelegate)
		{
			// Merges into the existing dictionary without clearing it first.
			foreach (Dictionary<string, string> lc in rawLocalizations)
			{
				localizations.Merge(lc);
			}

			if (callDelegate && OnLocalesUpdated != null)
			{
				OnLocalesUpdated(LocaleCode);
			}
		}

		private void LoadDeviceLocales()
		{
			foreach (ProjectSettings.LocaleFileSettingsEntry localeFile in localeList)
			{
				// Tables are added in list order, so each table's position equals its LocaleIndex,
				// which the indexed writes below depend on.
				rawLocalizations.Add(new Dictionary<string, string>());
				
				// With update false the table is only filled, without notifying listeners. After
				// the loop comes one merge, also without notification.
				bool loadedFromCache = UseCachedLocales(localeFile, update: false);
				if (!loadedFromCache)
				{
					// With no cache, the bundled files for the culture chain are loaded. The cache
					// is seeded only when they carry a positive __last_update__ stamp.
					rawLocalizations[localeFile.LocaleIndex] = GetDeviceLocale(localeFile);

					long temp_cacheUpdate = 0;
					if(rawLocalizations[localeFile.LocaleIndex].ContainsKey("__last_update__"))
					{
						if(long.TryParse(rawLocalizations[localeFile.LocaleIndex]["__last_update__"], out temp_cacheUpdate) && temp_cacheUpdate > 0)
						{
							string rawLocale = GetRawLocaleContent(localeFile);
							SetCacheUpdate(localeFile, temp_cacheUpdate);
							SetCacheContent(localeFile, rawLocale);
						}
					}
				}
			}

			NotifyLocalesUpdated(false);
		}

		private bool UpdateLocaleContent(ProjectSettings.LocaleFileSettingsEntry localeFile, string localeContent, bool update = true)
		{
			// Empty content returns false, which LoadDeviceLocales treats as having no cache.
			if (string.IsNullOrEmpty(localeContent))
			{
				return false;
			}

			
			if (update)
			{
				// The bundled entries are loaded again and combined with the parsed text, so keys
				// missing from the download can still come from the local files.
				rawLocalizations[localeFile.LocaleIndex] = GetDeviceLocale(localeFile).Merge(JavaPropertiesParser.ToDiccionary(localeContent, Locales.TRIM_CHARS));

				NotifyLocalesUpdated(callDelegate: true);
			}
			else
			{
				rawLocalizations[localeFile.LocaleIndex] = JavaPropertiesParser.ToDiccionary(localeContent, Locales.TRIM_CHARS);
			}
			return true;
		}

		public static void GetCulturePriorityList(string cultureCode, ref List<string> cultureList)
		{
			// Trace: if LocaleCulturesFallbacks maps "pt-BR" to "pt", and "pt" to a code that is
			// not a key, the list becomes ["pt", "pt-BR"]. A culture that is not a key gives an
			// empty list.
			if( (cultureCode != null) && LocaleCodes.LocaleCulturesFallbacks.ContainsKey(cultureCode) )
			{
				cultureList.Insert(0, cultureCode);
				GetCulturePriorityList(LocaleCodes.LocaleCulturesFallbacks[cultureCode], ref cultureList);
			}
		}

		public static T GetCultureValue<T>(Hashtable data, T defaultValue)
		{
			if (data.Count == 0)
			{
				return defaultValue;
			}
			
			Locales localesInstance = Singleton<Locales, SingletonNoFeatures>.Instance;
				
			// Walks from the end, so the selected culture is tried before its fallbacks.
			for (int i = (localesInstance.cultureList.Count - 1); i >= 0; i--)
			{
				string cultureCode = localesInstance.cultureList[i];
				if (data.ContainsKey(cultureCode))
				{
					return data.Get<T>(cultureCode, defaultValue);
				}
			}

			//Try the fallbacklangcode specified at the GameConfig
			return data.Get<T>(LocaleCodes.GetFallbackLangCultureName(), defaultValue);
		}

		public static T GetCultureValue<T>(Dictionary<string, T> data, T defaultValue)
		{
			if (data.Count == 0)
			{
				return defaultValue;
			}

			Locales localesInstance = Singleton<Locales, SingletonNoFeatures>.Instance;
				
			for (int i = (localesInstance.cultureList.Count - 1); i >= 0; i--)
			{
				string cultureCode = localesInstance.cultureList[i];
				if (data.ContainsKey(cultureCode))
				{
					return data[cultureCode];
				}
			}

			// Try the fallbacklangcode specified at the GameConfig
			string fallbackLang = LocaleCodes.GetFallbackLangCultureName();

			return data.ContainsKey(fallbackLang) ? data[fallbackLang] : defaultValue;
		}

		public static string GetLocaleFilePath(string localFilePath, string cultureCode)
		{
			// Path "Locales/common" with culture "en" gives "Locales/common_en".
			return $"{localFilePath}_{cultureCode}";
		}

		public static void LoadLocaleFile(string localFilePath, string cultureCode, ref Dictionary<string, string> locales, bool keyToLower = true)
		{
			string filePath = GetLocaleFilePath(localFilePath, cultureCode);
			TextAsset file = Redirector.LoadResource<TextAsset>(filePath);

			if (file != null)
			{
				PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format("Loading local file {0} [{1}]", cultureCode, filePath));

				// Each file found is merged into the same dictionary. A missing file is only
				// logged.
				locales.Merge(JavaPropertiesParser.ToDiccionary(file.text, Locales.TRIM_CHARS, keyToLower));
			}
			else
			{
				PSLog.W(CommonLogCategories.Locales).Invoke(PSLog.Format("Missing local file {0} [{1}]", cultureCode, filePath));
			}
		}

		public Dictionary<string, string> GetDeviceLocale(ProjectSettings.LocaleFileSettingsEntry localeFile, string cultureCode = null, bool useFallback = true, bool keyToLower = true)
		{
			string localFilePath = localeFile.GetLocalFilePath();
			string tempLocaleCultureCode = !string.IsNullOrEmpty(cultureCode) ? cultureCode : LocaleCultureCode;
			
			Dictionary<string, string> prevLocales = new Dictionary<string, string>();

			if (useFallback)
			{
				List<string> taCultureList = new List<string>();
				GetCulturePriorityList(tempLocaleCultureCode, ref taCultureList);
				// Files load from the most general culture to the selected one, so the selected
				// culture's file is merged last.
				foreach (string localeCultureCode in taCultureList)
				{
					LoadLocaleFile(localFilePath, localeCultureCode, ref prevLocales, keyToLower);
				}
			}
			else
			{
				LoadLocaleFile(localFilePath, tempLocaleCultureCode, ref prevLocales, keyToLower);
			}

			return prevLocales;
		}

		public void DownloadLocale(ProjectSettings.LocaleFileSettingsEntry localeFile, Action<HTTPClient.ResponseData> onFinished, string localeCode = null)
		{
			string URL = localeFile.GetRemoteFilePath(localeCode);

			PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format("'{0}' Downloading new locales.", URL));
			HTTPClient.GetStatic(URL, onFinished, 30f);
		}

		public static string LocalizedLang(string localeCode)
		{
			string result;
			// An unknown language code falls back to the English label key.
			if(!Singleton<Locales, SingletonNoFeatures>.Instance.TryGet($"Locales.Lang.{localeCode}", out result) )
			{
				result = Singleton<Locales, SingletonNoFeatures>.Instance.Get("Locales.Lang.EN");
			}
			return result;
		}

		public static string LocalizedGameNameKey(int id)
		{
			return Singleton<Locales, SingletonNoFeatures>.Instance.Get($"Locales.Games.{id}");
		}

		public static string LocalizedGameString(string gameName, string key)
		{
			return Singleton<Locales, SingletonNoFeatures>.Instance.Get($"Locales.Games.{gameName}.{key}");
		}

		public static string LocalizedGameName(int id)
		{
			// The id is first turned into localized text, which then becomes the game name in a
			// second key, Locales.Games.<that text>.Name.
			return LocalizedGameName(LocalizedGameNameKey(id));
		}

		public static string LocalizedGameName(string gameName)
		{
			return LocalizedGameString(gameName, "Name");
		}

	}
}
