/*
 * Keeps named sets of enabled log categories, called log profiles, and tracks which one is active.
 * After base deserialization, Deserailize builds an in-memory index: the Custom profile first,
 * then profiles from ILogProfileProvider types found by Utils.FindClassesOfType, then the
 * user-saved list, with same-named profiles merged into the first one seen. profileNames keeps
 * names in the order they were added, cachedProfiles maps lower-cased names to profiles, and
 * cachedProfile is the active one. Static entry points change, add, save and delete profiles and
 * toggle categories, persisting through SetProperty. Only lastProfile, customProfile and profiles
 * are hashed fields here.
 */
namespace TaldaRio.Settings {
	using UnityEngine;
	using System.Collections;
	using System;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using TaldaRio.Extensions;
	using System.Linq;

	[Name("debug")]
	[Setting(true, "debug")]
	public class DebugUserSettings : SettingsGroup<DebugUserSettings, DebugUserSettingsChangedEvent> {
		public const string DEFAULT_PROFILE = "Default";

		public const string ALL_PROFILE = "All";

		public const string CUSTOM_PROFILE = "Custom";

		public const string NONE_PROFILE = "None";

		/// <summary>
		/// Unless some profile is named None, this default makes Deserailize fall back to the
		/// Custom profile.
		/// </summary>
		[HashableField("lastProfile", NONE_PROFILE, "LastProfile")]
		string lastProfile = NONE_PROFILE;

		[HashableField("customProfile", null, "customProfile")]
		LogProfile customProfile;

		//List of profiles for user to choose
		[HashableField("profiles", null, "Profiles")]
		List<LogProfile> profiles;

		/// <summary>
		/// Not hashed, so provider profiles are recreated by LoadLocalProfiles rather than read
		/// from saved data.
		/// </summary>
		List<LogProfile> localProfiles;

		List<string> profileNames = new List<string>();
		Dictionary<string, LogProfile> cachedProfiles = new Dictionary<string, LogProfile>();
		LogProfile cachedProfile;

		/// <summary>
		/// Category names are held twice: logItems is the hashed list and cachedCategories is the
		/// lookup set. RefreshCachedCategories copies list to set and ToHash copies set back to
		/// list, so toggles made by EnableLog reach logItems only when the profile is hashed.
		/// </summary>
		public class LogProfile : Hashable {
			[HashableField("name", null, "Name")]
			string profileName;
			public string ProfileName { get { return profileName; } }
			[HashableField("logItems", null, "LogItems")]
			public List<string> logItems { get; private set; }
			HashSet<string> cachedCategories = new HashSet<string>();

			public bool IsPreinstalled { get; private set; }

			/// <summary>
			/// Keeps the caller's list itself as logItems, while the other overloads build a new
			/// list.
			/// </summary>
			public static LogProfile CreateProfile(string profileName, List<string> items, bool preinstalled) {
				LogProfile p = new LogProfile();
				p.profileName = profileName;
				p.logItems = items;

				p.IsPreinstalled = preinstalled;
				return p.RefreshCachedCategories();
			}

			public static LogProfile CreateProfile(string profileName, HashSet<string> items, bool preinstalled) {
				LogProfile p = new LogProfile();
				p.profileName = profileName;
				//copy list
				p.logItems = items.Select(x => x).ToList();
				p.IsPreinstalled = preinstalled;
				return p.RefreshCachedCategories();
			}

			/// <summary>
			/// Each LogCatItem contributes only its Category string.
			/// </summary>
			public static LogProfile CreateProfile(string profileName, List<LogCatItem> items, bool preinstalled) {
				LogProfile p = new LogProfile();
				p.profileName = profileName;
				//copy list
				p.logItems = items.Select(x => x.Category).ToList();
				p.IsPreinstalled = preinstalled;
				return p.RefreshCachedCategories();
			}



			/// <summary>
			/// Names compare case-insensitively; on a match the other profile's items are added
			/// through AddUniqueRange and the set is rebuilt, otherwise nothing changes and false
			/// is returned.
			/// </summary>
			public bool Merge(LogProfile other) {
				if (profileName.EqualsIgnoreCase(other.profileName)) {
					//merge them
					logItems.AddUniqueRange(other.logItems);
					RefreshCachedCategories();
					return true;
				} else {
					return false;
				}
			}

			public void SetCategories(HashSet<string> items) {
				logItems = items.Select(x => x).ToList();
				RefreshCachedCategories();
			}

