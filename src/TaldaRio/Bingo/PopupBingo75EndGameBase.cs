/*
 * Shows an end-of-game popup that closes itself after TimeToClose seconds. Whenever it closes, it
 * sends a winner flag and the current room's bingo decision data to the campaign manager, and only
 * in a Bingo75GameScene.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Bingo
{
    public class PopupBingo75EndGameBase : Popup
    {
        //Go to campaign closing Popup
        public float TimeToClose = 10.0f;

        protected override void OnAwake()
        {
            base.OnAwake();

            // Any close, timed or not, calls LaunchCampaign with its default of false.
            OnClosed += (p)=> LaunchCampaign();
            // TimeToClose is read once here, so changing it after OnAwake does not move the
            // scheduled close.
            Invoke("Close", TimeToClose);
        }

        protected virtual void LaunchCampaign(bool imWinner = false)
        {
            
            this.WithScene<Bingo75GameScene>(
                s =>
                {
                    CampaignManager.KnocGameEndDecisionPoint(imWinner, s.CurrentRoom75Statistics.BuildBingoGameDecisionsClientData());
                });
        }
    }
}
