/*
 * Drives a persistent loading overlay made of a backdrop sprite from either a sprite collection or
 * a downloaded image, a random localized tip, and a progress bar with a label. SetLoadingScreen
 * chooses the backdrop source and colors from a style config and records which source is used.
 * Show reads that choice: it displays at once for a collection, or only after a successful
 * download otherwise. Hiding clears the downloaded image once the overlay is no longer showing,
 * and arriving in a non-game scene hides the overlay automatically.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class LoadingSreenManager : PersistentSingleton<LoadingSreenManager, ShowInHierarchyNoSpawn>
    {
        #region Properties
        public tk2dSprite SpriteLoadingScreen { get; private set; }
        public RemoteSprite RemoteSpriteLoadingScreen { get; private set; }
        public tk2dTextMesh LabelLoadingTips { get; private set; }
        public tk2dTextMesh LoadingProgressLabel { get; private set; }
        public ProgressBar LoadingProgress { get; private set; }
        /// <summary>
        /// Target state, set at the start of each show or hide before any animation finishes.
        /// </summary>
        public bool Showing {get; private set;}
        #endregion

        #region Fields
        /// <summary>
        /// Cache of tip texts. It is filled on first use and refilled on later calls while it stays
        /// empty.
        /// </summary>
        private List<string> LoadingTips;
        /// <summary>
        /// These stay null when a label has no CustomShader, and SetLoadingScreen then leaves that
        /// label's colors alone.
        /// </summary>
        CustomShader.CustomParam loadingTipFill;
        CustomShader.CustomParam loadingTipBackground;
        CustomShader.CustomParam progressLabelFill;
        CustomShader.CustomParam progressLabelBackground;
        private LoadingStyleConfig config;
        /// <summary>
        /// True once SetLoadingScreen has seen a collection name, even if loading that collection
        /// failed. Show uses it to skip the remote download.
        /// </summary>
        private bool usesCollection = false;
        #endregion

        /// <summary>
        /// Resolves the named child widgets and sets up the remote sprite for versioned caching
        /// without uniform scaling. It then moves the whole hierarchy to the Top sorting layer.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake ();

            SpriteLoadingScreen = node.GetChildSprite ("LoadingScreen");
            RemoteSpriteLoadingScreen = SpriteLoadingScreen.GetOrAddComponent<RemoteSprite>();
            RemoteSpriteLoadingScreen.UniformScale = false;
            RemoteSpriteLoadingScreen.CacheType = DownloadController.CacheType.Version;
            LabelLoadingTips = node.GetChildLabel ("LoadingTips");
            LoadingProgressLabel = node.GetChildLabel ("LoadingProgressLabel");
            var customShader = LabelLoadingTips.GetComponent<CustomShader>();
            if (customShader)
            {
                // The returned parameters are kept so that SetLoadingScreen can recolor them in
                // place; black and gray hold only until a style is applied.
                loadingTipFill = customShader.SetParam(new CustomShader.CustomParam("_fontColor", CustomShader.ParamType.Color, Color.black));
                loadingTipBackground = customShader.SetParam(new CustomShader.CustomParam("_secondColor", CustomShader.ParamType.Color, Color.gray));
            }
            customShader = LoadingProgressLabel.GetComponent<CustomShader>();
            if (customShader)
            {
                progressLabelFill = customShader.SetParam(new CustomShader.CustomParam("_fontColor", CustomShader.ParamType.Color, Color.black));
                progressLabelBackground = customShader.SetParam(new CustomShader.CustomParam("_secondColor", CustomShader.ParamType.Color, Color.gray));
            }
            LoadingProgress = node.GetChildWidget<ProgressBar> ("LoadingProgress");
            LoadingTips = new List<string>();
            gameObject.SetSortingLayerRecursively("Top");
        }

        protected override void OnStart()
        {
            base.OnStart ();
            LoadingProgress.SetProgress (0.0f);
            // Starts hidden with empty progress; the overlay appears only through Show.
            gameObject.SetActive (false);
        }

        protected override void OnTravelToSceneCompleted (string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted (prevScene, newScene);
            // Hides only when the overlay is active and the destination is not a game scene;
            // travel into a game keeps it visible.
            if (gameObject.IsActive() && !GameController.Instance.CurrentScene.IsGame)
            {
                //  if we show it during travel transition when we get away from the game screen, hide it
                Show (false);
            }
        }

        private void UpdateLoadingTips ()
        {
            if (LoadingTips == null || LoadingTips.Count == 0)
            {
                // Collects every localized string whose key matches the wildcard, ignoring case.
                LoadingTips = Locales.Instance.GetMatching (new Wildcard ("LoadingScreen.Tips.*", RegexOptions.IgnoreCase));
            }
        }

        public string GetLoadingTip ()
        {
            UpdateLoadingTips ();
            return LoadingTips.PickRandom ();
        }

        /// <summary>
        /// Must run before a remote-path Show, which reads config. A non-empty CollectionName wins:
        /// the backdrop uses the collection's "Loading" sprite at the configured scale, and any
        /// downloaded image is cleared. With neither source, only a warning is logged, and the
        /// colors are still applied.
        /// </summary>
        public void SetLoadingScreen(LoadingStyleConfig loadingConfig)
        {
            config = loadingConfig;
            usesCollection = false;
            if (!string.IsNullOrEmpty(config.CollectionName))
            {
                usesCollection = true;
                tk2dSpriteCollectionData collection = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>(config.CollectionName);
                if(collection)
                {
                    SpriteLoadingScreen.transform.localScale = new Vector3(config.Scale,config.Scale,1);
                    SpriteLoadingScreen.SetSprite(collection, "Loading");
                }
                else
                {
                    // The backdrop keeps its previous sprite while usesCollection stays true.
                    PSLog.W(CommonLogCategories.Core)(PSLog.Format("LoadingScreen: Could not set null collection {0}", config.CollectionName));
                }

                RemoteSpriteLoadingScreen.Clear ();
            }
            else if (string.IsNullOrEmpty(config.RemoteSpriteResource))
            {
                PSLog.W(CommonLogCategories.Core)(PSLog.Format("LoadingScreen: We need atleast a collection ref or a remote resource to function!"));
            }
            //meter color
            LoadingProgress.SetFillColor(config.PrimaryColor);
            LoadingProgress.SetBackColor(config.SecondaryColor);

            //tip color
            if (loadingTipFill != null)
            {
                loadingTipFill.SetColorVal(config.FontStyle.FontColor);
                loadingTipBackground.SetColorVal(config.FontStyle.ShadowColor);
            }

            //progress color
            if (progressLabelFill != null)
            {
                progressLabelFill.SetColorVal(config.FontStyle.FontColor);
                progressLabelBackground.SetColorVal(config.FontStyle.ShadowColor);
            }
        }

        /// <summary>
        /// onShow gets true as soon as the show starts, not when its animation ends. It gets false
        /// if the remote image fails to load, in which case nothing is shown and Showing is
        /// unchanged. Hiding never calls onShow.
        /// </summary>
        public void Show (bool show, Action<bool> onShow = null, bool animate = true)
        {
            Action doShow = () =>
            {
                // Clears the downloaded image only if no later Show has set Showing back to true
                // by the time the hide completes.
                Action onHideComplete = () =>
                {
                    if (!Showing)
                    {
                        RemoteSpriteLoadingScreen.Clear ();
                    }
                };

                Showing = show;
                if (animate)
                {
                    // BackOut easing when appearing and Exp10Out when leaving, both over half a
                    // second, with onHideComplete as the completion callback.
                    node.ShowNode (show, 0.5f, onHideComplete, show ? Interpolator.BackOutInst : Interpolator.Exp10Out);
                }
                else
                {
                    node.SetActive (show);
                }
                // Every show and hide resets the bar and its label to zero.
                UpdateProgress (0.0f);

                if (show)
                {
                    SetRandomTip ();
                    if (onShow != null)
                    {
                        onShow (true);
                    }
                }

                // Without animation a hide deactivates the node at once, so the cleanup runs here
                // directly instead of through a callback.
                if (!node.IsActive)
                {
                    onHideComplete ();
                }
            };

            // if we already had one set (from default) then proceed to show it
            if (usesCollection || !show)
            {
                doShow ();
            }
            else
            {
                // The remote image is scaled by a screen-dependent multiplier and fetched with the
                // config's cache type. doShow then runs only from the download callback.
                SpriteLoadingScreen.transform.localScale = new Vector3(ScreenUtils.GetLoadingScreenSizeMultiplier(),
                    ScreenUtils.GetLoadingScreenSizeMultiplier(), 1.0f);
                RemoteSpriteLoadingScreen.CacheType = config.RemoteSpriteCacheType;

                RemoteSpriteLoadingScreen.SetSprite (config.RemoteSpriteResource, (success) =>
                {
                    if(success)
                    {
                        doShow ();
                    }
                    else if (onShow != null)
                    {
                        onShow (false);
                    }
                });
            }
        }

        private void SetRandomTip ()
        {
            var tip = GetLoadingTip ();
            // A null or empty tip hides the label instead of showing blank text.
            if (!string.IsNullOrEmpty (tip))
            {
                LabelLoadingTips.SetActive(true);
                LabelLoadingTips.text = tip;
            }
            else
            {
                LabelLoadingTips.SetActive(false);
            }
        }

        public void UpdateProgress (float progress)
        {
            // Out-of-range values are clamped first, e.g. 1.3 shows as full and -0.2 as empty.
            progress = Mathf.Clamp01 (progress);
            LoadingProgress.SetProgress (progress);
            LoadingProgressLabel.text = progress.Percentage ();
        }
    }
}