			/// <summary>
			/// A null list becomes empty and null items are skipped; returning this lets each
			/// CreateProfile overload return the result directly.
			/// </summary>
			LogProfile RefreshCachedCategories() {
				cachedCategories.Clear();
				logItems = logItems ?? new List<string>();
				foreach (var item in logItems) {
					if (item != null) cachedCategories.Set(item);
				}
				return this;
			}

			/// <summary>
			/// Any profile read from saved data is marked as not preinstalled, and its lookup set
			/// is rebuilt from the loaded list.
			/// </summary>
			public override void FromHash(Hashtable hash, bool dataOnly = false) {
				base.FromHash(hash, dataOnly);
				IsPreinstalled = false;
				RefreshCachedCategories();
			}

			/// <summary>
			/// Rebuilds logItems from the set before hashing so that EnableLog changes are written;
			/// item order follows set enumeration.
			/// </summary>
			public override Hashtable ToHash(bool dataOnly = false, bool withDefaults = false) {
				List<string> allCats = new List<string>();
				foreach (var cat in cachedCategories) {
					allCats.Add(cat);
				}
				logItems = allCats;
				return base.ToHash(dataOnly, withDefaults);
			}

			/// <summary>
			/// Keys are lower-cased with ToLowerInvariant, the same form EnableLog writes.
			/// </summary>
			public bool IsLogEnabled(LogCatItem category) {
				return cachedCategories.Contains(category.Category.ToLowerInvariant());
			}

			public void EnableLog(LogCatItem category, bool enable) {
				if (enable) {
					cachedCategories.Set(category.Category.ToLowerInvariant());
				} else {
					cachedCategories.Remove(category.Category.ToLowerInvariant());
				}
			}
		}

		public static LogProfile Profile {
			get { return Instance.cachedProfile; }
		}
		public static List<string> ProfileNames {
			get { return Instance.profileNames; }
		}
		public static Dictionary<string, LogProfile> Profiles {
			get { return Instance.cachedProfiles; }
		}

		/// <summary>
		/// Order matters: Custom goes in first, so a provider or saved profile named Custom merges
		/// into it instead of taking its slot, and provider profiles come before saved ones.
		/// Example: a provider gives Network with [a] and the saved list has network with [b]; the
		/// index ends with one entry, shown as Network, holding a and b.
		/// </summary>
		public override void Deserailize(Hashtable hash) {
			base.Deserailize(hash);
			LoadLocalProfiles();

			// Custom is rebuilt from the saved customProfile's items, or empty when none was
			// saved.
			customProfile = LogProfile.CreateProfile(CUSTOM_PROFILE, customProfile == null ? new List<string>() : customProfile.logItems, false);
			cachedProfiles[customProfile.ProfileName.ToLowerInvariant()] = customProfile;
			profileNames.Add(customProfile.ProfileName);

			AddProfiles(localProfiles);
			AddProfiles(profiles);

			// If lastProfile names no known profile, Custom becomes active.
			cachedProfile = FindProfile(lastProfile) ?? customProfile;
		}

		/// <summary>
		/// The first profile with a given lower-cased name supplies the key and the display name;
		/// later ones are merged into it.
		/// </summary>
		void AddProfiles(List<LogProfile> newProfiles) {
			if (newProfiles != null) {
				foreach (var profile in newProfiles) {
					string key = profile.ProfileName.ToLowerInvariant();
					if (cachedProfiles.ContainsKey(key) == false) {
						cachedProfiles[key] = profile;
						profileNames.Add(profile.ProfileName);
					} else {
						cachedProfiles[key].Merge(profile);
					}
				}
			}
		}

		/// <summary>
		/// Builds the list only on the first call. Activator.CreateInstance needs a parameterless
		/// constructor, and instances that fail the cast are skipped.
		/// </summary>
		void LoadLocalProfiles() {
			if (localProfiles == null) {
				localProfiles = new List<LogProfile>();
				var types = Utils.FindClassesOfType<ILogProfileProvider>();
				if (types != null && types.Length > 0) {
					foreach (var type in types) {
						ILogProfileProvider provider = Activator.CreateInstance(type) as ILogProfileProvider;
						if (provider != null) {
							localProfiles.AddRange(provider.CreateProfiles());
						}
					}
				}
			}
		}

		/// <summary>
		/// Case-insensitive lookup; returns null when no profile matches.
		/// </summary>
		LogProfile FindProfile(string profileName) {
			LogProfile p;
			if (cachedProfiles != null && cachedProfiles.TryGetValue(profileName.ToLowerInvariant(), out p)) {
				return p;
			}
			return null;
		}

