/*
 * A loading screen widget that shows a progress bar, an optional percentage label and a random
 * localized tip. The tip list is filled lazily from locale keys that match a wildcard, and
 * UpdateProgress clamps the value before passing it on.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Widgets
{
    [RequireComponent(typeof(GridLayout)), UIWidget(null, null, false, true)]
    public class LoadingBar : Widget
    {
        private List<string> LoadingTips;

        public tk2dTextMesh LabelLoadingTips { get; private set; }

        public tk2dTextMesh LoadingProgressLabel { get; private set; }

        public ProgressBar LoadingProgress { get; private set; }

        protected override void OnReset()
        {
            base.OnReset();
            // The bar takes no input and lets touches pass through to what lies beneath it.
            HasInput = false;
            PropagateTouchPassThrough = true;
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            LabelLoadingTips = GetChildLabel("LoadingTips");
            LoadingProgressLabel = GetChildLabel("LoadingProgressLabel");
            LoadingProgress = GetChildWidget<ProgressBar>("LoadingProgress");
            LoadingTips = new List<string>();
            // The tip label starts hidden and empty until SetRandomTip finds a tip.
            LabelLoadingTips.SetActive(false);
            LabelLoadingTips.text = string.Empty;
        }

        private void UpdateLoadingTips()
        {
            // The locale lookup runs again only while the list is null or empty, so a filled list
            // is reused.
            if (LoadingTips == null || LoadingTips.Count == 0)
            {
                LoadingTips = Locales.Instance.GetMatching(new Wildcard("LoadingScreen.Tips.*", RegexOptions.IgnoreCase));
            }
        }

        public string GetLoadingTip()
        {
            UpdateLoadingTips();
            return LoadingTips.PickRandom();
        }

        public void SetRandomTip()
        {
            var tips = GetLoadingTip();
            // A null or empty tip hides the label instead of showing blank text.
            if (!string.IsNullOrEmpty(tips))
            {
                LabelLoadingTips.SetActive(true);
                LabelLoadingTips.text = tips;
            }
            else
            {
                LabelLoadingTips.SetActive(false);
            }
        }

        public void UpdateProgress(float progress)
        {
            // Out-of-range input is clamped before use, so 1.3 becomes 1 and -0.2 becomes 0, for
            // both the bar and the label.
            progress = Mathf.Clamp01(progress);

            LoadingProgress.SetProgress(progress);
            // The percentage label is optional, and only the bar is updated when it is missing.
            if (LoadingProgressLabel != null)
            {
                LoadingProgressLabel.text = progress.Percentage();
            }
        }
    }
}
