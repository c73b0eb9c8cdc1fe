/*
 * Downloads an image by resource name through the game's DownloadController and shows it as a
 * SpriteRenderer child at the origin of this object's tk2d sprite, optionally hiding that sprite,
 * with an optional spinner while loading. SetSprite and its fallback and locale variants all go
 * through SetSpriteInternal, which records Resource, bumps a request counter and starts the
 * download. The result is applied by SetSpriteCompleted only if no later request and no Clear has
 * bumped the counter since. Clear detaches or destroys the renderer, drops the texture and forgets
 * Resource, so the same name can load again. The cache-cleared event and reactivation after a
 * release both re-run SetSpriteInternal this way.
 */
using UnityEngine;
using System;
using TaldaRio.Extensions;
using TaldaRio.Events;

namespace TaldaRio
{
    public class RemoteSprite : Node
    {
        [Header("Remote Sprite")]
        public bool HideOriginalSprite = true;
        public bool ScaleToFit = false;
        [UI.EnumFlags("Download Type")]
        public DownloadController.FileType DownloadPriority = DownloadController.FileType.texture;
        public DownloadController.CacheType CacheType = DownloadController.CacheType.ExpireTime;
        public object Cachevalue = 3600;
        public bool UniformScale = true;
        /// <summary>
        /// Set only when a download completes and its texture differs from the one already held;
        /// Clear and the inactive release both set it back to null.
        /// </summary>
        public SharedPointer<SharedObjectPointee<Texture>> RemoteTexture
        {
            get;
            private set;
        }
        public string Resource
        {
            get;
            private set;
        }

        // used to return the correct completion texture (muliple calls to set the texture)
        private uint nounce = 0;
        /// <summary>
        /// -1 means SetOpacity was never called, so a completed download leaves the renderer's
        /// color untouched; otherwise this holds a value from 0 to 1.
        /// </summary>
        private float RemoteRendererOpacity = -1.0f;
        private bool AlreadyDead = false;

        //Leave empty to spawn one
        [Tooltip("If null we will spawn a renderer, if not we will reuse this one.")]
        public Renderer RemoteRenderer;

        private tk2dBaseSprite originalSprite;

        /// <summary>
        /// Looked up lazily and cached. It stays null when there is no tk2dBaseSprite, which
        /// ConditionalHideOriginal and Clear check for before using it.
        /// </summary>
        public tk2dBaseSprite OriginalSprite
        {
            get { 
                if (originalSprite == null) {
                    originalSprite = GetComponent<tk2dBaseSprite>();
                }
                return originalSprite;
            }
        }

        // spinner
        private Spinner spinner;
        public ProjectSettings.SpinnerType Spinner;
        public float SpinnerScale = 1;
        /// <summary>
        /// null means the texture was never released for inactivity; false means a release is
        /// queued or the sprite was reloaded; true means the texture was dropped while inactive and
        /// must be downloaded again on enable.
        /// </summary>
        private bool? tornOff = null;

        protected override void OnAwake()
        {
            base.OnAwake();

            // The spinner is only looked up or created in play mode.
            if (Application.isPlaying) {

                // create the spinner
                if(this.Spinner != ProjectSettings.SpinnerType.None)
                {
                    // An existing child named "Spinner" is reused; otherwise the configured
                    // spinner prefab is cloned under this transform at the origin.
                    spinner = GetChildWidget<Spinner>("Spinner");

                    if(spinner == null)
                    {
                        var spinnerClone = GameObject.Instantiate(ProjectSettings.GetSpinner(this.Spinner)) as GameObject;
                        spinnerClone.name = "Spinner";
                        spinnerClone.transform.parent = this.transform;
                        spinnerClone.transform.localScale = Vector3.one * SpinnerScale;
                        spinnerClone.transform.localPosition = Vector3.zero;
                        spinner = spinnerClone.GetComponent<Spinner>();
                        spinnerClone.SetSortingLayerRecursively(this.GetSortingLayer());
                        // One sorting order above this object, so the spinner draws over the
                        // sprite.
                        spinnerClone.SetSortingOrderRecursively(this.GetSortingOrder() + 1);
                    }
                }

                if(spinner != null)
                {
                    // The spinner stays stopped and hidden until a download starts.
                    spinner.Stop();
                    spinner.SetActive(false);
                }

            }

        }

        protected override void OnStart()
        {
            base.OnStart();
            // be notified when downloads are cleared. 
            PersistentEventManager<GlobalEventManager>.AddListener<OnDownloadCacheCleared>(RefreshSprite);
        }

