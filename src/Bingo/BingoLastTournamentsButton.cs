/*
 * Makes a lobby button open the tournaments popup on its tournaments tab, or run the configured
 * campaign decision point instead.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace Bingo
{
	public class BingoLastTournamentsButton : BingoLobbyButton
	{
		public override void Init (ButtonComponent buttonComponent)
		{
			base.Init (buttonComponent);

			// The handler is added with +=, so any handler already on OnTouched also runs.
			this.OnTouched += (TaldaRio.Button b) => 
			{
				if (this.buttonConfig.GameUIComponentActionType == ButtonComponent.ActionType.DECISION_POINT)
				{
					//The button is action is deciding a decision point for a campaign
					CampaignManager.KnockDecisionPoint(buttonConfig.CampaignDecisionPoint.DecisionPoint,  null,  null);
					return;
				}
				
				this.OpenPopupUnique<PopupBingoTournaments>("Bingo/Prefabs/Popups", (p) => 
				{
					p.InitTournamentsTab();
				});
			};
		}
	}
}
