using System;
using System.IO;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	[Serializable]
	[Name("EditableAssetRef")]
	public class EditableStringAssetRef : Hashable
	{
		[HashableField("path", null, "Path")]
		[Header("Asset Reference")]
		public string Path;

		/// <summary>
		/// Serialized under the key "type". Renaming the key breaks data already saved.
		/// </summary>
		[HashableField("type", default(StringAssetRefType), "Type")]
		public StringAssetRefType Type;
	}

	/// <summary>
	/// Shared wrapper that unloads its ref when disposed. It reports size 0, so it never counts
	/// toward a size budget.
	/// </summary>
	public class StringAssetRefSharedPointee : ISharedPointee, ISizeble
	{
		StringAssetRef Data;

		public StringAssetRefSharedPointee(StringAssetRef assetRef)
		{
			this.Data = assetRef;
		}

		public int GetSharedHash()
		{
			// Uses StringAssetRef.GetHashCode, so two refs with the same path and type share one
			// hash.
			return Data == null ? 0 : Data.GetHashCode();
		}

		public long GetSize()
		{
			return 0;
		}

		public bool IsValid()
		{
			return Data != null;
		}

		public void OnDisposed()
		{
			if (Data != null)
			{
				// Unload also calls UnloadUnusedAssets, which can free other unreferenced assets
				// too.
				Data.UnloadObject();
				Data = null;
			}
		}
	}
	/// The StringAssetRef is a Serializable object that can be set up
	/// to reference assets in the Unity <B>Resources</B> folder, the <B>AssetDatabase</B> (when in editor)
	/// and <B>AssetBundles</B>.
	[Serializable]
	public class StringAssetRef
	{
		#region Members
		public const string INVALID_BUNDLE_NAME = "INVALID_BUNDLE_NAME";

		private UnityEngine.Object loadedObjs = null;

		private int? cachedHashCode = null;

		[SerializeField]
		private string assetRef;

		[SerializeField]
		private string assetPath;

		[SerializeField]
		private StringAssetRefType refType;

		#endregion

		#region Initializers
		/// <summary>
		/// Initializes a new instance of the <see cref="StringAssetRef"/> class.
		/// <param name="path">The path and name of the resource in the Unity Resources directory or bundle (if set to BundleResource). <B>When working with Resource prefabs you 
		/// need to omit the type from the filename (e.g. FirstStrikeCraft should be used not FirstStrikeCraft.prefab).</B></param>
		/// <param name="assetRefType">Specifies the resource type.</param>
		/// </summary>
		private StringAssetRef(string path, StringAssetRefType assetRefType, params object[] args)
		{
			refType = assetRefType;
			assetPath = path;
			// For Resources types, assetRef becomes the normalized path. For Bundles, it becomes
			// the first extra argument, or INVALID_BUNDLE_NAME when none is given.
			switch (RefType)
			{
				case StringAssetRefType.AssetDatabase:
					{
						// only supported in the editor
						DebugUtils.Assert("StringAssetRef {0} of type StringAssetRefType.AssetDatabase is only supported in edior", assetPath);
						break;
					}

				case StringAssetRefType.Resources:
					{
						assetRef = Redirector.NormalizePath(path, true);
						break;
					}

				case StringAssetRefType.ResourcesGame:
				{
					assetRef = Redirector.NormalizePath(path, true);
					break;
				}

				case StringAssetRefType.Bundles:
					{
						assetRef = args.GetOrDefault<string>(0) ?? StringAssetRef.INVALID_BUNDLE_NAME;
						assetPath = path;
						break;
					}
			}
			// An AssetDatabase ref leaves assetRef unset, so this check fails for that type.
			DebugUtils.Assert(assetRef.IsValid() && assetPath.IsValid(),
				String.Format("StringAssetRef '{0}:{1}' requires a valid path and reference", assetPath, assetRef));
		}

		public bool EditorRef { get; set; }

		private void PushStage(LoadingStage stage)
		{
		}

		private LoadingStage PopStage()
		{
			return LoadingStage.None;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the reference string which is the following:
		/// Resources &amp;mdash; A path and name relative to the Resources directory (the object will be loaded via a call to Resources.Load<!---->)
		/// AssetDatabase &amp;mdash; The full asset path (e.g. Assets/Resources/FooPrefab.prefab)
		/// Bundles &amp;mdash; A friendlyName for the object (used to look up the Bundle in BundleManager)
		/// </summary>
		/// <value>The reference.</value>
		public string AssetRef { get { return assetRef; } }

		public string AssetPath
		{
			get
			{
				if (RefType == StringAssetRefType.AssetDatabase)
				{
					// only supported in the editor
					DebugUtils.Assert("StringAssetRef {0} of type StringAssetRefType.AssetDatabase is only supported in edior", assetPath);
				}
				return assetPath;
			}
		}

		public string AssetName
		{
			get
			{
				// Falls back to AssetRef only when the path is null or empty.
				return AssetPath.IsValid() ? Path.GetFileNameWithoutExtension(AssetPath) : AssetRef;
			}
		}

		public bool IsValid
		{
			get
			{
				switch (RefType)
				{
					case StringAssetRefType.AssetDatabase:
						{
							// only supported in the editor
							DebugUtils.Assert("StringAssetRef {0} of type StringAssetRefType.AssetDatabase is only supported in edior", assetPath);
							break;
						}

					case StringAssetRefType.Resources:
						{
							return Redirector.Exists(AssetRef);
						}

					case StringAssetRefType.ResourcesGame:
					{
						return Redirector.GameExists(AssetRef);
					}

					case StringAssetRefType.Bundles:
						{
							// Only checks that the strings are non-empty. The bundle itself is not
							// looked up until load time.
							return assetRef.IsValid() && assetPath.IsValid();
						}
				}

				// Reached only for AssetDatabase or an unknown type, so those refs are always
				// invalid and CreateOrNull returns null for them.
				return false;
			}
		}

		public StringAssetRefType RefType { get { return refType; } }
		#endregion

		public bool IsLoaded()
		{
			return loadedObjs != null;
		}

		public T GetLoadedAsset<T>() where T : UnityEngine.Object
		{
			if (!IsLoaded())
			{
				return null;
			}
			return loadedObjs as T;
		}

		private T OnFinishedLoading<T>(T asset, Action<T> onFinished = null) where T : UnityEngine.Object
		{
			if (asset == null)
			{
				// A failed load is logged but the callback still fires with null, and nothing is
				// cached, so a later call retries.
				PSLog.W(CommonLogCategories.Core, true).Invoke(PSLog.Format("Failed to load StringAssetRef {0} ({1}).", AssetPath, RefType.ToString()));
			}

			//Stupid fucking hack. Patch also destroy an object who's name is the same and is not the same type 
			//(apparently UnloadAssets does not do a type check), this method will rename the object it loads as
			//a way to cirumvent that
			if (asset != null)
			{
				// Loaded assets are renamed to AssetName. Code that finds assets by name sees this
				// name, not the name inside the bundle or folder.
				asset.name = AssetName;
				loadedObjs = asset;
			}

			onFinished.SafeInvoke(asset);
			return asset;
		}

		private void GetBundleAndAssetName(out string bundleName, out string assetName)
		{
			// With "bundle:asset", everything is lowercased and split, so "UI:Hero" gives bundle
			// "ui" and asset "hero". Without a colon, the file name is used for both parts.
			var pathOrFriendlyName = AssetPath.Contains(":") ? AssetPath : AssetName;
			var assetRefSplit = pathOrFriendlyName.ToLowerInvariant().Split(':');

			DebugUtils.Assert(assetRefSplit.Length <= 2, "Invalid path name {0} for bundle".Fmt(pathOrFriendlyName));
			bundleName = assetRefSplit[0];
			assetName = assetRefSplit.Length > 1 ? assetRefSplit[1] : bundleName;
		}

		/// <summary>
		/// Loads a system resource object in a synchronous manner.
		/// <b>Note: This is a synchronous method, intended to be used when an asset needs to be loaded
		/// the first time in preparation for an async usage</b>
		/// </summary>
		public T LoadObject<T>(Action<T> onFinished = null) where T : UnityEngine.Object
		{
			if (IsLoaded())
			{
				// When already loaded, the cached object is cast to T. A different T from the
				// first load can give null and a warning.
				return OnFinishedLoading(GetLoadedAsset<T>(), onFinished);
			}

			T loadedObj = null;
			switch (RefType)
			{
				case StringAssetRefType.AssetDatabase:
				{
					DebugUtils.Assert("StringAssetRef {0} can only be loaded using the AssetDatabase in editor!", assetPath);
					break;
				}

				case StringAssetRefType.Resources:
				{
					PushStage(LoadingStage.Resources);
					loadedObj = Redirector.LoadResource<T>(AssetRef);
					break;
				}

				case StringAssetRefType.ResourcesGame:
				{
					PushStage(LoadingStage.ResourcesGame);
					loadedObj = Redirector.LoadResourceGame<T>(AssetRef);
					break;
				}

				case StringAssetRefType.Bundles:
				{
					string bundleName, assetName;
					GetBundleAndAssetName(out bundleName, out assetName);

					PushStage(LoadingStage.Bundles);
					// A missing bundle gives null, which OnFinishedLoading logs and passes to the
					// callback.
					if (AssetBundleManager.Instance.HasAssetBundle(bundleName))
					{
						loadedObj = AssetBundleManager.Instance.LoadFromBundle<T>(bundleName, assetName);
					}
					break;
				}
			}

			return OnFinishedLoading(loadedObj, onFinished);
		}

		public T LoadObjectAsync<T>(Action<T> onFinished = null) where T : UnityEngine.Object
		{
			if (IsLoaded())
			{
				return OnFinishedLoading(GetLoadedAsset<T>(), onFinished);
			}

			switch (RefType)
			{
				case StringAssetRefType.AssetDatabase:
				{
					DebugUtils.Assert("StringAssetRef {0} can only be loaded using the AssetDatabase in editor!", assetPath);
					break;
				}

				case StringAssetRefType.Resources:
				{
					PushStage(LoadingStage.Resources);
					Redirector.LoadResourceAsync<T>(AssetRef, (T resource) => OnFinishedLoading<T>(resource, onFinished));
					break;
				}

				case StringAssetRefType.ResourcesGame:
				{
					PushStage(LoadingStage.ResourcesGame);
					Redirector.LoadResourceAsyncGame<T>(AssetRef, (T resource) => OnFinishedLoading<T>(resource, onFinished));
					break;
				}

				case StringAssetRefType.Bundles:
				{
					PushStage(LoadingStage.Bundles);
					T loadedObj = null;

					string bundleName, assetName;
					GetBundleAndAssetName(out bundleName, out assetName);

					if (AssetBundleManager.Instance.HasAssetBundle(bundleName))
					{
						loadedObj = AssetBundleManager.Instance.LoadFromBundle<T>(bundleName, assetName);
					}
					OnFinishedLoading<T>(loadedObj, onFinished);
					break;
				}
			}

			// Always returns null, even when the asset finished loading synchronously. Callers
			// must use the callback.
			return null;
		}

		public void UnloadObject()
		{
			if (IsLoaded())
			{
				Utils.Unload(loadedObjs);
				loadedObjs = null;
			}

			// Runs even when nothing was loaded by this ref.
			Scene.UnloadUnusedAssets();
		}

		#region Equality Overrides
		public override bool Equals(object obj)
		{
			return obj != null && obj is StringAssetRef && Equals(obj as StringAssetRef);
		}

		private bool Equals(StringAssetRef other)
		{
			// Compares only path and type. AssetRef, which holds the bundle name, is ignored.
			return object.Equals(AssetPath, other.AssetPath) && RefType == other.RefType;
		}

		private static int GenerateHashCode(string path, StringAssetRefType type)
		{
			return path.GetHashCode() ^ type.GetHashCode();
		}

		public override int GetHashCode()
		{
			if (!cachedHashCode.HasValue)
			{
				// Cached on first use. Changing the path or type afterward would not update it.
				cachedHashCode = GenerateHashCode(AssetPath, RefType);
			}
			return cachedHashCode.Value;
		}

		public override string ToString()
		{
			return "<StringAssetRef;{0}:{1}>".Fmt(AssetRef, AssetPath);
		}
		#endregion Equality Overrides

		#region Types

		private enum LoadingStage
		{
			None,
			AssetDatabase,
			BundleSource,
			Bundles,
			LocalBundles,
			Resources,
			ResourcesGame
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Creates a string asset reference or null if it cannot
		/// create one. The path is the path to load from, while the
		/// [refType] and [args] are used when LoadObject
		/// </summary>
		/// <returns>A string asset reference or null</returns>
		public static StringAssetRef CreateOrNull(string path, StringAssetRefType refType, params object[] args)
		{
			try
			{
				var result = new StringAssetRef(path, refType, args);
				// Invalid refs are turned into null. Constructor exceptions are logged and also
				// give null.
				return result.IsValid ? result : null;
			}
			catch (Exception e)
			{
				PSLog.F(CommonLogCategories.Editor, true, e).Invoke(PSLog.Format("Failed to create asset reference"));
				return null;
			}
		}
		#endregion
	}
}