        // reset the the currently displayed sprite
        private void RefreshSprite(OnDownloadCacheCleared evt)
        {
            // Cache events name files by the SHA1 of the resource name. Resource is cleared first
            // so that SetSpriteInternal's same-resource shortcut does not skip the reload.
            if (Resource != null && evt.FileName.Equals(Resource.GenerateSHA1() ) ) {
                var res = Resource;
                Resource = null;
                SetSpriteInternal(res);
            }
        }

        /// <summary>
        /// Returns null when the texture is not a Texture2D or when building the renderer throws;
        /// SetSpriteCompleted treats null as a failed download. Passing RemoteRenderer lets the
        /// helper reuse the current renderer.
        /// </summary>
        protected virtual Renderer SwitchRemoteSprite(Texture texture)
        {
            try
            {
                var newTexture = texture as Texture2D;

                if (newTexture == null)
                {
                    return null;
                }

                var renderer = RenderUtils.CreateSpriteFromTexture<SpriteRenderer>(newTexture, RemoteRenderer);
                renderer.transform.parent = this.transform;
                renderer.transform.localPosition = Vector3.zero;
                renderer.transform.localRotation = Quaternion.Euler(0, 0, 0);
                return renderer;
            }
            catch (Exception e)
            {
                PSLog.F(CommonLogCategories.UI, true, e)(PSLog.Format("Failed to apply texture to remote sprite, returning null instead."));
                return null;
            }
        }

        protected virtual void DownloadSprite(string remoteResource, Action<bool, Texture> onFinished)
        {
            var downloader = GameController.GetInstance().DownloadController;

            downloader.DownloadImage(remoteResource, this.CacheType, this.Cachevalue, delegate(bool success, Texture2D texture) {

                // A reported success with a null texture also counts as a failure, so onFinished
                // gets true only together with a real texture.
                if (success && texture != null) {
                    onFinished(true, texture);
                } else {
                    PSLog.W(CommonLogCategories.Core, true)(PSLog.Format("Failed to download remote sprite: {0}", remoteResource));
                    onFinished(false, null);
                }

            }, false, this.DownloadPriority);
        }

        // Sets and automatically download and apply the texture in remoteResource.
        public virtual void SetSprite(string remoteResource, Action<bool> onFinished = null)
        {
            SetSpriteInternal(remoteResource, onFinished);
        }

        protected virtual void SetSpriteInternal(string remoteResource, Action<bool> onFinished = null)
        {
            // An empty name fails at once, with no download and no spinner.
            if (string.IsNullOrEmpty(remoteResource))
            {
                if (onFinished != null) {
                    onFinished(false);
                }
                return;
            }

            // The same name, compared case-insensitively, reports success at once without starting
            // a download, even if the first request for it has not finished yet.
            if (!string.IsNullOrEmpty(Resource) && Resource.EqualsIgnoreCase(remoteResource))
            {
                if (onFinished != null) {
                    onFinished(true);
                }
                return;
            }

            // Each request takes a new counter value and captures it. Resource is set before the
            // download, so a repeat call for the same name hits the shortcut above.
            nounce++;
            var localNounce = nounce;
            Resource = remoteResource;

            if(this.spinner != null)
            {
                this.spinner.SetActive(true);
                this.spinner.Play();
            }

            DownloadSprite(remoteResource, delegate(bool success, Texture texture) {

                // A later request or a Clear has changed the counter, so this result is dropped
                // and this request's onFinished never runs.
                if (nounce != localNounce) {
                    return;
                }

                SetSpriteCompleted(success, texture, onFinished);

            });
        }

        // A helper method that allows to set a fallback in the event that the remote resource was failed to be downloaded
        public void SetSpriteFallback(string remoteResource, string fallbackResource, Action<bool> onFinished = null)
        {
            // A failed primary load triggers the fallback, and onFinished gets the fallback's
            // result. A dropped primary request never calls back, so its fallback is never tried
            // either.
            this.SetSprite(remoteResource, delegate(bool success) {
                if (success && onFinished != null) {
                    onFinished(true);
                } else if (!success) {
                    SetSprite(fallbackResource, delegate(bool successFallback) {
                        if (onFinished != null) {
                            onFinished(successFallback);
                        }
                    });
                }
            });
        }

        public static string GenerateLocaleResource(string remoteResource, string localeCode)
        {
            // For example ("banner", "de") gives "banner/de".
            return string.Format("{0}/{1}", remoteResource, localeCode);
        }
            
