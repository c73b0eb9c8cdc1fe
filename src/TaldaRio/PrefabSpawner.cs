/*
 * Loads prefabs by path and reference type through StringAssetRef and clones them into the scene,
 * passing results to callbacks. Each public entry point gets a reference from CreateOrCachedRef,
 * which keeps one StringAssetRef per key on the singleton, then hands that reference's synchronous
 * or asynchronous loader onward, where SpawnInternal turns the template into an instance via
 * Instantiate. On the travel pre-load-scene event every cached asset is unloaded and the cache
 * emptied. The Unique variants share a static HashLock.
 */
using TaldaRio.Events;
using TaldaRio.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	public partial class PrefabSpawner : PersistentSingleton<PrefabSpawner, ShowInHierarchy>
	{
		/// <summary>
		/// Keys here come from HashFunc on the full path, unlike the cache key.
		/// </summary>
		private static HashLock spawnLock = new HashLock();

		private Dictionary<int, StringAssetRef> assetRefCache = new Dictionary<int, StringAssetRef>();

		protected override void OnAwake()
		{
			base.OnAwake();
			PersistentEventManager<GlobalEventManager>.AddListener<AppLifeCycleTravelPreLoadSceneEvent>(OnTravelToSceneSceneLoaded);
		}

		/// <summary>
		/// Runs on the travel pre-load-scene event, so calls after it build fresh references.
		/// </summary>
		private void OnTravelToSceneSceneLoaded(AppLifeCycleTravelPreLoadSceneEvent e)
		{
			foreach (var keyVal in assetRefCache)
			{
				if (keyVal.Value != null)
				{
					keyVal.Value.UnloadObject();
				}
			}
			assetRefCache.Clear();
		}

		private static int HashFunc(string path, StringAssetRefType type)
		{
			// An int's hash is its own value, so the key is the string hash XORed with the enum's
			// numeric value.
			return path.GetHashCode() ^ ((int)type).GetHashCode();
		}

		private static StringAssetRef CreateOrCachedRef(string path, StringAssetRefType type)
		{
			//This is meant to strip the AssetBundle name from the path
			var split = path.Split(':');
			// Only the cache key uses the last ':' segment: "bundle:hero" and "hero" with the same
			// type share one entry, while CreateOrNull below still gets the full path.
			var hash = HashFunc(split[split.Length - 1], type);
			var impl = PrefabSpawner.Instance;
			StringAssetRef assetRef = null;
			if (impl != null && impl.assetRefCache.TryGetValue(hash, out assetRef))
			{
				return assetRef;
			}

			// Without an instance nothing is cached, and a null result is never stored, so a
			// failing path is retried on every call.
			assetRef = StringAssetRef.CreateOrNull(path, type);
			if (assetRef != null && impl != null)
			{
				impl.assetRefCache[hash] = assetRef;
			}

			return assetRef;
		}

		public static T Instantiate<T>(GameObject template, Transform parent = null, Vector3? localScale = null, Vector3? localPosition = null, Vector3? localEulerAngles = null)
			where T : UnityEngine.Object
		{
			if (template == null)
			{
				return null;
			}

			var newInstance = GameObject.Instantiate(template) as GameObject;
			if (parent)
			{
				newInstance.transform.parent = parent;
			}
			// Set after parenting, so these are relative to the parent; unset ones default to unit
			// scale, origin and no rotation.
			newInstance.transform.localScale = localScale ?? Vector3.one;
			newInstance.transform.localPosition = localPosition ?? Vector3.zero;
			newInstance.transform.localEulerAngles = localEulerAngles ?? Vector3.zero;

			//Unity hides the underlying null by testing on ==
			T result = null;
			if (newInstance != null)
			{
				// A GameObject T takes the clone itself; any other T must be a component on it,
				// else the clone is destroyed and null returned.
				result = newInstance as T;
				if (result == null)
				{
					result = newInstance.GetComponent<T>();
					if (result == null)
					{
						Utils.Destroy(newInstance, 0);
					}
				}
			}
			return result;
		}

		public static void Load(string path, StringAssetRefType type, Action<GameObject> onFinished = null)
		{
			var assetRef = CreateOrCachedRef(path, type);
			if (assetRef != null)
			{
				LoadInternal(assetRef.LoadObject<GameObject>, assetRef, onFinished);
			}
			else
			{
				onFinished.SafeInvoke<GameObject>(null);
			}
		}

		public static void LoadAsync(string path, StringAssetRefType type, Action<GameObject> onFinished = null)
		{
			var assetRef = CreateOrCachedRef(path, type);
			if (assetRef != null)
			{
				LoadInternal(assetRef.LoadObjectAsync<GameObject>, assetRef, onFinished);
			}
			else
			{
				onFinished.SafeInvoke<GameObject>(null);
			}
		}

		private static void SpawnInternal<T>(Func<Action<GameObject>, GameObject> loader, StringAssetRef assetRef, Transform parent = null, Action<T> onFinished = null) where T : UnityEngine.Object
		{
			// The loader's return value is ignored; onFinished runs whenever the loader calls
			// back, receiving null if the template failed to load.
			loader(delegate(GameObject template)
			{
				onFinished.SafeInvoke<T>(Instantiate<T>(template, parent));
			});
		}

		public static void Spawn<T>(string path, StringAssetRefType type, Transform parent = null, Action<T> onFinished = null) where T : UnityEngine.Object
		{
			var assetRef = CreateOrCachedRef(path, type);
			if (assetRef != null)
			{
				SpawnInternal(assetRef.LoadObject<GameObject>, assetRef, parent, onFinished);
			}
			else
			{
				onFinished.SafeInvoke<T>(null);
			}
		}

		public static bool SpawnUnique<T>(string path, StringAssetRefType type, Transform parent = null, Action<T> onFinished = null) where T : UnityEngine.Object
		{
			// Spawning starts only if the lock accepts this key; it is unlocked in the completion
			// callback before onFinished runs, and false means nothing was started.
			if (spawnLock.Lock(HashFunc(path, type)))
			{
				PrefabSpawner.Spawn<T>(path, type, parent, (prefab) =>
				{
					spawnLock.Unlock(HashFunc(path, type));
					onFinished.SafeInvoke<T>(prefab);
				});
				return true;
			}
			return false;
		}

		public static void SpawnAsync<T>(string path, StringAssetRefType type, Transform parent = null, Action<T> onFinished = null) where T : UnityEngine.Object
		{
			var assetRef = CreateOrCachedRef(path, type);
			if (assetRef != null)
			{
				SpawnInternal(assetRef.LoadObjectAsync<GameObject>, assetRef, parent, onFinished);
			}
			else
			{
				onFinished.SafeInvoke<T>(null);
			}
		}

		public static bool SpawnAsyncUnique<T>(string path, StringAssetRefType type, Transform parent = null, Action<T> onFinished = null) where T : UnityEngine.Object
		{
			if (spawnLock.Lock(HashFunc(path, type)))
			{
				SpawnAsync(path, type, parent, (T prefab) => {
					spawnLock.Unlock(HashFunc(path, type));
					onFinished.SafeInvoke<T>(prefab);
				});
				return true;
			}
			return false;
		}
	}
}
