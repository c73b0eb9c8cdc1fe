/*
 * Shows the loser version of the 75-ball end-game popup. Init shows the panel that matches the
 * round type and whether anyone won. It then plays the game-over sound and queues the voice lines.
 * The campaign call always reports the player as not the winner.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using Bingo.SFX;



namespace TaldaRio.Bingo
{
    public class PopupBingo75EndGameLoser : PopupBingo75EndGameBase
    {

    
        public virtual void Init( bool wasPlayingSpecialRound, bool someoneWon, Bingo75PlayerPowerUpGame powerUpGame = null)
        {
            
            var noWinCandyNormalRound = GetChildGameObject("VirtualNoWinNormal");

            // A normal round shows only VirtualNoWinNormal. A special round where someone won
            // shows VirtualSomebodyWonSpecial, and one where nobody won shows
            // VirtualNobodyWonSpecial. Missing panels are skipped.
            if (noWinCandyNormalRound!= null)
                noWinCandyNormalRound.SetActive(!wasPlayingSpecialRound);

            
           
            var somebodyWonUI = GetChildGameObject("VirtualSomebodyWonSpecial");

            if (somebodyWonUI!= null)
                somebodyWonUI.SetActive(!wasPlayingSpecialRound ? false : someoneWon);

            var noBodyWonUI = GetChildGameObject("VirtualNobodyWonSpecial");

            if (noBodyWonUI!= null)
                noBodyWonUI.SetActive(wasPlayingSpecialRound && !someoneWon);




            // Game over is shouted directly. The voice lines go through QueueShout in this order:
            // round end, then other bingo.
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(Bingo75ShouterKeys.GameOver);

            if (wasPlayingSpecialRound)
            {
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.QueueShout(BingoVoiceShouterKeys.SpecialRoundEnd);
            }
            else
            {
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.QueueShout(BingoVoiceShouterKeys.End);
            }

           
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.QueueShout(BingoVoiceShouterKeys.BingoOther);
        }

     

        protected override void LaunchCampaign(bool imWinner = false)
        {
            // Always passes false, whatever argument is given.
            base.LaunchCampaign(false);
        }
    }
}
