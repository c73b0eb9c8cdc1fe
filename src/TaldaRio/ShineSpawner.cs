/*
 * Keeps a fixed pool of inactive Shine objects cloned from a template and, on a repeating timer,
 * shows one at a random spawn point whose transform is active. Spawn points come from the
 * inspector list or are added at runtime by ShineSpawnPoint components, which find their spawner
 * by name on start and pass their own transform as the location. Each shown Shine is handed back
 * through ReturnToPool, which deactivates it and requeues it. When UniqueSpawnPoints is set, the
 * chosen point leaves the list while its shine is out and is added back on return, so two shines
 * do not share a point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class ShineSpawner : Node
    {
        /// <summary>
        /// Settings for one location, passed whole to Shine.Show together with this spawner.
        /// </summary>
        [Serializable]
        public class SpawnPoint
        {
            public Transform Location;

            public Vector2 RandLifeTime = new Vector2(2, 3);
            public Vector2 RandScale = new Vector2(0.5f, 1.5f);
            public Vector2 RandRotation = new Vector2(0, 360);
            public float Opacity = 0.5f;

            public string SortingLayer;
            public int SortingInc;
        }

        public GameObject ShineTemplate;
        public int baseOrderInLayer;

        public List<SpawnPoint> SpawnPoints = new List<SpawnPoint>();
        /// <summary>
        /// Rebuilt before each spawn attempt and on every register or unregister, and holds only
        /// points whose Location exists and passes IsActive.
        /// </summary>
        private List<SpawnPoint> activeSpawnPoints = new List<SpawnPoint>();

        /// <summary>
        /// Number of Shine clones made in OnAwake; no more are created later, so at most this many
        /// shines can be out at once.
        /// </summary>
        public int PoolSize = 5;

        /// <summary>
        /// Seconds waited between spawn attempts.
        /// </summary>
        public float SpawnInterval = 2;

        /// <summary>
        /// Chance from 0 to 1 that an attempt spawns, so 0.3 passes on roughly 30% of ticks; 0 or
        /// less disables spawning and 1 or more always passes the roll.
        /// </summary>
        public float SpawnPercentage = 0.3f;

        /// <summary>
        /// Holds only the shines that are available; objectPool tracks every clone, so OnDie can
        /// destroy the ones that are currently out as well.
        /// </summary>
        Queue<Shine> pool = new Queue<Shine>();
        [NonSerialized] List<GameObject> objectPool = new List<GameObject>();

        public bool UniqueSpawnPoints = true;

        #region Node overrides
        protected override void OnAwake()
        {
            base.OnAwake();
            // With no template, or a template without a Shine component, the pool stays empty and
            // Spawn never shows anything.
            if (ShineTemplate != null && ShineTemplate.GetComponent<Shine>() != null)
            {
                // Fills up to PoolSize, so the default of 5 makes five inactive clones.
                while (pool.Count < PoolSize)
                {
                    var go = Instantiate(ShineTemplate);
                    go.SetActive(false);
                    objectPool.Add(go);
                    pool.Enqueue(go.GetComponent<Shine>());
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            StartCoroutine(Spawn());
        }

        protected override void OnDie()
        {
            StopCoroutine(Spawn());
            for (int i = 0; i < objectPool.Count; i++)
            {
                if (objectPool[i] != null)
                {
                    // The null check skips clones that were already destroyed elsewhere.
                    Utils.Destroy(objectPool[i]);
                }
            }
            pool.Clear();
            objectPool.Clear();
            base.OnDie();
        }
        #endregion

        public void RegisterSpawnPoint(SpawnPoint spawnPoint)
        {
            // Duplicate registrations are ignored.
            if (!SpawnPoints.Contains(spawnPoint))
            {
                SpawnPoints.Add(spawnPoint);
                UpdateActiveSpawnPoints();
            }
        }

        public void UnregisterSpawnPoint(SpawnPoint spawnPoint)
        {
            if (SpawnPoints.Contains(spawnPoint))
            {
                SpawnPoints.Remove(spawnPoint);
                UpdateActiveSpawnPoints();
            }
        }

        void UpdateActiveSpawnPoints()
        {
            activeSpawnPoints.Clear();
            for (int i = 0; i < SpawnPoints.Count; i++)
            {
                var sp = SpawnPoints[i];
                if (sp != null && sp.Location != null && sp.Location.IsActive())
                {
                    activeSpawnPoints.Add(sp);
                }
            }
        }

        IEnumerator Spawn()
        {
            while (true)
            {
                // The wait comes first, so the earliest spawn happens one full interval after
                // start.
                yield return new WaitForSeconds(SpawnInterval);

                // A spawn needs the probability roll to pass, at least one point and a pooled
                // shine, which is also why GetShine below cannot return null.
                if (SpawnPercentage > 0 && SpawnPercentage >= UnityEngine.Random.value && SpawnPoints != null && SpawnPoints.Count > 0 && pool.Count > 0)
                {
                    // Refreshed here because point transforms can be activated or deactivated
                    // between ticks.
                    UpdateActiveSpawnPoints();
                    if (activeSpawnPoints.Count > 0)
                    {
                        var spawnPoint = activeSpawnPoints.PickRandom();
                        if (UniqueSpawnPoints)
                        {
                            // The pick is removed only from SpawnPoints and stays unavailable
                            // until ReturnToPool adds back shine.SpawnPoint.
                            SpawnPoints.Remove(spawnPoint);
                        }

                        var shine = GetShine();
                        // Activated, and any leftover actions cleared, before Show, so a reused
                        // shine starts from a clean state.
                        shine.SetActive(true);
                        shine.StopAllActions();
                        shine.Show(this, spawnPoint);
                    }
                }
            }
        }

        Shine GetShine()
        {
            if (pool.Count == 0)
            {
                return null;
            }
            else
            {
                return pool.Dequeue();
            }
        }

        /// <summary>
        /// Reverses a spawn: deactivates the shine and, with UniqueSpawnPoints, puts its point back
        /// so it can be picked again.
        /// </summary>
        public void ReturnToPool(Shine shine)
        {
            shine.SetActive(false);
            shine.StopAllActions();
            if (UniqueSpawnPoints)
            {
                SpawnPoints.Add(shine.SpawnPoint);
            }
            pool.Enqueue(shine);
        }
    }

    public class ShineSpawnPoint : Node
    {
        public ShineSpawner Spawner;
        public ShineSpawner.SpawnPoint SpawnPoint;
        public string ShineSpawnerName;

        protected override void OnStart()
        {
            base.OnStart();

            // Without a current scene nothing is looked up or registered, and no warning is
            // logged.
            if (CurrentScene != null)
            {
                // An explicitly assigned Spawner wins, and the lookup by name runs only when none
                // is set.
                if (Spawner == null && !string.IsNullOrEmpty(ShineSpawnerName))
                {
                    Spawner = CurrentScene.GetChildWidget<ShineSpawner>(ShineSpawnerName);
                }

                Register();
            }
        }

        public void Register()
        {
            if (Spawner)
            {
                // Location is overwritten with this object's transform, so any Location set in the
                // inspector is replaced.
                SpawnPoint.Location = transform;
                Spawner.RegisterSpawnPoint(SpawnPoint);
            }
            else
            {
                Debug.LogWarning(string.Format(":SHINE: Failed to register SpawnPoint {0} [{1}] does not have a spawner set!", name, this.GetGameObjectPath()));
            }
        }

        public void Unregister()
        {
            if (Spawner)
            {
                Spawner.UnregisterSpawnPoint(SpawnPoint);
            }
            else
            {
                Debug.LogWarning(string.Format(":SHINE: Failed to unregister SpawnPoint {0} does not have a spawner set!", name));
            }
        }
    }
}
