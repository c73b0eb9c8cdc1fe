/*
 * Base class for data-bound UI widgets. SetData receives a data provider, replaces the registered
 * provider when the new one appears changed, and refreshes the elements. Updated refreshes the
 * elements without comparing providers. UpdateElements caches UI element references once through
 * CacheUiElements until InvalidateUiElementCache resets the flag. InstantiateWidget loads a widget
 * template through UIWidgetManager inside a GameController coroutine, then instantiates and
 * optionally parents it.
 */
namespace TaldaRio.UI
{
    using TaldaRio.Events;
    using TaldaRio.Extensions;
    using System;
    using UnityEngine;

    public class UIWidget : Widget, UITypes.IUIWidget, UITypes.IDataBinding
    {
        public bool IsEnabled {
            get {
                return base.enabled;
            }
        }

        public bool IsUICacheInitialized { get; private set; }

        public UITypes.IDataProvider Provider { get; private set; }

        public void SetEnable(bool enable)
        {
            base.enabled = enable;
        }

        public static void InstantiateWidget<T>(Action<T> onCreated, Transform parent = null, string customName = null, bool async = true)
            where T : UIWidget
        {
            // onCreated receives null when the template is missing. Otherwise it receives the new
            // instance's T component, attached under parent when a parent is given.
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.StartCoroutine(PersistentSingleton<UIWidgetManager, ReuseGameObject>.Instance.LoadTemplate<T>(delegate(GameObject go) {
                if (go == null)
                {
                    onCreated(null);
                    return;
                }
                T component = UnityEngine.Object.Instantiate<GameObject>(go).GetComponent<T>();
                DebugUtils.Assert(component != null, "The {0} template does not contain a {0} behaviour!", new object[] { typeof(T) });
                if ((component != null) && (parent != null))
                {
                    parent.AppendChild(component.gameObject, true);
                }
                onCreated(component);
            }, customName, async));
        }

        /// <summary>
        /// The cache is filled on the first refresh, or the first refresh after invalidation.
        /// Overrides call the base first so that cached elements exist.
        /// </summary>
        protected virtual void UpdateElements()
        {
            if (!this.IsUICacheInitialized)
            {
                this.CacheUiElements();
                this.IsUICacheInitialized = true;
            }
        }

        protected virtual void CacheUiElements()
        {
        }

        public virtual void InvalidateUiElementCache()
        {
            this.IsUICacheInitialized = false;
        }

        /// <summary>
        /// Counts as changed when either provider is not a DataProvider (including when none is
        /// registered yet), when their hash codes differ, or when the new one is dirty. The same
        /// clean instance returns false, so no refresh happens.
        /// </summary>
        protected virtual bool CheckProviderChanged(UITypes.IDataProvider provider)
        {
            UITypes.DataProvider provider2 = this.GetData() as UITypes.DataProvider;
            UITypes.DataProvider provider3 = provider as UITypes.DataProvider;
            return (((provider2 == null) || (provider3 == null)) || ((provider2.GetHashCode() != provider3.GetHashCode()) || provider3.IsDirty()));
        }

        /// <summary>
        /// The old provider is unregistered first. The new one is marked clean before registration,
        /// which makes a later SetData with the same instance count as unchanged.
        /// </summary>
        protected virtual void UpdateProvider(UITypes.IDataProvider provider)
        {
            if (this.Provider != null)
            {
                this.Provider.Unregister(this);
            }
            this.Provider = provider;
            this.Provider.SetDirty(false);
            this.Provider.Register(this);
        }

        protected virtual bool CanUpdateElements()
        {
            return true;
        }

        /// <summary>
        /// Refreshes whenever CanUpdateElements allows it, with no provider comparison.
        /// </summary>
        public virtual void Updated()
        {
            if (this.CanUpdateElements())
            {
                this.UpdateElements();
            }
        }

        public virtual UITypes.IDataBinding SetData(UITypes.IDataProvider provider)
        {
            if (this.CheckProviderChanged(provider))
            {
                this.UpdateProvider(provider);
                if (this.CanUpdateElements())
                {
                    this.UpdateElements();
                }
            }
            return this;
        }

        public virtual UITypes.IDataProvider GetData()
        {
            return this.Provider;
        }
    }
}
