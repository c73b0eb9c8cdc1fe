/*
 * Records downloaded asset bundles as a list of name, GUID and version entries in a singleton
 * settings group. FindBundle matches names case-insensitively, IsDownloaded also requires an exact
 * version match, and IsLoaded asks the AssetBundleManager singleton whether it holds the bundle.
 * AddBundle replaces any entry with the same name and persists the whole list.
 */
namespace TaldaRio.Settings {
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using TaldaRio.Extensions;


	public class LocalBundleSettingsChangedEvent : BaseSettingsChangedEvent<LocalBundleSettings> {
		public LocalBundleSettingsChangedEvent(string name, LocalBundleSettings value) : base(name, value) {
		}
	}

	[Name("bundles")]
	[Setting(false)]
	public class LocalBundleSettings : SettingsGroup<LocalBundleSettings, LocalBundleSettingsChangedEvent> {
		[HashableField("downloaded_bundles")]
		List<LocalBundleConfig> downloadedBundles;

		public static List<LocalBundleConfig> GetDownloadedBundles() {
			var inst = Instance;
			// Returns the stored list itself; null when there is no instance or before any bundle
			// was added.
			return inst != null ? inst.downloadedBundles : null;
		}

		public static LocalBundleConfig FindBundle(string bundleName) {
			var inst = Instance;
			if (inst != null && inst.downloadedBundles != null) {
				return inst.downloadedBundles.Find(b => b.BundleName.EqualsIgnoreCase(bundleName));
			}
			return null;
		}
		/// <summary>
		/// Example: with version 3 stored, asking for 4 returns false, so any other version counts
		/// as not downloaded.
		/// </summary>
		public static bool IsDownloaded(string bundleName, int version) {
			LocalBundleConfig found = FindBundle(bundleName);
			return found != null && found.Version == version;
		}

		public static bool IsLoaded(string bundleName) {
			LocalBundleConfig found = FindBundle(bundleName);
			return found != null && found.IsLoaded();
		}

		public static void AddBundle(string bundleName, string guid, int version) {
			var inst = Instance;
			if (inst != null) {
				if (inst.downloadedBundles == null) {
					inst.downloadedBundles = new List<LocalBundleConfig>();
				} else {
					// Also drops entries whose names StringUtils.IsNotValid rejects, so only one
					// entry per name remains after the add.
					inst.downloadedBundles.RemoveAll(b => StringUtils.IsNotValid(b.BundleName) || b.BundleName.EqualsIgnoreCase(bundleName));
				}
				inst.downloadedBundles.Add(LocalBundleConfig.Create(bundleName, guid, version));
				inst.SetProperty(inst.GetPropertyName<LocalBundleSettings, List<LocalBundleConfig>>(s => inst.downloadedBundles), ref inst.downloadedBundles, inst.downloadedBundles, true);
			}
		}
	}

	public class LocalBundleConfig : Hashable {
		[HashableField("name")]
		public string BundleName { get; private set; }
		[HashableField("guid")]
		public string GUID { get; private set; }
		[HashableField("version", -1)]
		public int Version { get; private set; }

		public static LocalBundleConfig Create(string bundleName, string guid, int version) {
			LocalBundleConfig lb = new LocalBundleConfig();
			// Names are stored lower-cased, and IsLoaded passes this form to HasAssetBundle.
			lb.BundleName = bundleName.ToLowerInvariant();
			lb.GUID = guid;
			lb.Version = version;
			return lb;
		}

		public bool IsLoaded() {
			return PersistentSingleton<AssetBundleManager, ReuseGameObject>.Instance.HasAssetBundle(BundleName);
		}
	}
}
