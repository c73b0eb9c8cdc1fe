/*
 * Downloads, loads, tracks and unloads Unity asset bundles, either fetched from a CDN URL or read
 * from local files, and exposes typed asset lookups over the loaded set. BundleConfig describes
 * one bundle, and MasterBundleConfig groups several bundles and indexes them into named
 * collections. Batches go through DownloadAssetBundles, which runs one batch at a time and starts
 * a DownloadAssetBundle coroutine per bundle, up to MaxActiveBundleDownloads at once. Each
 * successful non-preload download is appended to assetBundlesList, which every later lookup, load
 * and unload searches by bundle name. Sprite collection data built from collection bundles is
 * cached in collectionDataCache until the bundle is unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Settings;

namespace TaldaRio
{
	public class AssetBundleManager : PersistentSingleton<AssetBundleManager, ReuseGameObject>
	{
		/// <summary>
		/// Only AssetBundleInstance moves through these states: Load sets Loaded or FullyLoaded
		/// depending on its FullyLoad flag, and Unload sets Unloaded.
		/// </summary>
		public enum AssetBundleState
		{
			Unloaded = 0,
			Loaded = 1,
			FullyLoaded = 2
		}

		/// <summary>
		/// Collection bundles get a platform suffix on their GUID in BundleConfig.GetGUID. Both
		/// Collection and CollectionNoPlatforms have their cached sprite collection data destroyed
		/// when the bundle is unloaded.
		/// </summary>
		public enum BundleType
		{
			Normal = 0,
			ShoutBank = 1,
			Collection = 2,
			AnimationBank = 3,
			Scene = 4,
			CollectionNoPlatforms = 5
		}

		/// <summary>
		/// Describes one bundle. Equality and hashing use only the lowercased Name, so two configs
		/// with the same name but different versions or GUIDs compare equal.
		/// </summary>
		public class BundleConfig
		{
			private string name;

			public string GUID;

			public BundleType Type;

			/// <summary>
			/// A value of -1 means no version of its own; MasterBundleConfig replaces it with the
			/// master bundle's version.
			/// </summary>
			public int Version = -1;

			public bool IsRequired;

			/// <summary>
			/// The constructors always set a value. GetDownloadURL and HasCachedBundle read null as
			/// false.
			/// </summary>
			public bool? IsPreInstalled;

			public string Name
			{
				get { return name; }
				// Lowercasing here keeps every stored name lowercase, which the name comparisons
				// and the lowercase keys of collectionDataCache rely on. A null name throws,
				// because ToLowerInvariant is called on it.
				set { name = value.ToLowerInvariant(); }
			}

			public BundleConfig(string name, int version, BundleType type, bool isRequired = true, bool isPreInstalled = false)
			{
				Name = name;
				Version = version;
				Type = type;
				IsRequired = isRequired;
				IsPreInstalled = isPreInstalled;
			}

			public BundleConfig(BundleHash hash)
			{
				Name = hash.BundleName;
				Version = hash.Version;
				GUID = hash.GUID;
				Type = hash.Type;
				IsRequired = true;
				IsPreInstalled = hash.IsPreinstalled;
			}

			public static BundleConfig CreateOrNull(BundleHash hash)
			{
				return (hash != null) ? new BundleConfig(hash) : null;
			}

			/// <summary>
			/// Skips null hashes and keeps only the first config for each name. For example, hashes
			/// named "UI", null and "ui" give a single config named "ui".
			/// </summary>
			public static List<BundleConfig> CreateFromArray(BundleHash[] array)
			{
				List<BundleConfig> bundleConfigList = new List<BundleConfig>();
				for (int i = 0; i < array.Length; i++)
				{
					BundleConfig bundle = CreateOrNull(array[i]);
					if (bundle != null && bundleConfigList.FindIndex((BundleConfig b) => b.Name.Equals(bundle.Name)) == -1)
					{
						bundleConfigList.Add(bundle);
					}
				}
				return bundleConfigList;
			}

			public string GetGUID()
			{
				// Only Collection bundles get the suffix. CollectionNoPlatforms keeps its plain
				// GUID, so the same GUID resolves to one file on every platform.
				return (Type != BundleType.Collection) ? GUID : AssetBundleManager.AddCollectionPlatfrom(GUID);
			}

			public int GetVersion()
			{
				return Version;
			}

			public string GetDownloadURL()
			{
				return AssetBundleManager.GenerateAssetBundleURL(GetGUID(), GetVersion(), IsPreInstalled ?? false);
			}

			/// <summary>
			/// Downloads and, unless preload is set, keeps this single bundle. It does not go
			/// through the batch queue in DownloadAssetBundles, so it is not limited by
			/// MaxActiveBundleDownloads.
			/// </summary>
			public void Load(bool preload = false, Action<bool, BundleConfig> onFinished = null, Action<float> onUpdate = null)
			{
				AssetBundleManager.DownloadAssetBundleStatic(this, preload, onFinished, onUpdate);
			}

			public override int GetHashCode()
            {
                return Name.GetHashCode();
            }

			public override bool Equals(object obj)
			{
				return obj != null && obj is BundleConfig && Equals(obj as BundleConfig);
			}

			private bool Equals(BundleConfig other)
			{
				return Name.Equals(other.Name);
			}

			public bool IsDownloaded()
			{
				return LocalBundleSettings.IsDownloaded(Name, Version);
			}

			public bool IsLoaded()
			{
				return AssetBundleManager.Instance.HasAssetBundle(Name);
			}
		}

		/// <summary>
		/// Groups the bundles of one master bundle hash, with collections that refer to BundleList
		/// entries by index.
		/// </summary>
		public class MasterBundleConfig
        {
            public MasterBundleConfig(MasterBundleHash hash)
            {
                var configHash = hash.Config;

                Name = hash.BundleName;
                Version = configHash.Version;
                IsPreInstalled = configHash.IsPreinstalled;

                BundleCollection = new Dictionary<string, List<int>>();
                BundleList = new List<BundleConfig>();

                // If anything in this block throws, the error is logged and the object keeps
                // whatever was filled in so far. BundleList is created before the try so that
                // IsValid still works and reports false when nothing was added.
                try
                {
                    // remove any duplicated bundles from masterbundle.xml.
                    var bundleHashes = RemoveDuplicates(hash.Bundles);

                    // create the real instances
                    BundleList = BundleConfig.CreateFromArray(bundleHashes);

                    // update version to the config version
                    for (var i = 0; i < BundleList.Count; i++)
                    {
                        // Bundles without their own version inherit the master version. Every
                        // bundle's pre-installed flag is overwritten by the master's, so a master
                        // bundle is either all local or all remote.
                        if (BundleList[i].Version == -1)
                            BundleList[i].Version = Version;

                        BundleList[i].IsPreInstalled = IsPreInstalled;
                    }

                    // setup collections
                    // Different collections have different bundle requirements and they reference by name
                    // so that the index in theory would be changing, thus we create a collection lookup for index based on collection name
                    foreach (var collection in hash.Collection)
                    {
                        // Collection names are lowercased to match GetIndexListFromCollection. If
                        // two collections share a name, the later one replaces the earlier one's
                        // list.
                        var cname = collection.CollectionName.ToLowerInvariant();
                        BundleCollection[cname] = new List<int>();

                        foreach (var bundleName in collection.Bundles)
                        {
                            // Bundle names that match no entry in BundleList are dropped without a
                            // warning, so a collection can end up with fewer bundles than it
                            // lists.
                            int index = BundleList.FindIndex(b => b.Name.EqualsIgnoreCase(bundleName));
                            if (index != -1)
                            {
                                // make sure that its not a duplicate
                                if (BundleCollection[cname].FindIndex(b => b == index) == -1)
                                    BundleCollection[cname].Add(index);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    PSLog.E(CommonLogCategories.AssetBundles, true).Invoke(PSLog.Format("Failed to create MasterBundleConfig. {0}", new object[]
                    {
                        e
                    }));
                }
            }

            private BundleHash[] RemoveDuplicates(BundleHash[] bundles)
            {
                var bundleHashKeyValues = bundles.To<BundleHash, BundleHash>();
                return bundleHashKeyValues.RemoveDuplicates(true).ToArray();
            }

			public static MasterBundleConfig CreateOrNull(MasterBundleHash hash)
			{
				return (hash != null) ? new MasterBundleConfig(hash) : null;
			}

			public int Version = -1;

			public string Name;

			public bool IsPreInstalled;

			public Dictionary<string, List<int>> BundleCollection;

			public List<BundleConfig> BundleList;

			/// <summary>
			/// A false result can mean an empty bundle list or a constructor that failed part way,
			/// because both leave BundleList empty.
			/// </summary>
			public bool IsValid()
			{
				return BundleList.Count > 0;
			}

			public bool IsDownloaded()
			{
				// Pre-installed master bundles count as downloaded without any check of their
				// bundles.
				if (!IsPreInstalled)
				{
					foreach (BundleConfig item in BundleList)
					{
						if (!item.IsDownloaded())
						{
							return false;
						}
					}
				}
				return true;
			}

			public bool IsFullyLoaded()
			{
				// Pre-installed master bundles report fully loaded without checking whether any of
				// their bundles are actually loaded.
				if (!IsPreInstalled)
				{
					foreach (BundleConfig item in BundleList)
					{
						if (!item.IsLoaded())
						{
							return false;
						}
					}
				}
				return true;
			}

			/// <summary>
			/// Unlike Load, this does not register the master bundle, so OnMasterBundleLoaded does
			/// not fire and sprite loaders are not refreshed.
			/// </summary>
			public void DownloadLoad(bool preload = false, Action<bool, bool> onFinished = null, Action<float> onUpdate = null)
			{
				DownloadAssetBundlesStatic(BundleList, preload, onFinished, onUpdate);
			}

			public void Load(bool preload = false, Action<bool> onFinished = null, Action<float> onUpdate = null)
			{
				AssetBundleManager.DownloadAssetBundlesStatic(BundleList, preload, delegate(bool success, bool canceled)
				{
					OnFinished(success, onFinished);
				}, onUpdate);
			}

			/// <summary>
			/// Does the same work as Load but runs the batch on the manager as a nested coroutine,
			/// so the caller can yield until the whole batch is done.
			/// </summary>
			public IEnumerator LoadAndWait(bool preload = false, Action<bool> onFinished = null, Action<float> onUpdate = null)
			{
				yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.Instance.DownloadAssetBundles(BundleList, preload, delegate(bool success, bool canceled)
				{
					OnFinished(success, onFinished);
				}, onUpdate));
			}

			/// <summary>
			/// Registration happens only on success, and always before the caller's callback runs,
			/// so the callback already sees the master bundle in MasterBundles.
			/// </summary>
			private void OnFinished(bool success, Action<bool> onFinished = null)
			{
				if (success)
				{
					AssetBundleManager.Instance.RegisterMasterBundle(this);
				}
				if (onFinished != null)
				{
					onFinished(success);
				}
			}

			public void Unload(bool unloadAllLoadedObjects = false)
			{
				// Returns quietly when the manager no longer exists, for example during shutdown,
				// because otherwise Instance would be dereferenced.
				if (!(AssetBundleManager.Instance != null))
				{
					return;
				}
				AssetBundleManager.Instance.UnregisterMasterBundle(this);
				foreach (BundleConfig bundle in BundleList)
				{
					AssetBundleManager.Instance.UnLoadAssetBundle(bundle, unloadAllLoadedObjects);
				}
			}

			/// <summary>
			/// Returns the list stored in BundleCollection itself, so a caller that changes it also
			/// changes the lookup. Returns null for an unknown collection.
			/// </summary>
			public List<int> GetIndexListFromCollection(string collection)
			{
				string text = collection.ToLowerInvariant();
				if (BundleCollection.ContainsKey(text))
				{
					return BundleCollection[text];
				}
				return null;
			}

			/// <summary>
			/// Indexes are positions in BundleList as built in the constructor. Returns null when
			/// the collection is unknown.
			/// </summary>
			public List<BundleConfig> GetBundlesFromCollection(string collection)
			{
				List<int> indexListFromCollection = GetIndexListFromCollection(collection);
				if (indexListFromCollection != null)
				{
					List<BundleConfig> list = new List<BundleConfig>();
					foreach (int index in indexListFromCollection)
					{
						list.Add(BundleList[index]);
					}
					return list;
				}
				return null;
			}

			/// <summary>
			/// Unlike GetBundlesFromCollection, this returns an empty list rather than null when
			/// the collection is unknown.
			/// </summary>
			public List<BundleConfig> GetBundlesFromCollectionWithName(string collection, string bundleName)
			{
				List<BundleConfig> list = new List<BundleConfig>();
				List<BundleConfig> bundlesFromCollection = GetBundlesFromCollection(collection);
				if (bundlesFromCollection != null)
				{
					for (int i = 0; i < bundlesFromCollection.Count; i++)
					{
						BundleConfig bundleConfig = bundlesFromCollection[i];
						if (bundleConfig.Name.EqualsIgnoreCase(bundleName))
						{
							list.Add(bundleConfig);
						}
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Wraps one AssetBundle together with the objects already loaded from it, so repeated Load
		/// calls for the same name can be answered from Objects.
		/// </summary>
		public class AssetBundleInstance
		{
			public AssetBundle Bundle { get; private set; }

			public AssetBundleState BundleState { get; private set; }

			public List<UnityEngine.Object> Objects { get; private set; }

			public bool FullyLoad { get; private set; }

			public AssetBundleInstance(AssetBundle bundle, bool fullyLoad = false)
			{
				Bundle = bundle;
				FullyLoad = fullyLoad;
				Objects = new List<UnityEngine.Object>();
			}

			public T Load<T>(string objectName) where T : class
			{
				// The first Load on a full-load instance replaces Objects with every asset in the
				// bundle. Later calls skip this because the state is already FullyLoaded.
				if (FullyLoad && BundleState != AssetBundleState.FullyLoaded)
				{
					Objects = new List<UnityEngine.Object>(Bundle.LoadAllAssets());
					BundleState = AssetBundleState.FullyLoaded;
				}
				if (!FullyLoad)
				{
					BundleState = AssetBundleState.Loaded;
				}
				int index = FindObject(objectName);
				if (index != -1)
				{
					// A cached object of another type gives null here rather than falling through
					// to LoadAsset.
					return Objects[index] as T;
				}
				UnityEngine.Object asset = Bundle.LoadAsset(objectName);
				T typedAsset = asset as T;
				if (typedAsset != null)
				{
					// Only assets that cast to T are cached, so a failed cast loads the asset
					// again on the next call.
					Objects.Add(asset);
					return typedAsset;
				}
				return (T)null;
			}

			public int FindObject(string objectName)
			{
				for (int i = 0; i < Objects.Count; i++)
				{
					UnityEngine.Object asset = Objects[i];
					// Matching is exact and case-sensitive, unlike the bundle-name lookups in the
					// manager. Destroyed objects are skipped.
					if (asset != null && asset.name.Equals(objectName))
					{
						return i;
					}
				}
				return -1;
			}

			public void Unload(bool unloadAllLoadedObjects = false)
			{
				Bundle.Unload(unloadAllLoadedObjects);
				BundleState = AssetBundleState.Unloaded;
			}
		}

		/// <summary>
		/// The entry type of assetBundlesList, pairing a loaded bundle with the config it was
		/// loaded for.
		/// </summary>
		public class AssetBundleRef
		{
			public BundleConfig Config;

			public AssetBundle Bundle;
		}

		/// <summary>
		/// Only the path helpers below read this constant. GenerateAssetBundleLocalPath spells out
		/// its own folder names.
		/// </summary>
		public const string BUNDLE_DEST_PATH = "AssetBundles";

		public const string BUNDLE_EXTENSION = "bundle";

		/// <summary>
		/// GenerateAssetBundleURL writes the same segment out as a literal, so changing this
		/// constant alone does not change the download URL.
		/// </summary>
		public const string BUNDLE_CDN_PATH = "unity/bundles";

		private List<MasterBundleConfig> masterBundles = new List<MasterBundleConfig>();

		public event Action<MasterBundleConfig> OnMasterBundleLoaded;

		public event Action<MasterBundleConfig> OnMasterBundleUnloaded;

		public List<MasterBundleConfig> MasterBundles
		{
			get
			{
				return masterBundles;
			}
		}

		/// <summary>
		/// Upper limit on bundles downloading at once inside one DownloadAssetBundles batch.
		/// OnAwake replaces it with the project setting.
		/// </summary>
		private int MaxActiveBundleDownloads = 1;

		/// <summary>
		/// Set while a DownloadAssetBundles batch runs. Later batches spin on it until it clears,
		/// so batches never overlap.
		/// </summary>
		private bool downloadInProgress;

		/// <summary>
		/// Set by CancelDownload, also when a required bundle fails. Bundles not yet started are
		/// then skipped, and the batch's result becomes false.
		/// </summary>
		private bool downloadCancelled;

		private int totalTasks;

		private float progress;

		private int activeTasks;

		/// <summary>
		/// Counts bundles not yet finished or skipped. The batch waits for it to reach zero before
		/// it reports completion.
		/// </summary>
		private int tasksLeft;

		/// <summary>
		/// Every loaded bundle the manager knows about. Names are matched without case, and a name
		/// is expected to appear only once.
		/// </summary>
		private List<AssetBundleRef> assetBundlesList = new List<AssetBundleRef>();

		/// <summary>
		/// Keyed by lowercase collection name, as written by LoadCollection and read by
		/// UnLoadAssetBundle.
		/// </summary>
		private Dictionary<string, tk2dSpriteCollectionData> collectionDataCache = new Dictionary<string, tk2dSpriteCollectionData>();

		public static string GetBundleTempPath()
		{
			return Utils.CombinePaths("Assets", BUNDLE_DEST_PATH, "Temp");
		}

		public static string GetBundleStagingPath()
		{
			return Utils.CombinePaths(GetBundleTempPath(), "Staging");
		}

		public static string GetBundleCopyPath()
		{
			return Utils.CombinePaths(GetBundleTempPath(), "Copies");
		}

		public static bool UseStaticPro
		{
			get
			{
				return ProjectSettings.GetEnvironment() == GameController.EnvironmentType.Production;
			}
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			// Clamped to at least 1. A setting of 0 would make the throttle loop in
			// DownloadAssetBundles wait forever, since activeTasks >= 0 always holds.
			MaxActiveBundleDownloads = Mathf.Max(1, BaseSettings<ProjectSettings>.GetInstance().GameSettings.MaxActiveBundleDownloads);
		}

		private void RegisterMasterBundle(MasterBundleConfig masterBundle)
		{
			// The event fires only when AddUnique reports a new entry. The sprite refresh below
			// still runs when the master bundle was already registered.
			if (masterBundles.AddUnique(masterBundle) && this.OnMasterBundleLoaded != null)
			{
				this.OnMasterBundleLoaded(masterBundle);
			}
			Scene scene = (!(GameController.Instance != null)) ? null : GameController.Instance.CurrentScene;
			if (!(scene != null))
			{
				return;
			}
			// Sprite loaders that load on start are left alone. The others are reloaded now that
			// their bundles may be available, either from this master bundle or from their current
			// collection.
			List<SpriteLoader> allChildrenWidgetRecursive = scene.GetAllChildrenWidgetRecursive<SpriteLoader>(scene.gameObject);
			foreach (SpriteLoader item in allChildrenWidgetRecursive)
			{
				if (!item.LoadOnStart)
				{
					if (item.UseMasterBundle)
					{
						item.Load(masterBundle, true, false);
					}
					else
					{
						item.LoadFromCurrentCollection();
					}
				}
			}
		}

		private void UnregisterMasterBundle(MasterBundleConfig masterBundle)
		{
			if (masterBundles.Remove(masterBundle) && this.OnMasterBundleUnloaded != null)
			{
				this.OnMasterBundleUnloaded(masterBundle);
			}
		}

		public static void DumpLoadedAssetBundles()
		{
			// Skips building the string entirely when the log category is off.
			if (!PSLog.IsEnabled(CommonLogCategories.AssetBundles))
			{
				return;
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("Asset Bundle Manager Dump");
			stringBuilder.AppendLine("Loaded bundles");
			foreach (AssetBundleRef bundleRef in Instance.assetBundlesList)
			{
				stringBuilder.AppendLineFormat(" - {0} ({1})", bundleRef.Config.Name, bundleRef.Config.GetGUID());
			}
			PSLog.L(CommonLogCategories.AssetBundles, true).Invoke(PSLog.Format("{0}", new object[]
			{
				stringBuilder.ToString()
			}));
		}

		public bool HasCachedBundle(BundleConfig bundle, Dictionary<string, object> urlParams = null)
		{
			return HasCachedBundle(bundle.GetGUID(), bundle.Version, bundle.IsPreInstalled ?? false, urlParams);
		}

		public bool HasCachedBundle(string guid, int version, bool isPreInstalled, Dictionary<string, object> urlParams = null)
		{
			string url = GenerateAssetBundleURL(guid, version, isPreInstalled);
			if (urlParams == null)
			{
				urlParams = new Dictionary<string, object>();
			}
			// This adds a key to the caller's dictionary. The URL and the version hash must match
			// what DownloadAssetBundle passes to HTTPClient for Unity's cache lookup to find the
			// bundle.
			urlParams.Add("bundle_version", version.ToString());
			return Caching.IsVersionCached(url.BuildURL(urlParams), version.Hash());
		}

		public static string GenerateAssetBundleLocalPath(string guid, int version, bool isPreInstalled)
		{
			string text = string.Empty;
			// Pre-installed bundles are read from StreamingAssets. Others are read from the
			// "AssetBundles~" folder under the data path.
			text = ((!isPreInstalled) ? Utils.CombinePaths(Application.dataPath, "AssetBundles~") : Utils.CombinePaths(Application.streamingAssetsPath, "AssetBundles"));
			// Produces platform/version/guid.bundle under the base folder. For example, version 3
			// and GUID "abc" end in "3/abc.bundle".
			string text2 = Utils.CombineURL(text, ProjectSettings.GetPlatformSettings().Platform.ToString().ToLowerInvariant(), string.Format("{0}.{1}", string.Format("{0}/{1}", version, guid), "bundle"));
			// A non-pre-installed path that is not a valid file gives null. A pre-installed path
			// is returned even if the file is missing.
			return (!text2.IsValidFile() && !isPreInstalled) ? null : text2;
		}

		public static string GenerateAssetBundleURL(string guid, int version, bool isPreInstalled)
		{
			bool isLocal = isPreInstalled;
			// Only pre-installed bundles try a local path. Everything else, and any pre-installed
			// bundle whose local path is not valid, falls through to the CDN URL.
			string text = (!isLocal) ? null : GenerateAssetBundleLocalPath(guid, version, isPreInstalled);
			if (text.IsValid())
			{
				return text;
			}
			// The CDN URL is the CDN base, then the bundles segment, parent name, build type and
			// platform in lowercase, then "version/guid.bundle".
			return Utils.CombineURL(UriUtils.GetCDNUrl(), "unity/bundles", ProjectSettings.GetParentName(), ProjectSettings.GetBuildType().ToString().ToLowerInvariant(), ProjectSettings.GetPlatformSettings().Platform.ToString().ToLowerInvariant(), string.Format("{0}.{1}", string.Format("{0}/{1}", version, guid), "bundle"));
		}

		public static void LoadAssetBundleFromFileStatic(BundleConfig bundle, int version, bool isPreInstalled, string prefix = "", Action<bool> onFinished = null, Action<float> onUpdate = null)
		{
			Instance.StartCoroutine(Instance.LoadAssetBundleFromFile(bundle, version, isPreInstalled, onFinished, onUpdate));
		}

		public IEnumerator LoadAssetBundleFromFile(BundleConfig bundle, int version, bool isPreInstalled, Action<bool> onFinished = null, Action<float> onUpdate = null)
		{
			// An already loaded bundle reports success at once and is not read again.
			if (!HasAssetBundle(bundle))
			{
				string path = GenerateAssetBundleLocalPath(bundle.GetGUID(), version, isPreInstalled);
				if (path == null)
				{
					if (onFinished != null)
					{
						onFinished(false);
					}
					yield break;
				}
				int protoIndex = path.IndexOf("://");
				if (protoIndex != -1)
				{
					path = path.Substring(protoIndex + 3);
				}
				
				byte[] data = Utils.ReadFromFile(path);
				
				if (data != null && data.Length > 0)
				{
					var request = AssetBundle.LoadFromMemoryAsync(data);

                    while (!request.isDone)
                    {
                        if (onUpdate != null && request.progress < 1.0f) // HACK: don't update on the last progress
                            onUpdate(request.progress);

                        yield return null;
                    }

					// The loaded bundle is renamed to the config's lowercase name before it is
					// added, the same as for downloaded bundles.
					bool result = (bool)(request.assetBundle != null);
					if (result)
					{
						AssetBundle newBundle = request.assetBundle;
					    newBundle.name = bundle.Name;
						assetBundlesList.Add(new AssetBundleRef
						{
							Config = bundle,
							Bundle = newBundle
						});
					}
					if (onFinished != null)
					{
						onFinished(result);
					}
				}
				else if (onFinished != null)
				{
					onFinished(false);
				}
			}
			else
			{
				if (onFinished != null)
				{
					onFinished(true);
				}
				yield return null;
			}
		}

		public static void DownloadAssetBundlesStatic(List<BundleConfig> bundles, bool showModal = true, string text = null, bool onlyPreload = true, Action<bool> onFinished = null)
		{
			Scene currentScene = GameController.GetCurrentScene();
			if (currentScene != null)
			{
				// The popup is made modal and its progress bar is driven by the batch. It closes
				// before onFinished runs, whether the batch succeeded or not.
				currentScene.OpenPopup(delegate(PopupError x)
				{
					x.SetText((!string.IsNullOrEmpty(text)) ? text : Locales.Instance.Get("PopupLoading.loading"));
					x.SetFeedback(PopupError.FeedbackType.Neutral);
					x.SetModal(true);
					x.SetProgress(0f);
					// onlyPreload is passed as the preload argument, so by default these bundles
					// are downloaded into the cache but not kept loaded.
					AssetBundleManager.DownloadAssetBundlesStatic(bundles, onlyPreload, delegate(bool success, bool canceled)
					{
						x.Close();
						if (onFinished != null)
						{
							onFinished(success);
						}
					}, (Action<float>)delegate(float progress)
					{
						x.SetProgress(progress);
					});
				});
			}
			else if (onFinished != null)
			{
				// With no current scene, nothing is downloaded and the caller is told it failed.
				onFinished(false);
			}
		}

		public static void DownloadAssetBundlesStatic(List<BundleConfig> bundles, bool preload = false, Action<bool, bool> onFinished = null, Action<float> onUpdate = null)
		{
			Instance.StartCoroutine(Instance.DownloadAssetBundles(bundles, preload, onFinished, onUpdate));
		}

		public void CancelDownload()
		{
			// Only marks the running batch. Bundles already downloading finish normally, and the
			// bundles not yet started are skipped.
			if (downloadInProgress)
			{
				downloadCancelled = true;
			}
		}

		private void NotifyUpdateProgress(float newProgress, Action<float> onUpdate = null)
		{
			if (newProgress > 0f && totalTasks > 0)
			{
				// Progress from every bundle is summed into one running total and divided by the
				// task count. With 4 bundles, reports of 0.5 and 0.5 give 1.0 / 4 = 0.25. Callers
				// pass each bundle's gain since its last report, and zero reports are skipped.
				progress += newProgress;
				onUpdate.SafeInvoke(progress / (float)totalTasks);
			}
		}

		private void SleepDownloadController()
		{
			// Looks up the game's download controller and does nothing when it does not exist.
			// This pair brackets every single-bundle download.
			DownloadController downloadController = (!GameController.GetInstance()) ? null : GameController.GetInstance().DownloadController;
			if ((bool)downloadController)
			{
				downloadController.Sleep();
			}
		}

		private void WakeupDownloadController()
		{
			DownloadController downloadController = (!GameController.GetInstance()) ? null : GameController.GetInstance().DownloadController;
			if ((bool)downloadController)
			{
				downloadController.Wakeup();
			}
		}

		public IEnumerator DownloadAssetBundles(List<BundleConfig> bundles, bool preload = false, Action<bool, bool> onFinished = null, Action<float> onUpdate = null, Action onStepFinished = null)
		{
			bool result = true;
			// A new batch waits until the current one has finished before it resets the shared
			// counters.
			while (downloadInProgress)
			{
				yield return null;
			}
			downloadInProgress = true;
			downloadCancelled = false;
			// These counters live on the manager, not the batch, so a second batch waits above
			// until the running one has finished before it resets them.
			totalTasks = bundles.Count;
			tasksLeft = totalTasks;
			activeTasks = 0;
			progress = 0f;
			try
			{
				foreach (BundleConfig bundle in bundles)
				{
					// Throttles the batch. The next bundle starts only after a finished download's
					// callback has decremented activeTasks.
					while (activeTasks >= MaxActiveBundleDownloads)
					{
						yield return 0;
					}
					// Skipped bundles still count down tasksLeft, so the wait below can end after
					// a cancellation.
					if (downloadCancelled)
					{
						tasksLeft--;
						continue;
					}
					activeTasks++;
					float bundleProgress = 0f;
					DownloadAssetBundleStatic(bundle, preload, delegate(bool success, BundleConfig bundle2)
					{
						// A failed optional bundle does not spoil the result, but a cancellation
						// does. A failed required bundle cancels the rest of the batch.
						result &= (!bundle2.IsRequired || success) && !downloadCancelled;
						onStepFinished.SafeInvoke();
						tasksLeft--;
						activeTasks--;
						if (!result)
						{
							CancelDownload();
						}
					}, delegate(float progress)
					{
						// Sends only the gain since this bundle's last report. For example,
						// reports of 0.3 then 0.7 add 0.3 and then 0.4. Taking the maximum keeps a
						// lower, repeated report from being counted again.
						NotifyUpdateProgress(progress - bundleProgress, onUpdate);
						bundleProgress = Mathf.Max(bundleProgress, progress);
					});
					yield return 0;
				}

	            while (tasksLeft > 0)
	            {
	                yield return null;
	            }
			}
			finally
			{
	            // The finally block runs even if the coroutine is stopped, so the batch flag is
	            // cleared and the caller always gets its callback.
	            WakeupDownloadController();
				downloadInProgress = false;
				onFinished.SafeInvoke(result, downloadCancelled);
			}
		}

		private static void DownloadAssetBundleStatic(BundleConfig bundle, bool preload = false, Action<bool, BundleConfig> onFinished = null, Action<float> onUpdate = null)
		{
			Instance.StartCoroutine(Instance.DownloadAssetBundle(bundle, preload, onFinished, onUpdate));
		}

		private IEnumerator DownloadAssetBundle(BundleConfig bundle, bool preload = false, Action<bool, BundleConfig> onFinished = null, Action<float> onUpdate = null)
		{
			// A bundle that is already loaded skips the download and reports success.
			if (!HasAssetBundle(bundle))
			{
				// The download controller is put to sleep for each bundle download and woken again
				// in the finally block below.
				SleepDownloadController();
				try
				{
					bool finished = false;
					string url = bundle.GetDownloadURL();
					int version = bundle.GetVersion();
					string bundleName = bundle.Name;
					PSLog.L(CommonLogCategories.AssetBundles, true).Invoke(PSLog.Format("Downloading: {0} [{1}] v.{2}", new object[]
					{
						bundleName,
						url,
						version
					}));
					HTTPClient.Instance.DownloadAssetBundle(url, version.Hash(), 3, null, delegate(HTTPClient.ResponseData response)
					{
						if (response.HasError || !response.HasBundle)
						{
							PSLog.E(CommonLogCategories.AssetBundles, true).Invoke(PSLog.Format("Failed to download bundle: {0} [{1}] v.{2} with error: {3}", new object[]
							{
								bundleName,
								url,
								version,
								response.DisplayError
							}));
							// Removes any entry still held under this name, so a failed download
							// leaves nothing behind in assetBundlesList.
							UnLoadAssetBundle(bundleName);
							onFinished.SafeInvoke(false, bundle);
							finished = true;
						}
						else
						{
							PSLog.L(CommonLogCategories.AssetBundles, true).Invoke(PSLog.Format("Bundle downloaded {0} v.{1}", new object[]
							{
								bundleName,
								version
							}));
							// The download is recorded as local even for a preload, so
							// BundleConfig.IsDownloaded will report it.
							LocalBundleSettings.AddBundle(bundleName, bundle.GetGUID(), version);
							if (preload)
							{
								// A preload only fills the cache. The bundle and all its objects
								// are unloaded at once and never added to assetBundlesList.
								response.Bundle.Unload(true);
							}
							else
							{
                                AssetBundle newBundle = response.Bundle;
                                newBundle.name = bundleName;
								assetBundlesList.Add(new AssetBundleRef
								{
									Config = bundle,
									Bundle = newBundle
								});
							}
							onFinished.SafeInvoke(true, bundle);
							finished = true;
						}
					}, delegate(float progress)
					{
						PSLog.D(CommonLogCategories.AssetBundles, true).Invoke(PSLog.Format("Downloading {0} v.{1} => {2}%", new object[]
						{
							bundleName,
							version,
							progress * 100f
						}));
						onUpdate.SafeInvoke(progress);
					});
					// The HTTP callbacks arrive outside this coroutine, so it polls the flag once
					// per frame to hold the batch's slot until the download ends.
					while (!finished)
					{
						yield return null;
					}
				}
				finally
				{
					WakeupDownloadController();
				}
			}
			else
			{
				onFinished.SafeInvoke(true, bundle);
				yield return null;
			}
		}

        public static AssetBundleRef GetAssetBundleStatic(string bundleName)
        {
            return Instance.GetAssetBundle(bundleName);
        }

        public AssetBundleRef GetAssetBundle(BundleConfig bundle)
        {
            return GetAssetBundle(bundle.Name);
        }

		public AssetBundleRef GetAssetBundle(string bundleName)
		{
			// Names are matched without case, as in HasAssetBundle. Entries whose bundle
			// was destroyed return null.
			AssetBundleRef value = (!HasAssetBundle(bundleName)) ? null : assetBundlesList.Find((AssetBundleRef bundleRef) =>
			{
				return (bundleRef.Config.Name.EqualsIgnoreCase(bundleName));
			});
			return (value == null || !(value.Bundle != null)) ? null : value;
		}

		public UnityEngine.Object[] LoadAllFromBundle(string bundleName)
		{
			AssetBundleRef assetBundle = GetAssetBundle(bundleName);
			// Returns an empty array, not null, when the bundle is not loaded.
			return (assetBundle != null) ? assetBundle.Bundle.LoadAllAssets() : new UnityEngine.Object[0];
		}

		public T LoadComponentFromBundle<T>(string bundleName, string assetName) where T : UnityEngine.Component
		{
			AssetBundleRef assetBundle = GetAssetBundle(bundleName);
			// The asset is loaded as a GameObject, and the component is then looked up by type on
			// it.
			return (assetBundle == null) ? ((T)null) : ((assetBundle.Bundle.LoadAsset(assetName) as GameObject).GetComponent(typeof(T)) as T);
		}

		public T LoadFromBundle<T>(string bundleName, string assetName) where T : UnityEngine.Object
		{
			AssetBundleRef assetBundle = GetAssetBundle(bundleName);
			return (assetBundle == null) ? ((T)null) : (assetBundle.Bundle.LoadAsset(assetName) as T);
		}

		public T LoadScriptableObjectFromBundle<T>(string bundleName, string assetName) where T : UnityEngine.ScriptableObject
		{
			AssetBundleRef assetBundle = GetAssetBundle(bundleName);
			return (assetBundle == null) ? ((T)null) : (assetBundle.Bundle.LoadAsset(assetName) as T);
		}

		public T GetAssetFromBundle<T>(string bundleName, string assetName) where T : UnityEngine.Object
		{
			AssetBundleRef assetBundle = GetAssetBundle(bundleName);
			return (assetBundle == null) ? ((T)null) : (assetBundle.Bundle.LoadAsset(assetName) as T);
		}

		public UnityEngine.Object GetAssetFromBundle(string bundleName)
		{
			AssetBundleRef assetBundle = GetAssetBundle(bundleName);
			// Loads the asset that has the same name as the bundle.
			return (assetBundle == null) ? null : assetBundle.Bundle.LoadAsset(bundleName);
		}

		public void UnLoadAssetBundle(BundleConfig bundle, bool unloadAllLoadedObjects = false)
		{
			// Collection bundles first destroy the textures and the GameObject of their cached
			// sprite collection data. This must happen before the bundle is unloaded.
			if (bundle.Type == BundleType.Collection || bundle.Type == BundleType.CollectionNoPlatforms)
			{
				if (collectionDataCache.ContainsKey(bundle.Name) && collectionDataCache[bundle.Name] != null)
				{
					tk2dSpriteCollectionData collectionData = collectionDataCache[bundle.Name];
					foreach (Texture texture in collectionData.textures)
					{
						texture.Destroy();
					}
					collectionData.gameObject.Destroy();
					collectionDataCache.Remove(bundle.Name);
				}
			}
			UnLoadAssetBundle(bundle.Name, unloadAllLoadedObjects);
		}

		public void UnLoadAssetBundle(string bundleName, bool unloadAllLoadedObjects = false)
		{
			// Goes through GetAssetBundle, so an entry whose bundle was already destroyed is not
			// found and stays in the list.
			AssetBundleRef assetBundle = GetAssetBundle(bundleName);
			if (assetBundle != null)
			{
				assetBundle.Bundle.Unload(unloadAllLoadedObjects);
				assetBundlesList.Remove(assetBundle);
			}
		}

		public bool HasAssetBundle(BundleConfig bundle)
		{
			return HasAssetBundle(bundle.Name);
		}

		public bool HasAssetBundle(string bundleName)
		{
			// Unlike GetAssetBundle, this also counts entries whose bundle has been destroyed.
			return assetBundlesList != null && assetBundlesList.Find((AssetBundleRef bundleRef) => bundleRef.Config.Name.EqualsIgnoreCase(bundleName)) != null;
		}

		public void UnloadAll(bool unloadAllLoadedObjects = false)
		{
			foreach (AssetBundleRef bundleRef in assetBundlesList)
			{
				if (bundleRef != null && bundleRef.Bundle != null)
				{
					bundleRef.Bundle.Unload(unloadAllLoadedObjects);
				}
			}
			// The list is cleared after the loop, so entries with a null bundle are dropped as
			// well.
			assetBundlesList.Clear();
		}

		public static TComponent LoadAssetBundleStatic<TComponent>(string bundleName) where TComponent : UnityEngine.Component
		{
			return (!(Instance != null)) ? ((TComponent)null) : Instance.LoadAssetBundle<TComponent>(bundleName);
		}

		public TComponent LoadAssetBundle<TComponent>(string bundleName) where TComponent : UnityEngine.Component
		{
			AssetBundleRef assetBundle = GetAssetBundle(bundleName);
			// Requires the bundle to contain an asset named like the bundle. That asset is then
			// picked out of all assets in the bundle.
			if (assetBundle == null || !assetBundle.Bundle.Contains(bundleName))
			{
				return (TComponent)null;
			}
			UnityEngine.Object[] array = LoadAllFromBundle(bundleName);
			// Single throws when more than one asset matches the bundle name without case.
			GameObject gameObject = array.Single((UnityEngine.Object obj) => obj.name.EqualsIgnoreCase(bundleName)) as GameObject;
			return (!(gameObject != null)) ? ((TComponent)null) : gameObject.GetComponent<TComponent>();
		}

		public static void UnLoadAssetBundleStatic(BundleDescriptor bundle, bool unloadAllLoadedObjects = false)
		{
			if (Instance != null)
			{
				Instance.UnLoadAssetBundle(bundle, unloadAllLoadedObjects);
			}
		}

		public void UnLoadAssetBundle(BundleDescriptor bundle, bool unloadAllLoadedObjects = false)
		{
			UnLoadAssetBundle(bundle.name, unloadAllLoadedObjects);
		}

		public static string AddCollectionPlatfrom(string original)
		{
			// Appends the current tk2d platform and lowercases the result. For example, GUID "Foo"
			// with platform "2x" gives "foo@2x".
			return string.Format("{0}@{1}", original, tk2dSystem.CurrentPlatform).ToLowerInvariant();
		}

		public tk2dSpriteCollectionData LoadCollection(BundleConfig bundle)
		{
			return LoadCollection(bundle.Name);
		}

		public tk2dSpriteCollectionData LoadCollection(string collectionName)
		{
			string text = collectionName.ToLowerInvariant();
			// A null cached entry is treated as a miss, so the collection data is built again.
			if (collectionDataCache.ContainsKey(text) && collectionDataCache[text] != null)
			{
				return collectionDataCache[text];
			}
			// Every collection bundle is expected to contain a "definition.asset" from which the
			// collection data is created.
			CollectionDefinitionConfig collectionDefinitionConfig = LoadScriptableObjectFromBundle<CollectionDefinitionConfig>(text, "definition.asset");
			if (collectionDefinitionConfig == null)
			{
				PSLog.W(CommonLogCategories.AssetBundles, true).Invoke(PSLog.Format("Missing definition for collection: {0}", new object[]
				{
					text
				}));
				return null;
			}
			// The manager's own GameObject is passed to CreateCollectionData, and the result is
			// cached under the lowercase name that UnLoadAssetBundle looks up.
			collectionDataCache[text] = collectionDefinitionConfig.CreateCollectionData(text, base.gameObject);
			return collectionDataCache[text];
		}

		public bool HasCollection(string collectionName)
		{
			// This checks only that the bundle is loaded, not that its collection data has been
			// built.
			return HasAssetBundle(collectionName.ToLowerInvariant());
		}
	}
}
