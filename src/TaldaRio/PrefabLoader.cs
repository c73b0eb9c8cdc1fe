/*
 * Node that spawns a referenced prefab as its own child. LoadBehaviour picks when: in OnAwake, on
 * the first new-scene-loaded event, or only when Load is called. A flag stops a second spawn and
 * is cleared on failure, so Load can be retried. After a load attempt the node is active only if
 * it succeeded, and OnFinishedLoading receives the spawned object or null.
 */
using System;
using TaldaRio.Events;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class PrefabLoader : Node
    {
        /// <summary>
        /// Set before spawning, so a second Load while an async spawn is pending does nothing.
        /// </summary>
        private bool isLoaded;

        public enum LoadType
        {
            OnStart,
            OnSceneLoaded,
            Manual
        }

        public LoadType LoadBehaviour = LoadType.OnSceneLoaded;
        public bool LoadAsync = true;
        public bool UseParentSorting = true;

        public bool FadeIn = false;

        public EditableStringAssetRef PrefabReference;
        public Action<GameObject> OnFinishedLoading;
        
        protected override void OnAwake()
        {
            base.OnAwake();
            switch (LoadBehaviour)
            {
                case LoadType.OnStart:
                    Load();
                    break;
                case LoadType.OnSceneLoaded:
                    // The listener fires once. OnDie removes it in case the node dies before any
                    // scene loads.
                    GlobalEventManager.AddListenerOnce<AppLifeCycleTravelNewSceneLoadedEvent>(OnSceneLoaded);
                    break;
                case LoadType.Manual:
                    break;
                default:
                    // Reached only by a LoadType value outside the three named members.
                    throw new NotImplementedException("LoadType {0} not implemented".Fmt(LoadBehaviour));
            }
        }

        protected override void OnDie()
        {           
            GlobalEventManager.RemoveListener<AppLifeCycleTravelNewSceneLoadedEvent>(OnSceneLoaded);       
            base.OnDie();
        }

        private void OnSceneLoaded(AppLifeCycleTravelNewSceneLoadedEvent e)
        {
            Load();
        }

        public void Load()
        {
            if (!isLoaded)
            {
                isLoaded = true;

                if (LoadAsync)
                {
                    // Both branches deliver the result through OnPrefabLoaded.
                    PrefabSpawner.SpawnAsync<GameObject>(PrefabReference.Path, PrefabReference.Type, transform, OnPrefabLoaded);
                }
                else
                {
                    PrefabSpawner.Spawn<GameObject>(PrefabReference.Path, PrefabReference.Type, transform, OnPrefabLoaded);
                }                     
            }
        }

        private void OnPrefabLoaded(GameObject prefab)
        {   
            if (prefab != null)
            {
                if (UseParentSorting)
                {
                    // The spawned hierarchy takes the parent's sorting layer, and its sorting
                    // orders are raised by the parent's order.
                    prefab.SetSortingLayerRecursively(prefab.GetParentSortingLayer());
                    prefab.IncSortingOrderRecursively(prefab.GetParentSortingOrder());
                }

                if (FadeIn)
                {
                    // The fade-in action runs on this loader node, not as a separate action on the
                    // spawned object.
                    RunAction(NodeActionFadeIn.Create(1f - 0.2f, Interpolator.LinearInst));
                }
            }
            else
            {
                // Clearing the flag lets a later Load call try again.
                isLoaded = false;
            }

            // On failure the loader node is deactivated, and on success it is activated.
            this.SetActive(isLoaded);

            if (OnFinishedLoading != null)
            {
                // Called on failure too, with a null argument.
                OnFinishedLoading(prefab);
            }            
        }
    }
}
