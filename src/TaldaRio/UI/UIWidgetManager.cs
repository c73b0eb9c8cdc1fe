/*
 * Loads UI widget template prefabs inside a coroutine and hands each one to a callback. The prefab
 * is found through the folder in the type's UIWidgetAttribute, under the Templates folder. A
 * UIWidgetPooledAttribute on the type decides whether the loaded prefab is kept in templateCache
 * for later calls and whether a GameObjectPool is set up for it. Every branch of LoadTemplate ends
 * in exactly one onLoaded call, passing null when the attribute, folder or prefab is missing, so
 * callers must handle a null GameObject.
 */
namespace TaldaRio.UI
{
    using TaldaRio.Extensions;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class UIWidgetManager : PersistentSingleton<UIWidgetManager, ReuseGameObject>
    {
        public const string TEMPLATE_FOLDER = "Templates";
        /// <summary>
        /// Keyed by widget type; read and written only for types whose pooled attribute has Cache
        /// set.
        /// </summary>
        private Dictionary<Type, GameObject> templateCache = new Dictionary<Type, GameObject>();

        /// <summary>
        /// This is an iterator, so nothing runs until it is iterated, for example by
        /// StartCoroutine, even when async is false; with async false it finishes on the first
        /// MoveNext without yielding.
        /// </summary>
        public IEnumerator LoadTemplate(Type t, Action<GameObject> onLoaded, string customName = null, bool async = true)
        {
            UIWidgetAttribute attrib = UIWidgetAttribute.GetAttribute(t);
            if ((attrib == null) || string.IsNullOrEmpty(attrib.Folder))
            {
                PSLog.E(CommonLogCategories.UI, true)(PSLog.Format("Can not load a UIWidget that does not have a UIWidgetAttribute or no prefab set.", new object[0]));
                onLoaded(null);
            }
            else
            {
                UIWidgetPooledAttribute pooledAttrib = UIWidgetPooledAttribute.GetAttribute(t);
                // A cached prefab is passed on at once, with no load and no new pool.
                if (((pooledAttrib != null) && pooledAttrib.Cache) && this.templateCache.ContainsKey(t))
                {
                    onLoaded(this.templateCache[t]);
                }
                else
                {
                    // Path parts are Templates, then the attribute's folder, then customName or,
                    // when that is null or empty, the type's own name; for a type named ShopItem
                    // with no customName, the last part is ShopItem.
                    string path = Utils.CombinePaths(new string[] { "Templates", attrib.Folder, !string.IsNullOrEmpty(customName) ? customName : t.Name });
                    GameObject widget = null;
                    if (async)
                    {
                        ResourceRequest request = Redirector.LoadResourceAsync(path);
                        // Yielding the request suspends the caller's coroutine until the resource
                        // load completes.
                        yield return request;
                        widget = request.asset as GameObject;
                    }
                    else
                    {
                        widget = Redirector.LoadResource(path) as GameObject;
                    }
                    if (widget == null)
                    {
                        PSLog.E(CommonLogCategories.UI, true)(PSLog.Format(":UIWidgetManager: Invalid path for UIWidget template prefab {0}", new object[] { path }));
                        onLoaded(null);
                    }
                    else
                    {
                        // When Cache is set, the template is cached; when Pool is set, a pool is
                        // created for it. Without Cache the widget is loaded again on each call.
                        if (pooledAttrib != null)
                        {
                            if (pooledAttrib.Cache)
                            {
                                this.templateCache[t] = widget;
                            }
                            // When Pool is set without Cache, InitPool runs again on every load of
                            // this type.
                            if (pooledAttrib.Pool)
                            {
                                GameObjectPool.PoolConfig cfg = new GameObjectPool.PoolConfig(pooledAttrib.InitialSize, pooledAttrib.MaxSize, pooledAttrib.Behavior);
                                PersistentSingleton<GameObjectPool, ReuseGameObject>.Instance.InitPool(widget, cfg);
                            }
                        }
                        onLoaded(widget);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same load with the type taken from T, which must derive from UIWidget.
        /// </summary>
        public IEnumerator LoadTemplate<T>(Action<GameObject> onLoaded, string customName = null, bool async = true) where T: UIWidget
        {
            return this.LoadTemplate(typeof(T), onLoaded, customName, async);
        }
    }
}
