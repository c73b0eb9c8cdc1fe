/*
 * Keeps one view per item of a list data provider inside a scroll region. The view template loads
 * asynchronously on awake. Provider changes and Updated only set a flag, and LateUpdate rebuilds
 * the list once the template exists. A rebuild reuses views in order, spawns missing ones,
 * destroys extras, and then reports each view's visibility against the viewport.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.UI;
using static TaldaRio.Extensions.ComponentExt;
using static TaldaRio.Extensions.TransformExt;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
    public class ScrollList<TData, TComponent> : ScrollRegion
        where TData : IListDataProvider
        where TComponent : Component, IDataBinding, IListElementView
    {
        /// <summary>
        /// Loaded template for TComponent; it stays null until the load callback delivers one, and
        /// IsReady depends only on it.
        /// </summary>
        protected GameObject template;
        protected List<TComponent> listViews = new List<TComponent>();

        /// <summary>
        /// Padding per axis
        /// </summary>
        [Header("ScrollList")]
        [Tooltip("Padding per axis")]
        public Vector2 Padding = Vector2.zero;

        public bool IsReady => template != null;
        public TData Data { get; private set; }
        public int Count => Data == null ? 0 : Data.Count();

        protected override void OnAwake()
        {
            base.OnAwake();
            InitializeElementTemplate();
        }

        public virtual void InitializeElementTemplate()
        {
            // Skips loading when a template already exists; the coroutine runs on GameController's
            // instance, and OnTemplateInitialized receives the result.
            if (!IsReady)
            {
                GameController.Instance.StartCoroutine(
                    UIWidgetManager.Instance.LoadTemplate(
                        typeof(TComponent), OnTemplateInitialized, null, true));
            }
        }

        protected virtual void OnTemplateInitialized(GameObject template)
        {
            // A null result leaves IsReady false, so any pending refresh stays pending.
            this.template = template;
            if (IsReady)
                PSLog.D(CommonLogCategories.UI, true).Invoke(PSLog.Format("ScrollList initialized!"));
            else
                PSLog.E(CommonLogCategories.UI, true).Invoke(PSLog.Format("Failed to initialize element template for ScrollList. Check log for details!"));
        }

        /// <summary>
        /// Several changes within one frame collapse into a single RefreshList in LateUpdate.
        /// </summary>
        protected bool pendingRefresh;

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            // Waiting on IsReady keeps the flag set until the template arrives, so data assigned
            // before loading still gets built.
            if (pendingRefresh && IsReady)
            {
                pendingRefresh = false;
                RefreshList();
            }
        }

        protected void MarkDirty()
        {
            pendingRefresh = true;
        }

        protected virtual void RefreshList()
        {
            // Update existing items
            for (int i = 0; i < Data.Count(); i++)
            {
                // Views match data by index. With 3 items and 5 views, views 0 to 2 get the new
                // data, and views 4 then 3 are destroyed below. With 5 items and 3 views, items 3
                // and 4 get new views.
                if (i < listViews.Count)
                {
                    TComponent toUpdate = listViews[i];
                    toUpdate.SetData(Data.Get(i));
                }
                else
                {
                    listViews.Add(SpawnNewItem(Data.Get(i)));
                }
            }

            // Destroy remaining items
            for (int i = listViews.Count - 1; i >= Data.Count(); i--)
            {
                // Walking down from the end means RemoveAt never shifts an index still to be
                // visited.
                TComponent toDestroy = listViews[i];
                listViews.RemoveAt(i);
                Utils.Destroy(toDestroy.gameObject);
            }

            NotifyPositionChanged();
        }

        protected virtual void ClearList()
        {
            for (int i = listViews.Count - 1; i >= 0; i--)
            {
                TComponent toDestroy = listViews[i];
                listViews.RemoveAt(i);
                Utils.Destroy(toDestroy.gameObject);
            }
        }

        protected virtual TComponent SpawnNewItem(IDataProvider data)
        {
            GameObject go = Instantiate(template);
            TComponent view = go.GetComponent<TComponent>();
            view.SetData(data);

            // Appends under Content toward Vector2.up for vertical lists and toward (-1, 0)
            // otherwise, with Padding. The name then joins the type name and the new sibling
            // index.
            Content.AppendChildExt(go, Mode == Scroll.Vertical ? Vector2.up : Vector2.right * -1, Padding);
            go.name = $"{typeof(TComponent).Name}{go.transform.GetSiblingIndex()}";

            return PostSpawn(view);
        }

        protected virtual TComponent PostSpawn(TComponent item)
        {
            return item;
        }

        protected override void NotifyPositionChanged()
        {
            base.NotifyPositionChanged();

            for (int i = 0; i < listViews.Count; i++)
            {
                TComponent view = listViews[i];
                view.OnVisibilityUpdated(CalcVis(listViews[i]));
            }
        }

        protected virtual VisibilityRangeType CalcVis(TComponent item)
        {
            Bounds viewBounds = item.GetMaxBounds();
            // Compares the squared distance between the viewport and item centers, after
            // ClearAxis, with two squared limits: combined extents gives Visible, and viewport
            // extents plus the full item size plus 1.5 times Padding gives Near. Equality counts
            // as the nearer state, and anything farther is Invisible.
            float sqrMagnitude = ClearAxis(ViewBounds.center - viewBounds.center).sqrMagnitude;
            if (!(sqrMagnitude > ClearAxis(ViewBounds.extents + viewBounds.extents).sqrMagnitude))
            {
                return VisibilityRangeType.Visible;
            }

            if (!(sqrMagnitude > ClearAxis(ViewBounds.extents + viewBounds.size + ((Vector3) Padding * 1.5f)).sqrMagnitude))
            {
                return VisibilityRangeType.Near;
            }

            return VisibilityRangeType.Invisible;
        }

        protected override void UpdateProvider(IDataProvider provider)
        {
            base.UpdateProvider(provider);
            Data = (TData) Provider;
            pendingRefresh = true;
        }

        public override void Updated()
        {
            base.Updated();
            pendingRefresh = true;
        }
    }
}
