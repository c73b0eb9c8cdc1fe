/*
 * Base for list item views that bind a TData provider and hold back element updates until the
 * owning list reports them Near or Visible. It tracks the last reported visibility to detect when
 * an item comes into range.
 */
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.UI;
using static TaldaRio.Extensions.ComponentExt;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
    public class ScrollListElement<TData> : UIWidget, IListElementView, GameObjectPool.IPooledGameObject
        where TData : IDataProvider
    {
        public TData Data { get; private set; }

        /// <summary>
        /// Null means no visibility has been reported yet; CanUpdateElements refuses updates while
        /// Null or Invisible.
        /// </summary>
        private int _currentVisibilityState = (int) VisibilityRangeType.Null;
        protected int currentVisibilityState
        {
            get => _currentVisibilityState;
            private set => _currentVisibilityState = value;
        }

        protected override void UpdateProvider(IDataProvider provider)
        {
            base.UpdateProvider(provider);
            Data = (TData) Provider;
            needsUpdate = true;
        }

        protected override bool CanUpdateElements()
        {
            return currentVisibilityState != (int) VisibilityRangeType.Null &&
                   currentVisibilityState != (int) VisibilityRangeType.Invisible &&
                   base.CanUpdateElements();
        }

        /// <summary>
        /// Set when a provider arrives and cleared by UpdateElements, so a hidden item catches up
        /// on entering range.
        /// </summary>
        bool needsUpdate = false;

        protected override void UpdateElements()
        {
            needsUpdate = false;
            base.UpdateElements();
        }

        public virtual void OnVisibilityUpdated(VisibilityRangeType visibility)
        {
            // Only Invisible deactivates the object.
            ComponentExt.SetActive(this, visibility != VisibilityRangeType.Invisible);

            // Elements refresh only on entering range from Null or Invisible, and only if data is
            // stale; moves between Near and Visible do nothing.
            if (currentVisibilityState == (int) VisibilityRangeType.Null &&
                (visibility == VisibilityRangeType.Near || visibility == VisibilityRangeType.Visible) ||
                currentVisibilityState == (int) VisibilityRangeType.Invisible &&
                (visibility == VisibilityRangeType.Near || visibility == VisibilityRangeType.Visible))
            {
                if (needsUpdate || CheckProviderChanged(Provider))
                {
                    UpdateElements();
                }
            }

            currentVisibilityState = (int) visibility;
        }

        public virtual void OnRequested()
        {
        }

        public virtual void OnReturned()
        {
        }
    }
}
