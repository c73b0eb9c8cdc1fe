using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Model.Campaign;
using TaldaRio.Settings;
using TalsaVik.Actors.Campaign;

namespace TaldaRio
{
    /// <summary>
    /// Web view of an HTML5 campaign (the v2 campaign page). The page gets the campaign's HTML
    /// decisions in its url, is told which decision to show, and answers with frame messages: the
    /// player's decision, a shown frame, or a kill that ends the campaign.
    /// </summary>
    public class PopupCampaignWebview : PopupWebview
    {
        Action<bool> onShowResult;

        public void Init(Campaign campaign)
        {
            var parameters = new Dictionary<string, object>
            {
                {"talsavikToken", GameClient.Instance.TalsavikToken},
                {"locale", Locales.Instance.LocaleCode},
                {"decisions", ActionDecision.AsStringJsonArray(campaign.HtmlActionDecisions)}
            };
            string url = string.Format("{0}/{1}", UriUtils.GetCDNUrl(), CampaignsServerSettings.Options.V2Url).BuildURL(parameters);

            // Hidden until the page shows a frame.
            Init(url, null, true, true, false, null, false);
            widgetWebview.OnMessageReceived += HandleMessageReceived;
        }

        /// <summary>
        /// onResult is told whether the page showed the decision.
        /// </summary>
        public void ShowActionDecision(ActionDecision actionDecision, Action<bool> onResult)
        {
            onShowResult = onResult;
            widgetWebview.EvaluatingJavascript(string.Format("window.postMessage({{\"type\": \"{0}\", \"decision\": {1}}}, \"*\");", FrameMessageType.LOAD_FRAME, ActionDecision.AsStringJsonObject(actionDecision)));
        }

        void HandleMessageReceived(string message, Dictionary<string, string> parameters)
        {
            FrameMessageType type;
            if (!Enum.TryParse(message, true, out type))
            {
                type = FrameMessageType.UNDEFINED;
            }

            switch (type)
            {
                case FrameMessageType.SHOW_FRAME:
                    ChangeVisibility(true);
                    ReportShown(true);
                    break;
                case FrameMessageType.DECISION:
                    CampaignManager.Instance.DecisionWasMade(Convert.ToInt32(parameters["id"]), Utils.EnumFromString<ActionDecisionType>(parameters["type"]));
                    break;
                case FrameMessageType.KILL:
                    ReportShown(false);
                    CampaignManager.HTML5CampaignFailed();
                    break;
            }
        }

        void ReportShown(bool shown)
        {
            Action<bool> result = onShowResult;
            onShowResult = null;
            result.SafeInvoke(shown);
        }
    }
}
