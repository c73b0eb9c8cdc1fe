/*
 * Labels a prize by its origin (gameplay, chest, bought card or lucky ball) and controls a shader
 * parameter on its CustomShaders. OnAwake registers a "_Sat" parameter at 0 on each shader and
 * keeps the handles, and Activate later raises them all to 1. The localized label text is fetched
 * lazily on first use and cached in labelText. SetAmount and RemoveAmount then build the label
 * from that cached text.
 */
using System.Collections.Generic;
using TaldaRio;

namespace Bingo
{
    public class WidgetPrizeOrigin : Node
    {
        private const string GAMEPLAY_ORIGIN_LOCALIZATION_KEY = "PopupBingoGameEnd.prizes";

        private const string CHEST_ORIGIN_LOCALIZATION_KEY = "PopupBingoGameEnd.chests";

        private const string BUY_CARD_ORIGIN_LOCALIZATION_KEY = "BingoGameScene.Cards";

        private const string LUCKY_BALL_ORIGIN_LOCALIZATION_KEY = "BingoGameScene.LuckyBall";

        public BingoPrizeOrigin origin;

        public tk2dTextMesh label;

        public CustomShader[] customShaders;

        private string labelText;

        private List<CustomShader.CustomParam> customParams;

        /// <summary>
        /// One parameter per shader is stored in customParams, so Activate only reaches shaders
        /// that were in the array when the node woke.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            this.customParams = new List<CustomShader.CustomParam>();
            CustomShader[] shaders = this.customShaders;
            for (int i = 0; i < shaders.Length; i++)
            {
                CustomShader customShader = shaders[i];
                this.customParams.Add(customShader.SetParam(new CustomShader.CustomParam("_Sat", CustomShader.ParamType.Float, 0f)));
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Fills the label only if no earlier SetAmount or RemoveAmount has already set the
            // text. Otherwise the amount suffix would be wiped.
            if (StringUtils.IsNotValid(this.labelText))
            {
                this.InitializeLabelText();
                this.label.text = this.labelText;
            }
        }

        /// <summary>
        /// Marks every shader dirty when the active state flips, so the stored parameter values are
        /// re-applied after the object is shown again.
        /// </summary>
        protected override void OnActiveChanged(bool active)
        {
            base.OnActiveChanged(active);
            CustomShader[] shaders = this.customShaders;
            for (int i = 0; i < shaders.Length; i++)
            {
                CustomShader customShader = shaders[i];
                customShader.Dirty = true;
            }
        }

        /// <summary>
        /// For example, with amount 3 the label becomes the cached origin text followed by " x3".
        /// </summary>
        public void SetAmount(int amount)
        {
            if (StringUtils.IsNotValid(this.labelText))
            {
                this.InitializeLabelText();
            }
            this.label.text = string.Format("{0} x{1}", this.labelText, amount);
        }

        /// <summary>
        /// Resets the label to the bare origin text, dropping any " x" suffix.
        /// </summary>
        public void RemoveAmount()
        {
            if (StringUtils.IsNotValid(this.labelText))
            {
                this.InitializeLabelText();
            }
            this.label.text = this.labelText;
        }

        protected void InitializeLabelText()
        {
            this.labelText = Singleton<Locales, SingletonNoFeatures>.Instance.Get(this.GetLocalizationLabel());
        }

        /// <summary>
        /// The default branch covers GAMEPLAY and any origin value not listed, so every origin
        /// resolves to some key.
        /// </summary>
        private string GetLocalizationLabel()
        {
            string result;
            switch (this.origin)
            {
                default:
                    result = "PopupBingoGameEnd.prizes";
                    break;
                case BingoPrizeOrigin.CHEST:
                    result = "PopupBingoGameEnd.chests";
                    break;
                case BingoPrizeOrigin.BUY_CARD:
                    result = "BingoGameScene.Cards";
                    break;
                case BingoPrizeOrigin.LUCKY_BALL:
                    result = "BingoGameScene.LuckyBall";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Sets each "_Sat" parameter to 1 and marks its owning shader dirty, so the change shows
        /// on the next refresh. It depends on OnAwake having filled customParams.
        /// </summary>
        public void Activate()
        {
            foreach (CustomShader.CustomParam param in this.customParams)
            {
                param.FloatVal = 1f;
                param.Owner.Dirty = true;
            }
        }
    }
}
