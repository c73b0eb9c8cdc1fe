/*
 * Node that sets a sprite name on the tk2d sprite of its own GameObject, using collections loaded
 * through AssetBundleManager. With LoadOnStart, Awake first runs a collection-only pass that
 * assigns the collection and hides the sprite; Start then sets the sprite itself. Each pass tries
 * the manager's master bundles in order until one succeeds, or tries CollectionIDName directly
 * when UseMasterBundle is off. Sprite-setting attempts report through OnLoad, and failures hide
 * the sprite when DeActivateOnFail is set.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio 
{
    public class SpriteLoader : Node
    {
        public string CollectionIDName;
        public string SpriteName;
        public bool UseMasterBundle = true;
        public bool LoadOnStart;
        public bool DeActivateOnFail = true;
        public bool UseCustomSpriteName;
        public bool UseCustomCollectionName;
        public bool UseCurrentCollectionnName = true;

        /// <summary>
        /// Filled lazily by GetSprite.
        /// </summary>
        private tk2dBaseSprite cachedSprite;

        /// <summary>
        /// Raised by PostLoad with this loader and the result. The collection-only preload never
        /// raises it.
        /// </summary>
        public Action<SpriteLoader, bool> OnLoad; 
        
        /// <summary>
        /// Set before each attempt, so after a failure it still names the collection that was
        /// tried.
        /// </summary>
        public string LoadedCollectionName { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();
            LoadSpriteOnStart(true);
        }

        protected override void OnStart()
        {
            base.OnStart();
            LoadSpriteOnStart();
        }       
        
        /// <summary>
        /// If no AssetBundleManager exists, or no master bundle succeeds, noFailure stays false.
        /// The sprite's GameObject is then deactivated rather than just hidden.
        /// </summary>
        private void LoadSpriteOnStart(bool collectionOnly = false)
        {
            var sprite = GetSprite();

            if (sprite && LoadOnStart)
            {
                bool noFailure = false;

                if (UseMasterBundle)
                {
                    var bundleManager = AssetBundleManager.Instance;
                    if (bundleManager)
                    {
                        foreach (var mb in bundleManager.MasterBundles)
                        {
                            // Stop at the first master bundle that loads successfully
                            if (Load(mb, false, collectionOnly))
                            {
                                noFailure = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // handleVisibility is false here, so Load does not hide the sprite. Failure is
                    // handled below by deactivation instead.
                    if (Load(false, collectionOnly))
                    {
                        noFailure = true;
                    }
                }

                if (!noFailure && DeActivateOnFail)
                {
                    sprite.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The cache is refetched whenever it compares equal to null, including after the component
        /// is destroyed.
        /// </summary>
        protected tk2dBaseSprite GetSprite()
        {
            if (cachedSprite == null)
            {
                cachedSprite = GetComponent<tk2dBaseSprite>();
            }
           
            return cachedSprite;
        }

        /// <summary>
        /// Virtual hooks for subclasses. GetCollectionIDName is used only by the master-bundle
        /// Load. The other Load overload and LoadFromCurrentCollection read CollectionIDName
        /// directly.
        /// </summary>
        protected virtual string GetCollectionIDName()
        {
            return CollectionIDName;
        }

        protected virtual string GetSpriteName()
        {
            return SpriteName;
        }

        /// <summary>
        /// Runs Load with visibility handling on. On failure, with DeActivateOnFail set, it also
        /// hides the sprite through the cached reference.
        /// </summary>
        private void OnMasterBundleLoaded(AssetBundleManager.MasterBundleConfig masterBundle)
        {
            if (!Load(masterBundle) && DeActivateOnFail)
            {
                cachedSprite.SetVisible(false);
            }
        }

        /// <summary>
        /// The collection id maps to a list of bundle configs. In collectionOnly mode only the
        /// first entry is preloaded. Otherwise each entry is tried in order, and the first that
        /// sets the sprite makes it visible. For example, with entries A and B where A lacks the
        /// sprite, B is used.
        /// </summary>
        public bool Load(AssetBundleManager.MasterBundleConfig masterConfig, bool handleVisibility = true, bool collectionOnly = false)
        {
            var sprite = GetSprite();

            if (AssetBundleManager.Instance && sprite && masterConfig != null)
            {
                var collections = masterConfig.GetBundlesFromCollection(GetCollectionIDName());

                if (collections != null && collections.Count > 0)
                {                              
                    if (collectionOnly)
                    {
                        if (PreLoadColection(sprite, collections[0].Name))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        foreach (var collection in collections)
                        {
                            // Stop at the first collection that loads successfully
                            if (LoadFromCollection(collection))
                            {
                                sprite.SetVisible(true);
                                return true;
                            }
                        }
                    }
                }
            }

            // Failure hides the sprite only when both handleVisibility and DeActivateOnFail are
            // true.
            if (sprite != null && handleVisibility && DeActivateOnFail)
            {
                sprite.SetVisible(false);
            }

            return false;
        }

        /// <summary>
        /// Skips master bundles and works with CollectionIDName alone. It still needs an
        /// AssetBundleManager instance.
        /// </summary>
        public bool Load(bool handleVisibility = true, bool collectionOnly = false)
        {
            var sprite = GetSprite();

            if (AssetBundleManager.Instance && sprite)
            {
                if (collectionOnly)
                {
                    if (PreLoadColection(sprite, CollectionIDName))
                    {
                        return true;
                    }
                }
                else
                { 
                    if (LoadFromCurrentCollection())
                    {
                        sprite.SetVisible(true);
                        return true;
                    }
                }
            }

            if (sprite != null)
            {
                if (handleVisibility && DeActivateOnFail)
                {
                    sprite.SetVisible(false);
                }
            }

            return false;
        }

        /// <summary>
        /// Assigns the collection but keeps the sprite hidden, because the sprite name is set later
        /// by a full load. A failed collection load is logged as a warning.
        /// </summary>
        private bool PreLoadColection(tk2dBaseSprite sprite, string collectionName)
        {
            LoadedCollectionName = collectionName;

            var collection = AssetBundleManager.Instance.LoadCollection(LoadedCollectionName);

            if (collection)
            {                
                sprite.Collection = collection;  
                sprite.SetVisible(false);
                return true;
            }
            else
            {
                LoadFailed();
            }
            return false;
        }

        public bool LoadFromCollection(AssetBundleManager.BundleConfig collection)
        {          
            return LoadFromCollection(collection.Name);
        }

        public bool LoadFromCurrentCollection()
        {
            return LoadFromCollection(CollectionIDName);
        }

        /// <summary>
        /// Succeeds only if the collection loads, contains the sprite name (its id is not -1) and
        /// SetSprite returns true. Because the checks short-circuit, SetSprite is never called for
        /// a missing name.
        /// </summary>
        public bool LoadFromCollection(string collectionName)
        {    
            LoadedCollectionName = collectionName;
        
            PSLog.D(CommonLogCategories.UI).Invoke(PSLog.Format("Loading Sprite Loader {0} from collection {1} for sprite {2}", 
                this.GetGameObjectPath(), LoadedCollectionName, GetSpriteName()));
            
            var collection = AssetBundleManager.Instance.LoadCollection(LoadedCollectionName);
            var sprite = GetSpriteName();
            var mySprite = GetSprite();

            return PostLoad(collection != null && collection.GetSpriteIdByName(sprite) != -1 && mySprite.SetSprite(collection, sprite), LoadedCollectionName);
        }

        /// <summary>
        /// Reuses the collection already on the sprite without loading anything. "None" is the name
        /// passed when there is no sprite or collection.
        /// </summary>
        public bool Reload()
        {
            var sprite = GetSprite();
            var spriteName = GetSpriteName();

            return PostLoad(sprite != null && sprite.Collection != null && sprite.Collection.GetSpriteIdByName(spriteName) != -1 && sprite.SetSprite(spriteName), sprite != null && sprite.Collection != null ? sprite.Collection.name : "None");
        }

        /// <summary>
        /// Returns result unchanged after notifying any OnLoad listener.
        /// </summary>
        protected bool PostLoad(bool result, string collectionName)
        {         
            if (OnLoad != null)
            {
                OnLoad(this, result);
            }

            return result;
        }

        /// <summary>
        /// Reads LoadedCollectionName, so callers set it before calling.
        /// </summary>
        private void LoadFailed()
        {
            PSLog.W(CommonLogCategories.UI).Invoke(PSLog.Format("Failed to load SpriteLoader {0} from collection {1} for sprite {2}", 
                this.GetGameObjectPath(), LoadedCollectionName, GetSpriteName()));
        }
    }
}
