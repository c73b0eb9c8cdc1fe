/*
 * Shows a native web view inside a popup and hides it whenever another popup opens on top, because
 * the web view draws over the game UI. The covering list tracks which popups hide it:
 * ConfigurePopupSettings adds this popup, and IntroTween clears the list. Visibility changes from
 * popup events, load completion and app pause all go through ChangeVisibility. Static events on
 * Node and GameController are detached before destruction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class PopupWebview : Popup
    {
        protected Transform boundsBox;
        public WidgetWebview widgetWebview { get; protected set; }
        const CommonLogCategories LOG_CATEGORY = CommonLogCategories.WebView;
        const CommonLogCategories LOG_CATEGORY_VERBOSE = CommonLogCategories.WebViewVerbose;

        Button buttonClose;

        readonly List<Popup> covering = new List<Popup>();

        public string CurrentUrl
        {
            get { return widgetWebview.CurrentUrl; }
            set { widgetWebview.LoadUrl(value); }
        }

        /// <summary>
        /// If there is no current scene, nothing opens and init is never called.
        /// </summary>
        public static void OpenWebview<T>(Action<T> init) where T : PopupWebview
        {
            Scene currentScene = GameController.GetCurrentScene();
            if (currentScene)
                currentScene.OpenPopup<T>(p => init.SafeInvoke(p));
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            SetupWebView();
        }

        protected virtual void SetupWebView()
        {
            // The handlers are removed before being added so they cannot be subscribed twice.
            // OnPreDestroy detaches these class-level events so a destroyed popup receives none.
            Node.OnPopupVisibilityChanged -= OnPopupNewVisibilityChanged;
            Node.OnPopupVisibilityChanged += OnPopupNewVisibilityChanged;

            GameController.OnTravelStart -= OnTravelStart;
            GameController.OnTravelStart += OnTravelStart;
            OnPreDestroy += _ =>
            {
                GameController.OnTravelStart -= OnTravelStart;
                Node.OnPopupVisibilityChanged -= OnPopupNewVisibilityChanged;
            };

            buttonClose = GetChildButton("ButtonClose");
        }

        public void Init(string url, 
                         Transform box          = null, 
                         bool transparent       = false,
                         bool showDim           = true,
                         bool showCloseButton   = true,
                         OnPopupDelegate onClosed = null,
                         bool initialVisibility = true)
        {
            PSLog.L(LOG_CATEGORY)(PSLog.Format(":PopupWebview Init:"));
            PSLog.L(LOG_CATEGORY_VERBOSE)(PSLog.Format(LOG_CATEGORY_VERBOSE, "Init params: [{0},{1},{2},{3}]", url, box ? box.name : "null", showDim, showCloseButton));

            this.boundsBox = box;

            // Input is swallowed only when both the dim and the close button are shown.
            ConfigurePopupSettings(showDim, showCloseButton, showDim && showCloseButton, onClosed);
            ConfigureWidgetWebview(box, transparent);

            widgetWebview.ShowSpinnerWhenLoading = true;

            ChangeVisibility(initialVisibility);
            // Visibility is set before loading. Because AutoShowWhenLoadComplete is false,
            // OnWebViewLoadComplete makes the final decision.
            widgetWebview.LoadUrl(url);
        }

        protected virtual void ConfigurePopupSettings(bool showDim, bool showCloseButton, bool eatInput, OnPopupDelegate onClosed)
        {
            this.applyDim = showDim;
            OnClosed += onClosed;
            EatInput = eatInput;

            covering.Add(this);

            buttonClose.Map(b =>
            {
                b.SetActive(showCloseButton);

                b.OnTouched = delegate { CleanUpAndClose(); };
            });
        }

        protected override void OnScreenSizeChanged()
        {
            base.OnScreenSizeChanged();

            tk2dBaseSprite baseSprite = buttonClose.GetComponent<tk2dBaseSprite>();
            Bounds b = baseSprite.GetMaxBounds();
            // This puts the close button in the top-right corner, inset by half its sprite size. A
            // 1024-wide screen with an extent of 32 gives x = 480.
            buttonClose.transform.position = new Vector3(ScreenSize.x / 2 - b.extents.x, ScreenSize.y / 2 - b.extents.y, 0);
        }

        protected virtual void ConfigureWidgetWebview(Transform box = null, bool transparent = false, bool forceFullScreen = false)
        {
            widgetWebview = this.GetChildWidget<WidgetWebview>("WidgetWebview");
            widgetWebview.Init(false, box, forceFullScreen);

            widgetWebview.Transparent = transparent;
            widgetWebview.BackButtonEnable = false;
            widgetWebview.ImmersiveMode = true;
            widgetWebview.UseWideViewport = true;
            widgetWebview.BouncesEnable = false;

            widgetWebview.BackButtonEnable = false;
            widgetWebview.AutoShowWhenLoadComplete = false;

            widgetWebview.OnWebViewLoadComplete += (WebViewSDK.IWebView _, bool success, string errorMessage) => OnWebViewLoadComplete(success, errorMessage);

            if (widgetWebview.BackButtonEnable)
                widgetWebview.OnWebViewShouldClose += _ =>
                {
                    CleanUpAndClose();
                    return true;
                };
        }

        void OnWebViewLoadComplete(bool success, string errorMessage)
        {
            PSLog.L(LOG_CATEGORY)(PSLog.Format(":PopupWebview OnWebViewLoadComplete: success: {0}, errorMessage: {1}", success, errorMessage));
            // The view is shown only after a successful load with no other popup in the covering
            // list. This popup's own entry is ignored.
            ChangeVisibility(success && !covering.Exists(p => p != this));
        }

        public override void IntroTween()
        {
            // Emptying the list is the whole intro: no animation plays, and this popup's own entry
            // from ConfigurePopupSettings is removed.
            covering.Clear();
        }

        public override void OutroTween()
        {
            // The pre-destroy handlers, including the unsubscription from SetupWebView, run before
            // the object is destroyed, and no outro animation plays.
            OnPreDestroy.Map(onPreDestroy => onPreDestroy(this));
            Utils.Destroy(gameObject);
        }

        protected virtual void OnTravelStart(string scene, string newScene)
        {
            PSLog.L(LOG_CATEGORY)(PSLog.Format(":PopupWebview OnTravelStart:"));
            CleanUpAndClose();
        }

        public override bool ShouldAddToPopupCount()
        {
            return true;
        }

        protected virtual void OnPopupNewVisibilityChanged(Popup popup, bool visible)
        {
            PSLog.L(LOG_CATEGORY)(PSLog.Format(":PopupWebview OnPopupNewVisibilityChanged: popup: {0}, visible: {1}", popup, visible));

            // PopupWelcome is never treated as covering the web view.
            if (popup == this || popup.GetType() == typeof(PopupWelcome))
                return;

            // The view is hidden only when the added popup becomes the first entry. While this
            // popup's own entry is still listed, before IntroTween, a new popup does not hide it.
            // On removal, the view comes back only when the popup was tracked and the list is now
            // empty.
            if (visible && widgetWebview != null)
            {
                covering.Add(popup);
                if (covering.Count == 1)
                    ChangeVisibility(false);
            }
            else if (covering.Remove(popup) && covering.IsEmpty())
            {
                ChangeVisibility(true);
            }
        }

        public virtual void CleanUpAndClose()
        {
            // The web view widget is destroyed before Close runs.
            Utils.Destroy(widgetWebview);
            Close();
        }

        // the child widgetWebview is controlled by the parent node,
        // so widgetWebview.Visible has to be set to control the visibility of the WebView
        public virtual void ChangeVisibility(bool newVisibility)
        {
            PSLog.L(LOG_CATEGORY)(PSLog.Format(":PopupWebview: {0} ChangeVisibility changed: {1}", name, newVisibility));
            
            // ShouldAddToPopupCount returns true here, so this is just newVisibility. An override
            // returning false would also require popusVisibleCount < 1.
            bool visibility = ShouldAddToPopupCount() ? newVisibility : newVisibility && popusVisibleCount < 1;
            PSLog.L(LOG_CATEGORY)(PSLog.Format(":PopupWebview: ChangeVisibility decided visibility: {0}", visibility));


            // Showing waits for outroAnimation.Duration so a covering popup can finish its outro
            // first. Hiding happens at once.
            NodeActionSequence seq = NodeActionSequence.Create(
                NodeActionDelay.Create(visibility ? outroAnimation.Duration : 0f),
                NodeActionInvoke.Create(() => 
                {
                    if (Dim != null && applyDim)
                        Dim.transform.SetVisible(visibility);

                    EatInput = ShouldAddToPopupCount() && visibility;

                    this.SetVisible(visibility);
                    widgetWebview.Visible = visibility;
                }));

            // Any queued change is cancelled first, so the latest call wins. For example, a
            // delayed show is dropped when a hide follows.
            StopAllActions();
            RunAction(seq);
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format(":PopupWebview OnApplicationPause: {0}", pauseStatus));

            // On pause, the native view is hidden directly without the action sequence. On resume,
            // visibility is worked out again from the covering list.
            if (pauseStatus) widgetWebview.Visible = false;
            else ChangeVisibility(!covering.Exists(p => p != this));
        }
    }

}
