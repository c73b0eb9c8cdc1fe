/*
 * Opens each popup in its own band of sorting orders above the previous one, optionally with a dim
 * sprite under it, and tears it down again. Open takes the next step of the shared static depth,
 * adds the dim, counts the popup and registers its delegates; Close and OnDie both lead into
 * Release, which undoes that once. The intro scales the popup up from zero, and OutroTween scales
 * it down before firing OnPreDestroy and destroying the GameObject. OnLateUpdate keeps the dim
 * matched to the screen while the popup is open.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Events;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Base of every popup: a modal container opened from Prefabs/Popups/&lt;TypeName&gt; by
    /// Node.OpenPopup, stacked over the scene, with an optional screen dim, intro and outro tweens.
    /// </summary>
    public class Popup : WidgetContainer
    {
        public delegate void OnPopupDelegate(Popup popup);

        [Serializable]
        public class TweenSettings
        {
            public float Duration = 0.3f;
        }

        /// <summary>
        /// Each open popup draws DEPTH_STEP sorting orders above the one opened before it.
        /// </summary>
        const int DEPTH_STEP = 100;
        /// <summary>
        /// Shared by all popups and only raised by Open, never lowered on close, until ResetDepth:
        /// the third Open after a reset gets 300.
        /// </summary>
        static int depth;
        /// <summary>
        /// Counts open popups that answer ShouldAddToPopupCount; the counted flag keeps each one
        /// from adding or removing itself twice.
        /// </summary>
        protected static int popusVisibleCount;

        [Header("Popup")]
        public bool Closable = true;
        public bool applyDim = true;
        public bool UnloadAssetsOnClose = true;
        [Tooltip("A popup that is not stackable closes the closable popups open under it")]
        public bool isStackable = true;
        public TweenSettings outroAnimation = new TweenSettings();

        [HideInInspector]
        public string Tag;

        public OnPopupDelegate OnOpen;
        public OnPopupDelegate OnIntroFinished;
        public OnPopupDelegate OnClosed;
        public OnPopupDelegate OnPreDestroy;

        public bool IsClosing { get; private set; }
        public GameObject Dim { get; private set; }

        protected int popupZ;
        protected Vector2 ScreenSize;

        bool counted;
        /// <summary>
        /// Starts true so Release does nothing and OnLateUpdate skips resizing until Open has run.
        /// </summary>
        bool released = true;

        public static List<UnityEngine.Object> FindPopups<T>() where T : Popup
        {
            return new List<UnityEngine.Object>(FindObjectsOfType(typeof(T)));
        }

        /// <summary>
        /// Called once a scene change has removed the popups, so the stacking starts again.
        /// </summary>
        public static void ResetDepth()
        {
            depth = 0;
        }

        public virtual void PreInit()
        {
        }

        /// <summary>
        /// True when the popup runs PreInit itself instead of the loader.
        /// </summary>
        public virtual bool DelayedPreInit()
        {
            return false;
        }

        public virtual void Open()
        {
            IsClosing = false;
            released = false;
            if (!isStackable)
            {
                // Closes every other closable popup found in the scene, not only those below it in
                // depth.
                foreach (UnityEngine.Object other in FindPopups<Popup>())
                {
                    Popup popup = (Popup)other;
                    if (popup != this && popup.Closable)
                    {
                        popup.Close();
                    }
                }
            }
            // Depth rises before popupZ is read, so the first popup after a reset sits at 100 and
            // its dim at 99.
            depth += DEPTH_STEP;
            popupZ = depth;
            defaultZ = popupZ;

            if (applyDim)
            {
                AddDim();
            }
            // Records ScreenSize, which OnLateUpdate compares against, and sizes the dim just
            // added.
            OnScreenSizeChanged();
            EnableInput(true);

            if (ShouldAddToPopupCount() && !counted)
            {
                counted = true;
                popusVisibleCount++;
            }
            RegisterDelegates();
            PersistentEventManager<GlobalEventManager>.TriggerEvent(new PopupOpenedEvent(this));

            if (OnOpen != null)
            {
                OnOpen(this);
            }
        }

        public virtual void Close()
        {
            // A second Close returns here, so OnClosed fires once until Open clears IsClosing
            // again.
            if (IsClosing)
            {
                return;
            }
            IsClosing = true;
            Release();

            if (OnClosed != null)
            {
                OnClosed(this);
            }
        }

        /// <summary>
        /// Undoes Open at most once: reached from Close and from OnDie, so a popup destroyed
        /// without Close still leaves the count, drops its delegates and dim and sends
        /// PopupClosedEvent.
        /// </summary>
        void Release()
        {
            if (released)
            {
                return;
            }
            released = true;
            EnableInput(false);
            UnregisterDelegates();
            if (counted)
            {
                counted = false;
                popusVisibleCount--;
            }
            Utils.Destroy(Dim);
            Dim = null;
            PersistentEventManager<GlobalEventManager>.TriggerEvent(new PopupClosedEvent(this));
        }

        protected override void OnDie()
        {
            base.OnDie();
            Release();
            if (UnloadAssetsOnClose)
            {
                Scene.UnloadUnusedAssets();
            }
        }

        protected virtual void RegisterDelegates()
        {
        }

        protected virtual void UnregisterDelegates()
        {
        }

        public override int GetContainerSortingOrder()
        {
            return popupZ;
        }

        public override bool OnBackButtonPressed()
        {
            // Not handled while closing or not taking input; otherwise the press is consumed even
            // when the popup is not closable.
            if (IsClosing || !EatInput)
            {
                return false;
            }
            if (Closable)
            {
                Close();
            }
            return true;
        }

        #region Tweens
        public virtual void IntroTween()
        {
            NodeAction intro = GetIntoTween();
            // With no intro, or when RunAction refuses it, the finish runs at once so
            // OnIntroFinished still fires.
            if (intro == null || !RunAction(intro.OnFinish(a => IntroTweenFinished())))
            {
                IntroTweenFinished();
            }
        }

        protected virtual void IntroTweenFinished()
        {
            if (OnIntroFinished != null)
            {
                OnIntroFinished(this);
            }
        }

        /// <summary>
        /// Runs the outro, then OnPreDestroy, then destroys the popup.
        /// </summary>
        public virtual void OutroTween()
        {
            NodeAction outro = GetOutroTween();
            Action destroy = () =>
            {
                if (OnPreDestroy != null)
                {
                    OnPreDestroy(this);
                }
                Utils.Destroy(gameObject);
            };
            // Destroy runs after the outro in a sequence, or directly if there is none or it can't
            // run.
            if (outro == null || !RunAction(NodeActionSequence.Create(outro, NodeActionInvoke.Create(destroy))))
            {
                destroy();
            }
        }

        protected virtual NodeAction GetIntoTween()
        {
            // The popup starts at zero scale and grows to DefaultScale.x over 0.4 seconds.
            transform.localScale = Vector3.zero;
            return NodeActionScaleTo.Create(0.4f, DefaultScale.x, false).SetInterpolator(Interpolator.Elastic2OutInst);
        }

        protected virtual NodeAction GetOutroTween()
        {
            return NodeActionScaleTo.Create(outroAnimation.Duration, 0f, false).SetInterpolator(Interpolator.BackInInst);
        }
        #endregion

        #region Dim
        /// <summary>
        /// A dark screen-sized sprite drawn just below the popup; OnScreenSizeChanged sizes it.
        /// </summary>
        protected virtual void AddDim()
        {
            if (Dim != null)
            {
                return;
            }
            // Near-black at alpha 153/255, about 60% opacity.
            Color32 color = new Color(0x0A / 255f, 0x0A / 255f, 0x0A / 255f, 153f / 255f);
            var texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, color);
            texture.Apply();

            Dim = new GameObject("DimFade");
            // A sibling of the popup, not a child, so the popup's scale tweens don't shrink the
            // dim.
            Dim.transform.parent = transform.parent;
            var spriteRenderer = Dim.AddComponent<SpriteRenderer>();
            // One pixel at one pixel per unit makes a one-unit sprite, so the localScale set in
            // OnScreenSizeChanged is its size.
            spriteRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
            Renderer popupRenderer = GetComponentInChildren<Renderer>();
            if (popupRenderer != null)
            {
                spriteRenderer.sortingLayerName = popupRenderer.sortingLayerName;
            }
            // One order below the popup and above earlier ones: with popups at 100 and 200, the
            // second dim at 199 covers the first.
            spriteRenderer.sortingOrder = popupZ - 1;
        }

        protected virtual void OnScreenSizeChanged()
        {
            Rect screen = ScreenUtils.GetScreenRect();
            ScreenSize = new Vector2(screen.width, screen.height);
            if (Dim != null)
            {
                // A 16 unit margin keeps the screen edges covered.
                Dim.transform.position = new Vector3(0, 0, -1);
                // A 1024x768 screen gives a 1040x784 dim centred at the origin.
                Dim.transform.localScale = new Vector3(ScreenSize.x + 16, ScreenSize.y + 16, 1);
            }
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();
            if (released)
            {
                return;
            }
            Rect screen = ScreenUtils.GetScreenRect();
            // Resizes only when width or height moved by more than 0.001.
            if (Mathf.Abs(screen.width - ScreenSize.x) > 0.001f || Mathf.Abs(screen.height - ScreenSize.y) > 0.001f)
            {
                OnScreenSizeChanged();
            }
        }
        #endregion

        public virtual bool ShouldAddToPopupCount()
        {
            return true;
        }

        public virtual bool AffectsMiniGame()
        {
            return true;
        }

        public virtual bool SendsUIEvents()
        {
            return true;
        }
    }
}
