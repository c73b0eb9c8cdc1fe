/*
 * Recycles instances of template GameObjects so scenes can reuse them instead of instantiating new
 * ones each time. The singleton owns one holder object and a list of Pool instances. Each Pool
 * parents its own container under that holder, keeps inactive instances in a free list and records
 * every instance it created in an ID map. Request takes from the free list first, then grows or
 * creates extras as the behavior flags allow, and Return puts tracked objects back. On scene
 * travel, pools without the Persistent flag are destroyed and the rest drop map entries for
 * objects that no longer pass IsValid.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TaldaRio.Events;
using TaldaRio.Extensions;

namespace TaldaRio
{
    [ExecuteInEditMode]
    public class GameObjectPool : PersistentSingleton<GameObjectPool, ReuseGameObject>
    {
        /// <summary>
        /// Found on a pooled object through GetComponent, so only the first component implementing
        /// it is called, and it is notified before the pool's own OnRequested or OnReturned
        /// delegate.
        /// </summary>
        public interface IPooledGameObject
        {
            void OnRequested();
            void OnReturned();
        }

        /// <summary>
        /// Values are bit flags combined with OR, and HasFlags requires every requested bit:
        /// Default is 2 | 8 = 10, so OverSize gives 10 &amp; 8 = 8 and passes, while AutoGrow gives
        /// 10 &amp; 4 = 0 and fails.
        /// </summary>
        [Flags]
        public enum PoolBehaviorType
        {
            FixedSize   = 1 << 1,
            AutoGrow    = 1 << 2,
            OverSize    = 1 << 3,
            Persistent  = 1 << 10,

            Default     = FixedSize | OverSize,
            UIDefault   = AutoGrow,
        }

        [Serializable]
        public class PoolConfig
        {
            /// <summary>
            /// Number of dormant instances Init creates and the size Shrink rebuilds to; zero or
            /// less creates none.
            /// </summary>
            public readonly int InitialSize;
            /// <summary>
            /// Cap on tracked instances when AutoGrow is set; zero or less means no cap.
            /// </summary>
            public readonly int MaxSize;
            public readonly PoolBehaviorType Behavior;

            public PoolConfig(int initialSize, int maxSize, PoolBehaviorType behavior)
            {
                InitialSize = initialSize;
                Behavior = behavior;
                MaxSize = maxSize;
            }
        }

        [Serializable]
        public class Pool
        {
            private GameObject container;
            private List<GameObject> objects = new List<GameObject>();
            private Dictionary<int, GameObject> referenceMap = new Dictionary<int, GameObject>();

            /// <summary>
            /// Setup reads the template's name and the parent's transform, so neither may be null.
            /// </summary>
            public Pool(GameObject template, GameObject parent, PoolConfig config)
            {
                Setup(template, parent, config);
            }

            /// <summary>
            /// The template may arrive later through the load callback. Until Setup runs, Template,
            /// Config and container stay null, so Request would fail on Config; Init waits for it.
            /// </summary>
            public Pool(string assetPath, StringAssetRefType assetType, GameObject parent, PoolConfig config)
            {
                // If the loader invokes the callback before Init runs, Config is already set and
                // Init fills the pool directly; otherwise Init only marks itself pending.
                PrefabSpawner.Load(assetPath, assetType, Setup);


                void Setup(GameObject go)
                {
                    this.Setup(go, parent, config);

                    if (initPending)
                    {
                        initPending = false;
                        Init();
                    }
                }

            }

            /// <summary>
            /// Set when Init is called before the template has loaded, so that the load callback
            /// runs Init once afterwards.
            /// </summary>
            private bool initPending;

            public GameObject Template { get; private set; }
            public PoolConfig Config { get; private set; }
            /// <summary>
            /// Free counts dormant instances in the list, while Size counts every tracked instance
            /// including those handed out; after filling 3 and requesting 1, Free is 2 and Size is
            /// 3.
            /// </summary>
            public int Free => objects.Count;
            public int Size => referenceMap.Count;
            public Action<GameObject> OnRequested;
            public Action<GameObject> OnReturned;

            private void Setup(GameObject template, GameObject parent, PoolConfig config)
            {
                Template = template;
                Config = config;

                // Each pool gets its own holder named from the template, so a template named
                // Bullet gives Pool_Bullet.
                container = new GameObject(string.Format("Pool_{0}", Template.name));
                container.transform.parent = parent.transform;
            }

            public Pool Init()
            {
                if (Config == null)
                {
                    initPending = true;
                    return this;
                }

                if (Config.InitialSize > 0)
                {
                    for (int i = 0; i < Config.InitialSize; ++i)
                    {
                        this.AddNew(dormant: true);
                    }
                }

                return this;
            }

            public bool HasFlags(PoolBehaviorType flags)
            {
                return (Config.Behavior & flags) == flags;
            }

            public void OnTravelToSceneStarted(string prevScene, string newScene)
            {
            }

            public void OnTravelToSceneCompleted(string prevScene, string newScene)
            {
                this.RemoveDeadObjects();
            }

            private GameObject CreateNew()
            {
                var gameObject = Instantiate(Template);
                // Instances come back from Request still inactive, so callers must activate them.
                gameObject.SetActive(false);

                return gameObject;
            }

            private GameObject AddNew(bool dormant)
            {

                var gameObject = CreateNew();
                // Renaming drops the suffix Unity's Instantiate adds, so tracked instances carry
                // the template's name, while extras from CreateNew keep it.
                gameObject.name = Template.name;

                // Keyed by instance ID so that IsPooled and Return can recognise objects this pool
                // created.
                referenceMap[gameObject.GetInstanceID()] = gameObject;

                if (dormant)
                {
                    this.AddToPool(gameObject);
                }

                return gameObject;
            }

            private void AddToPool(GameObject obj)
            {
                // Skipped silently when the object or the container is null, for example after
                // DestroyPool has destroyed the container.
                if (obj != null && container != null && objects != null)
                {
                    obj.SetActive(false);
                    obj.transform.parent = container.transform;
                    objects.Add(obj);
                }
            }

            private void NotifyRequested(GameObject obj)
            {
                if (obj != null)
                {
                    var pooledObject = obj.GetComponent(typeof(IPooledGameObject)) as IPooledGameObject;
                    if (pooledObject != null)
                    {
                        pooledObject.OnRequested();
                    }

                    OnRequested?.Invoke(obj);
                }
            }

            private void NotifyReturned(GameObject obj)
            {
                if (obj != null)
                {
                    var pooledObject = obj.GetComponent(typeof(IPooledGameObject)) as IPooledGameObject;
                    if (pooledObject != null)
                    {
                        pooledObject.OnReturned();
                    }

                    OnReturned?.Invoke(obj);
                }
            }

            private void RemoveDeadObjects()
            {
                // Keys are gathered first because removing from a Dictionary while enumerating it
                // throws; only the ID map is pruned here.
                var keysToReplace = new List<int>();

                foreach (var kvp in referenceMap)
                {
                    if (!kvp.Value.IsValid())
                    {
                        keysToReplace.Add(kvp.Key);
                    }
                }

                foreach (var key in keysToReplace)
                {
                    referenceMap.Remove(key);
                }
            }

            public bool IsPooled(GameObject obj)
            {
                return obj != null && referenceMap.ContainsKey(obj.GetInstanceID());
            }

            public GameObject Request()
            {
                GameObject obj = null;

                // Hands out the oldest dormant instance first and detaches it from the pool's
                // container.
                if (objects.Count > 0)
                {
                    obj = objects[0];
                    objects.RemoveAt(0);

                    obj.transform.parent = null;
                }

                // Growth is tried only when the free list gave nothing; with MaxSize 5 and Size 5,
                // no tracked instance is added and the OverSize branch decides.
                if (obj == null && HasFlags(PoolBehaviorType.AutoGrow) && (Config.MaxSize <= 0 || Size < Config.MaxSize))
                {
                    obj = this.AddNew(dormant: false);
                }

                // Extras from CreateNew are not put in the ID map, so IsPooled is false for them,
                // Return rejects them and Clear does not destroy them.
                if (obj == null && HasFlags(PoolBehaviorType.OverSize))
                {
                    obj = CreateNew();
                }

                // When no flag allows a new instance, obj stays null, notification is skipped and
                // null is returned.
                this.NotifyRequested(obj);

                return obj;
            }

            public bool Return(GameObject obj)
            {
                // Callbacks run while the object is still active and under its current parent; an
                // object returned twice is added to the free list twice.
                if (obj != null && IsPooled(obj))
                {
                    this.NotifyReturned(obj);
                    this.AddToPool(obj);

                    return true;
                }

                return false;
            }

            public void Shrink()
            {
                // Rebuilds from scratch: with InitialSize 3 and Size 7, all 7 tracked instances
                // are destroyed, including ones in use, and then 3 dormant ones are created.
                if (Size > Config.InitialSize)
                {
                    Clear();
                    Init();
                }
            }

            public void Clear()
            {
                // The container itself is kept, so Init can refill it afterwards.
                foreach (var kvp in referenceMap)
                {
                    GameObject gameObject = kvp.Value;

                    if (gameObject.IsValid())
                    {
                        Utils.Destroy(gameObject);
                    }
                }

                referenceMap.Clear();
                objects.Clear();
            }

            public void DestroyPool()
            {
                this.Clear();
                Utils.Destroy(container);
            }

            public void RemovePool()
            {
                // Delegates to the singleton, which unregisters this pool and clears it.
                GameObjectPool.Instance.RemovePool(this);
            }
        }

        private GameObject containerGo;
        private List<Pool> objectPools = new List<Pool>();

        protected override void OnAwake()
        {
            base.OnAwake();

            // InitPool passes this holder as every pool's parent, so pools must not be created
            // before OnAwake runs.
            containerGo = this.CreateChildGameObject("Container");
            containerGo.transform.parent = this.transform;

            PersistentEventManager<GlobalEventManager>.AddListener<AppLifeCycleTravelPreLoadSceneEvent>(OnTravelToSceneSceneLoaded);
        }

        private void OnTravelToSceneSceneLoaded(AppLifeCycleTravelPreLoadSceneEvent e)
        {
            // Pools are collected and removed after the loop because removing from a List during
            // foreach throws; destroyed pools still get OnTravelToSceneCompleted, by which time
            // their map is empty.
            var poolsToRemove = new List<Pool>();

            foreach (var item in objectPools)
            {
                if (!item.HasFlags(PoolBehaviorType.Persistent))
                {
                    poolsToRemove.Add(item);

                    item.DestroyPool();
                }

                item.OnTravelToSceneCompleted(e.OldScene, e.NewScene);
            }

            this.objectPools.RemoveAll(p => poolsToRemove.Contains(p));
        }

        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            base.OnTravelToSceneStarted(prevScene, newScene);
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);

            foreach (var pool in objectPools)
            {
                pool.OnTravelToSceneCompleted(prevScene, newScene);
            }
        }

        public Pool InitPool(GameObject template, PoolConfig config)
        {
            // A null template creates and registers no pool and returns null.
            if (template != null)
            {
                var pool = new Pool(template, containerGo, config)
                                .Init();

                this.objectPools.Add(pool);
                return pool;
            }

            return null;
        }

        public Pool InitPool(string assetPath, StringAssetRefType assetType, PoolConfig config)
        {
            // Registered at once, even though its template may not have loaded yet.
            var pool = new Pool(assetPath, assetType, containerGo, config)
                            .Init();

            this.objectPools.Add(pool);
            return pool;
        }

        public bool RemovePool(Pool pool)
        {
            // Clear destroys the tracked instances but, unlike DestroyPool, leaves the pool's
            // container object in place.
            if (this.objectPools.Remove(pool))
            {
                pool.Clear();

                return true;
            }

            return false;
        }

        private static bool HasFlags(PoolBehaviorType cacheType, PoolBehaviorType flags)
        {
            return (cacheType & flags) == flags;
        }
    }
}
