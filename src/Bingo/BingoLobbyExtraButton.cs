/*
 * Adds a touch action chosen by the config's action type. A decision point is knocked on the
 * campaign manager, and a command is sent to the campaign command processor with its UID and JSON
 * hash. Other action types add no handler.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using TaldaRio.Extensions;
using TaldaRio;

namespace Bingo
{
    public class BingoLobbyExtraButton
        : BingoLobbyButton
    {
        public override void Init(ButtonComponent buttonComponent)
        {
			// The base runs first so that buttonConfig is set before the switch reads it.
			base.Init(buttonComponent);

            switch(buttonConfig.GameUIComponentActionType)
            {
            case ButtonComponent.ActionType.DECISION_POINT:
                OnTouched += delegate {
                    CampaignManager.KnockDecisionPoint(
                        buttonComponent.CampaignDecisionPoint.DecisionPoint, null);
                    };
                break;
            case ButtonComponent.ActionType.COMMAND:
                OnTouched += delegate {
                    CampaignCommandProcessor.ProcessCommand(
                        buttonComponent.CommandUID,
                        buttonComponent.JsonHash,
                        buttonComponent.JsonHash
                    );
                    };
                break;
            }
        }
    }
}