        public void SetSpriteLocale(string remoteResource, string localeCode = null, Action<bool> onFinished = null)
        {
            // A null localeCode uses the current locale; the fallback locale is tried if that
            // image fails.
            SetSpriteFallback(
                GenerateLocaleResource(remoteResource, localeCode ?? Locales.Instance.LocaleCode), 
                GenerateLocaleResource(remoteResource, LocaleCodes.GetFallbackLocaleCode()), onFinished);
        }

        protected virtual void SetSpriteCompleted(bool success, Texture texture, Action<bool> onFinished = null)
        {
            // shut down the spinner
            if(this.spinner != null)
            {
                // The spinner is stopped on every outcome, including after death.
                this.spinner.Stop();
                this.spinner.SetActive(false);
            }
            
            // After OnDie, no renderer is created or changed and the caller just gets false.
            if (AlreadyDead)
            {
                if (onFinished != null) {
                    onFinished(false);
                }
                return;
            }

            // create the remote texture 
            if (success)
            {
                // cleanup previous
                if(RemoteTexture.IsValid() == false || RemoteTexture.Pointee.Data != texture)
                {
                    // A new shared pointer is made only when none is valid or the texture differs.
                    RemoteTexture = SharedPointer<SharedObjectPointee<Texture>>.MakeShareable(new SharedObjectPointee<Texture>(texture));
                }

                var newRenderer = SwitchRemoteSprite(texture);
                RemoteRenderer = newRenderer;

                if (RemoteRenderer != null)
                {
                    // cache in a local variable to avoid continous fetching of component
                    var stencilContent = this.GetComponent<UI.Shaders.StencilContent>();

                    // support for stencil masked sprites
                    if (stencilContent)
                    {
                        var clonedStencilContent = RemoteRenderer.GetOrAddComponent<UI.Shaders.StencilContent>();
                        clonedStencilContent.GetComponent<CustomShader>().Shader = stencilContent.Shader;
                        clonedStencilContent.StencilValue = stencilContent.StencilValue;
                        clonedStencilContent.UpdateCustomParams();
                    }

                    // Scaling compares the original sprite's bounds size with the texture's pixel
                    // size. With bounds 200x100 and a 400x400 texture, the per-axis scale is (0.5,
                    // 0.25). UniformScale with ScaleToFit takes the smaller value, 0.25, so the
                    // image fits inside. UniformScale alone takes 0.5, so it covers. ScaleToFit
                    // alone keeps (0.5, 0.25) and stretches. With neither, the scale stays at 1.
                    var size = OriginalSprite.GetBounds().size;

                    // stretch the remote to fit the original
                    var localScale = Vector2.one;
                    if (UniformScale || ScaleToFit)
                    {
                        var remoteSize = new Vector2(texture.width, texture.height);
                        localScale = new Vector2(size.x / remoteSize.x, size.y / remoteSize.y);
                        if (UniformScale)
                        {
                            var uniformScale = ScaleToFit ? Mathf.Min(localScale.x, localScale.y) : Mathf.Max(localScale.x, localScale.y);
                            localScale = new Vector2(uniformScale, uniformScale);
                        }
                    }
                   
                    RemoteRenderer.transform.localScale = localScale;
                    // The renderer uses the same sorting layer and order as this object.
                    RemoteRenderer.sortingLayerName = this.gameObject.GetSortingLayer();
                    RemoteRenderer.sortingOrder = this.gameObject.GetSortingOrder();
                    RemoteRenderer.SetVisible(true);
                    var remoteSpriteRenderer = RemoteRenderer.GetComponent<SpriteRenderer>();

                    // A stored opacity is applied only here, on completion; calling SetOpacity
                    // later does not touch a renderer that already exists.
                    if (remoteSpriteRenderer && RemoteRendererOpacity >= 0.0f)
                    {
                        remoteSpriteRenderer.color = Utils.ColorWithAlpha(remoteSpriteRenderer.color, RemoteRendererOpacity);
                    }

                    // The callback runs before the original sprite is hidden.
                    if (onFinished != null) {
                        onFinished(true);
                    }

                    ConditionalHideOriginal();
                }
                else
                {
                    Debug.LogWarning(":RemoteSprite: Failed to download sprite. Not a valid texture");
                    // Clear also forgets Resource, so a later request for the same name downloads
                    // again instead of hitting the shortcut.
                    Clear();
                    if (onFinished != null) {
                        onFinished(false);
                    }
                }
            }
            else
            {            
                Clear();
                if (onFinished != null) {
                    onFinished(false);
                }
            }
        }

