/*
 * Extends the base widget's button setup. For non-guest players the Facebook connect button is
 * hidden. For guests, touching it also knocks the OPEN_OFFERS_LOBBY campaign decision point with
 * an "fbConnect" parameter.
 */
using System.Collections;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Bingo.Settings;

namespace Bingo
{
	public class BingoLobbyWidget : NewLobbyWidget
	{
		public override void InitButtons (bool lockCreateButton)
		{
			base.InitButtons (lockCreateButton);

			GetChildButton("ButtonFacebookConnect").Map(b => { 
				if(!gameClient.IsGuest()) {
					b.gameObject.SetActive(false);
				}  else {                    
                     // += adds this handler next to any set by base.InitButtons rather than
                     // replacing it.
                     b.OnTouched += (delegate(Button _) { 
						var parameters = new Hashtable();
						parameters.Add("fbConnect", "fbConnect");
	                    CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.OPEN_OFFERS_LOBBY, parameters);
                     });
                 }
			});
		}
	}
}
