/*
 * Singleton that spawns the particle prefabs listed in ParticlesSettingsAsset. Settings load
 * lazily through the Settings property and again in OnAwake. When pooling is enabled, OnAwake
 * builds one pool per entry, keyed by prefab path. SpawnParticlesPrefabPooled takes objects from
 * those pools and makes each finished behavior return its object to the pool. The static
 * SpawnParticlesPrefab loads prefabs asynchronously through PrefabSpawner with no pooling.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TaldaRio;
using static TaldaRio.GameObjectPool;
using TaldaRio.Extensions;

public class ParticlesManager : PersistentSingleton<ParticlesManager, ShowInHierarchy>
{
	/// <summary>
	/// Shared by the Settings getter and OnAwake. OnAwake reloads it without checking whether it is
	/// already set.
	/// </summary>
	private static ParticlesSettingsAsset settings = null;
	public static ParticlesSettingsAsset Settings
	{
		get
		{
			if (settings == null)
			{
				settings = ScrtiptableAsset<ParticlesSettingsAsset>.LoadAsset(GetAssetPath());
			}
			return settings;
		}
	}

	static string GetAssetPath()
	{
		return Utils.CombinePaths("Settings", "ParticlesSettings");
	}

	/// <summary>
	/// Keyed by prefab path. Spawn and destroy must use that same string as the id.
	/// </summary>
	private Dictionary<string, Pool> pools = new Dictionary<string, Pool>();

	protected override void OnAwake()
	{
		base.OnAwake();

		settings = ScrtiptableAsset<ParticlesSettingsAsset>.LoadAsset(GetAssetPath());

		// With pooling off, pools stays empty and every pooled spawn only logs a warning.
		if (settings.EnablePooling && settings.Entries != null)
		{
			var config = new PoolConfig(settings.PoolInitialSize, settings.PoolMaxSize, PoolBehaviorType.AutoGrow | PoolBehaviorType.Persistent);

			foreach (var entry in settings.Entries)
			{
				Pool pool = GameObjectPool.Instance.InitPool(entry.Prefab.Path, entry.Prefab.Type, config);
				// Dictionary.Add throws if two entries share a prefab path.
				pools.Add(entry.Prefab.Path, pool);
			}
		}
	}

	public void DestroyParticlesObjectPooled(GameObject gameObject)
	{
		// The object's name is used as the pool key, so this finds a pool only when the object is
		// named after its prefab path.
		DestroyParticlesObjectPooled(gameObject.name, gameObject);
	}

	public void DestroyParticlesObjectPooled(string id, GameObject gameObject)
	{
		Pool pool = null;
		if (pools.TryGetValue(id, out pool))
		{
			// Return the object to its pool
			pool.Return(gameObject);
		}
	}

	public void SpawnParticlesPrefabPooled(string id, Vector3 position, ParticlesParams parameters)
	{
		Pool pool = null;

		if (pools.TryGetValue(id, out pool))
		{
			var spawnedGO = pool.Request();
			if (spawnedGO != null)
			{
				spawnedGO.transform.position = position;
				spawnedGO.SetActive(true);

				ParticlesBehavior particles = spawnedGO.GetOrAddComponent<ParticlesBehavior>();
				if (particles != null)
				{
					if (parameters != null)
					{
						particles.parameters = parameters;
					}
					else if (particles.parameters == null || particles.useParamsFromSettings)
					{
						var entry = settings.Entries.Find(e => e.Prefab.Path == id);
						// Copied so the pooled-only flag below does not alter the shared settings entry.
						particles.parameters = Instantiate(entry.ParticlesParams);
					}

					// StartBehavior runs before the next two assignments. The coroutine reads
					// destroyOnFinish and OnBehaviorCompleted only after it yields, so both still
					// apply.
					if (particles.parameters.executeOnStart)
						particles.StartBehavior();

					// This writes to whichever ParticlesParams the behavior holds, including one
					// passed in by the caller. The handler below is assigned with =, so it
					// replaces any earlier handler on the reused object.
					particles.parameters.destroyOnFinish = false;
					particles.OnBehaviorCompleted = delegate(GameObject o)
					{
						pool.Return(o);
					};
				}
				else
				{
					PSLog.W(CommonLogCategories.CoreGameplay).Invoke(PSLog.Format("ParticlesManager - Cannot find ParticlesBehavior in spawned GameObject"));
				}
			}
			else
			{
				PSLog.W(CommonLogCategories.GameObjectPool).Invoke(PSLog.Format("SpawnParticlesPrefabPooled - Cannot REQUEST object from pool"));
			}
		}
		else
		{
			PSLog.W(CommonLogCategories.GameObjectPool).Invoke(PSLog.Format("SpawnParticlesPrefabPooled - Pooling not active. Enable pooling in Particles Settings"));
		}
	}

	/// <summary>
	/// The id is looked up as a prefab path in Settings. If no entry matches, the id is used as a
	/// raw path of type Bundles.
	/// </summary>
	public static void SpawnParticlesPrefab(string id, Vector3 position, ParticlesParams parameters = null, System.Action<GameObject> onSpawned = null, System.Action<GameObject> onBehaviorCompleted = null)
	{
		if (Settings.Entries != null)
		{
			var path = id;
			var type = StringAssetRefType.Bundles;

			var entry = Settings.Entries.Find(e => e.Prefab.Path == id);
			if (entry != null && entry.Prefab != null)
			{
				path = entry.Prefab.Path;
				type = entry.Prefab.Type;
			}

			// The handler is appended to the caller's onSpawned, so the caller's handler runs
			// first.
			onSpawned += delegate(GameObject go)
			{
				go.transform.position = position;

				ParticlesBehavior particles = go.GetOrAddComponent<ParticlesBehavior>();
				if (particles != null)
				{
					if (parameters != null)
					{
						particles.parameters = parameters;
					}
					else if ((particles.parameters == null || particles.useParamsFromSettings) && entry != null)
					{
						// Unlike the pooled path, this assigns the shared settings asset itself,
						// not a copy.
						particles.parameters = entry.ParticlesParams;
					}

					if (onBehaviorCompleted != null)
						particles.OnBehaviorCompleted += onBehaviorCompleted;

					// With no parameters resolved, the behavior is not started.
					if (particles.parameters != null && particles.parameters.executeOnStart)
						particles.StartBehavior();
				}
				else
				{
					PSLog.W(CommonLogCategories.CoreGameplay).Invoke(PSLog.Format("ParticlesManager - Cannot find ParticlesBehavior in spawned GameObject"));
				}
			};

			// Nothing is spawned when Settings.Entries is null.
			PrefabSpawner.SpawnAsync<GameObject>(path, type, null, onSpawned);
		}
	}
}