        public void ScaleToSize(Vector2 newSize)
        {
            // Each axis divides the target size by the matching component of boundsData[1], or
            // uses 0 when that component is not positive. Target (100, 50) with (50, 0) gives
            // scale (2, 0).
            OriginalSprite.scale = new Vector2(
                (OriginalSprite.CurrentSprite.boundsData[1].x > 0) ? newSize.x / OriginalSprite.CurrentSprite.boundsData[1].x : 0,
                (OriginalSprite.CurrentSprite.boundsData[1].y > 0) ? newSize.y / OriginalSprite.CurrentSprite.boundsData[1].y : 0
            );
        }

        protected override void OnDie()
        {
            base.OnDie();
            // The renderer is destroyed, not just hidden, and the counter bump drops any download
            // still pending.
            Clear(true);
            // Set after Clear, so downloads started later see it and apply nothing to the
            // destroyed renderer.
            AlreadyDead = true;
            // This removes the listener added in OnStart.
            PersistentEventManager<GlobalEventManager>.RemoveListener<OnDownloadCacheCleared>(RefreshSprite);
        }

        // Hides the original sprite if requested
        protected void ConditionalHideOriginal()
        {
            if (HideOriginalSprite && OriginalSprite != null) {
                OriginalSprite.SetVisible(false);
            }
        }

        // Clears the RemoteTexture and hides the RemoteRenderer
        public virtual void Clear(bool destroyRenderer = false, bool unloadResources = false)
        {
            // a download still pending now finds a different nonce and is ignored
            nounce++;
            if(this.spinner != null)
            {
                this.spinner.Stop();
                this.spinner.SetActive(false);
            }
            if (RemoteRenderer != null)
            {
                // Destroying clears the reference, so the next completion spawns a new renderer.
                // Otherwise the renderer only loses its texture and is hidden, and the next
                // download reuses it.
                if (destroyRenderer) {
                    Utils.Destroy(RemoteRenderer.gameObject);
                    RemoteRenderer = null;
                  } else {
                    RemoteRenderer.material.mainTexture = null;
                    RemoteRenderer.SetVisible(false);
                }
            }
            RemoteTexture = null;
            // unload the texture
            if (unloadResources) {
                // Only requested unloads run UnloadUnusedAssets, since it scans the whole scene.
                Scene.UnloadUnusedAssets();
            }
            if (HideOriginalSprite && OriginalSprite != null)
            {
                OriginalSprite.SetVisible(true);
            }
            // Forgetting Resource lets the same name be requested and downloaded again.
            Resource = null;
        }

        public void ClearNounce()
        {
            // After a reset, the next request takes counter value 1 again, so a still-pending
            // download that captured 1 would pass the check.
            nounce = 0;
        }

        public override void SetOpacity(float opacity)
        {
            base.SetOpacity(opacity);
            // Values outside 0..1 are clamped, so 1.4 is stored as 1. The value takes effect at
            // the next completed download.
            RemoteRendererOpacity = Mathf.Clamp01(opacity);
        }

        protected override void OnActiveChanged(bool bEnable)
        {
            base.OnActiveChanged(bEnable);

            // Release and reload happen only while a resource is set. A release keeps Resource, so
            // reactivation knows what to fetch again.
            if (Resource.IsValid())
            {
                // The texture was released while inactive, so Resource is cleared to get past the
                // shortcut and the download runs again.
                if (bEnable && tornOff != null && tornOff.Value == true)
                {
                    tornOff = false;
                    var currentResource = Resource;
                    Resource = null;
                    SetSpriteInternal(currentResource);
                }
                else if (bEnable == false)
                {
                    if (tornOff == null || tornOff.Value == false)
                    {
                        tornOff = false;

                        // The release is delayed by 1.0 on the main thread, so a brief
                        // deactivation keeps the texture.
                        Jobs.TaskRunner.QueueOnMainThread(delegate
                        {
                            // This checks again, when the delay has passed, that the object still
                            // exists, is still inactive and has not already been released.
                            if (this.ValidGameObject() && IsActiveInHierarchy == false && tornOff.Value == false)
                            {
                                try
                                {
                                    tornOff = true;
                                    if (RemoteRenderer != null)
                                    {
                                        RemoteRenderer.material.mainTexture = null;
                                        RemoteRenderer.SetVisible(false);
                                    }
                                    RemoteTexture = null;
                                }
                                catch
                                {
                                }
                            }
                        }, 1.0f);
                    }
                }
            }
        }
    }
}
