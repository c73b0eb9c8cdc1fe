/*
 * Keeps a list of item views under a Content transform in step with a list data provider. The
 * views are built from a template prefab that is loaded asynchronously. Provider changes only
 * raise a pending flag. The rebuild itself runs in a later LateUpdate, once the template has
 * loaded and data is set, so several changes in one frame cause one rebuild. A rebuild reuses
 * existing views, spawns or destroys views to match the count, refreshes the header, lays out the
 * content grid and then raises OnLayoutFinished.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TaldaRio.UI
{
    public class NotificationSection<TData, TComponent> : UIWidget, UITypes.IDataBinding where TData : UITypes.IListDataProvider where TComponent : Component, UITypes.IDataBinding
    {
        /// <summary>
        /// Prefab copied for each item. It stays null until the asynchronous load started in
        /// InitializeElementTemplate completes, which is what IsReady checks.
        /// </summary>
        protected GameObject template;

        public bool IsReady { get => template != null; }

        protected List<TComponent> notificationViews = new List<TComponent>();

        private bool pendingRefresh;

        public TData Data { get; private set; }

        public Transform Header { get; private set; }

        public GridLayout HeaderGridLayout { get; private set; }

        /// <summary>
        /// Counts LateUpdates before the header grid is laid out. OnAwake sets it to 2, so the
        /// header layout runs on the second LateUpdate and not again once the counter reaches zero.
        /// </summary>
        private int headerLayoutCounter;

        public Transform Content { get; private set; }

        public GridLayout ContentGridLayout { get; private set; }

        public Action<NotificationSection<TData, TComponent>> OnLayoutFinished;


        protected override void OnAwake()
        {
            base.OnAwake();

            InitializeElementTemplate();
            CacheUiElements();
            UpdateHeader();

            headerLayoutCounter = 2;

            GameController.RegisterUpdateCallback(this);
        }

        public virtual void InitializeElementTemplate()
        {
            if (!IsReady)
            {
                GameController.Instance.StartCoroutine(UIWidgetManager.Instance.LoadTemplate(typeof(TComponent), OnTemplateInitialized));
            }

        }

        protected virtual void OnTemplateInitialized(GameObject template)
        {
            this.template = template;
            // The loader may hand back null; IsReady then stays false and pending refreshes never
            // run.
            if (IsReady)
            {
                PSLog.D(CommonLogCategories.UI)(PSLog.Format("NotificationSection initialized!"));
            }
            else
            {
                PSLog.E(CommonLogCategories.UI)(PSLog.Format("Failed to initialize element template for NotificationSection. Check log for details!"));
            }

        }

        protected override void CacheUiElements()
        {
            base.CacheUiElements();
            Header = GetChildTransform("Header");
            HeaderGridLayout = Header.GetComponent<GridLayout>();
            HeaderGridLayout.RowOrientation = GridLayout.Orientation.Vertical;

            Content = GetChildTransform("Content");
            ContentGridLayout = Content.GetComponent<GridLayout>();
            ContentGridLayout.RowOrientation = GridLayout.Orientation.Horizontal;
        }

        protected virtual void RefreshList()
        {
            if (Data == null)
            {
                return;
            }

            // i is declared outside the loop because the removal pass below starts from the final
            // data count. Example: with 5 views and 3 items, views 0 to 2 get new data, then
            // indices 4 and 3 are removed and destroyed.
            var i = 0;
            for (; i < Data.Count(); i++)
            {
                if (i < notificationViews.Count)
                {
                    TComponent notificationView = notificationViews[i];
                    notificationView.SetData(Data.Get(i));
                }
                else
                {
                    notificationViews.Add(SpawnNewItem(Data.Get(i)));
                }
            }

            for (var j = notificationViews.Count - 1; j >= i; j--)
            {
                TComponent notificationView = notificationViews[j];
                notificationViews.RemoveAt(j);
                Utils.Destroy(notificationView.gameObject);
            }
        }

        protected virtual void UpdateHeader()
        {
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            if (headerLayoutCounter > 0)
            {
                if (--headerLayoutCounter == 0)
                {
                    HeaderGridLayout.Layout();
                }
            }

            // The flag is cleared only when the refresh actually runs, so a request made before
            // the template loads is kept and served later.
            if (pendingRefresh && IsReady && Data != null)
            {
                pendingRefresh = false;

                RefreshList();
                UpdateHeader();
                ContentGridLayout.Layout();

                if (OnLayoutFinished != null)
                {
                    OnLayoutFinished(this);
                }
            }
        }

        protected virtual TComponent SpawnNewItem(UITypes.IDataProvider data)
        {
            GameObject tempObj = Instantiate(template);
            TransformExt.AppendChild(Content, tempObj, true);

            TComponent item = PostSpawn(tempObj.GetComponent<TComponent>());
            // The result of SetData is cast with as, so this returns null if SetData returns an
            // object that is not a TComponent.
            return item.SetData(data) as TComponent;
        }

        protected virtual TComponent PostSpawn(TComponent item) 
        {
            return item;
        }

        protected override void UpdateProvider(UITypes.IDataProvider provider)
        {
            base.UpdateProvider(provider);
            // Casting through object allows the generic conversion; a provider that is not a TData
            // throws InvalidCastException here.
            Data = (TData)(object)Provider;
            pendingRefresh = true;
        }

        public override void Updated()
        {
            base.Updated();

            pendingRefresh = true;
        }
    }
}