		public static bool ChangeProfile(string profileName) {
			var inst = Instance;
			return inst != null ? inst.ChangeProfileInternal(profileName) : false;
		}

		/// <summary>
		/// On success stores the profile's own casing in lastProfile and calls
		/// PSLog.InitCategories; an unknown name leaves all state unchanged and returns false.
		/// </summary>
		public bool ChangeProfileInternal(string profileName) {
			LogProfile p = FindProfile(profileName);
			if (p != null) {
				cachedProfile = p;
				SetProperty(GetPropertyName<DebugUserSettings, string>(s => lastProfile), ref lastProfile, p.ProfileName);
				PSLog.InitCategories();
				return true;
			}
			return false;
		}

		public static void NewProfile(LogProfile newProfile) {
			var inst = Instance;
			if (inst != null) {
				inst.NewProfileInternal(newProfile);
			}
		}

		/// <summary>
		/// Does nothing when a profile of the same name, ignoring case, already exists. Otherwise
		/// it appends the profile to the saved list, persists that list, indexes the profile and
		/// then makes it active.
		/// </summary>
		public void NewProfileInternal(LogProfile newProfile) {
			var existing = FindProfile(newProfile.ProfileName);
			if (existing == null) {
				if (profiles == null) {
					profiles = new List<LogProfile>();
				}
				profiles.Add(newProfile);
				SetProperty(GetPropertyName<DebugUserSettings, List<LogProfile>>(s => profiles), ref profiles, profiles, true);
				List<LogProfile> list = new List<LogProfile>();
				list.Add(newProfile);
				AddProfiles(list);
				ChangeProfile(newProfile.ProfileName);
			}
		}

		/// <summary>
		/// Overwrites the active profile's categories with PSLog.EnabledCategories; only the
		/// profiles list is passed to SetProperty.
		/// </summary>
		public static void SaveProfile() {
			var inst = Instance;
			if (inst != null) {
				inst.cachedProfile.SetCategories(PSLog.EnabledCategories);
				inst.SetProperty(inst.GetPropertyName<DebugUserSettings, List<LogProfile>>(s => inst.profiles), ref inst.profiles, inst.profiles, true);
			}
		}

		public static void DeleteProfile() {
			var inst = Instance;
			if (inst != null) {
				inst.DeleteProfileWorker();
			}
		}

		/// <summary>
		/// Runs only when the saved list has entries; removes the active profile from the name
		/// list, the index and the saved list, then switches to Default.
		/// </summary>
		public void DeleteProfileWorker() {
			if (profiles != null && profiles.Count > 0) {
				ProfileNames.Remove(cachedProfile.ProfileName);
				cachedProfiles.Remove(cachedProfile.ProfileName.ToLowerInvariant());
				profiles.Remove(cachedProfile);
				SetProperty(GetPropertyName<DebugUserSettings, List<LogProfile>>(s => profiles), ref profiles, profiles, true);
				ChangeProfile(DEFAULT_PROFILE);
			}
		}

		public static bool IsLogEnabled(LogCatItem category) {
			var inst = Instance;
			// False when there is no instance or no active profile.
			return inst != null && inst.cachedProfile != null ? inst.cachedProfile.IsLogEnabled(category) : false;
		}

		/// <summary>
		/// A change is written only when the category's state actually differs. When another
		/// profile is active, the same toggle is mirrored into Custom. Example: with Network
		/// active, enabling ui adds ui to Network and saves profiles; if Custom lacks ui it gains
		/// it too and customProfile is saved.
		/// </summary>
		public static void EnableLog(LogCatItem category, bool enable) {
			var inst = Instance;
			if (inst != null) {
				if (inst.cachedProfile.IsLogEnabled(category) != enable) {
					inst.cachedProfile.EnableLog(category, enable);
					inst.SetProperty(inst.GetPropertyName<DebugUserSettings, List<LogProfile>>(s => inst.profiles), ref inst.profiles, inst.profiles, true);
				}

				if (inst.cachedProfile != inst.customProfile) {
					if (inst.customProfile.IsLogEnabled(category) != enable) {
						inst.customProfile.EnableLog(category, enable);
						inst.SetProperty(inst.GetPropertyName<DebugUserSettings, LogProfile>(s => inst.customProfile), ref inst.customProfile, inst.customProfile, true);
					}
				}
			}
		}
	}

	public class DebugUserSettingsChangedEvent : BaseSettingsChangedEvent<DebugUserSettings> {
		public DebugUserSettingsChangedEvent(string name, DebugUserSettings value) : base(name, value) {
		}
	}
}
