/*
 * Makes a lobby button open the coin offers. A tap runs a configured campaign decision point if
 * there is one; it does nothing while a campaign is showing. Otherwise it knocks the offers-lobby
 * decision point or requests coin packs.
 */
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Store;
using Bingo.Settings;

namespace Bingo
{
	public class BingoDailyOfferButton : BingoLobbyButton
	{
		public override void Init(ButtonComponent buttonComponent)
		{
			base.Init(buttonComponent);

			OnTouched = (_) =>
			{
				if (this.buttonConfig.GameUIComponentActionType == ButtonComponent.ActionType.DECISION_POINT)
				{
					//The button is action is deciding a decision point for a campaign
					CampaignManager.KnockDecisionPoint(buttonConfig.CampaignDecisionPoint.DecisionPoint,  null,  null);
					return;
				}

				if (Node.CurrentScene.IsShowingCampaign)
				{
					return;
				}

				if (CampaignManager.GameFeaturesV2Campaigns)
				{
					CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.OPEN_OFFERS_LOBBY,  null,  null);
				}
				else
				{
					// Waits one frame and checks again, so no packs are requested if a campaign
					// appeared meanwhile.
					this.WaitForFramesAndExec(1, ()=>
					{
						if (!Node.CurrentScene.IsShowingCampaign)
						{
							gameClient.RequestCurrencyPacks(CurrencyType.Coins);
						}
					});
				}
			};
		}
	}
}
