/*
 * Shows a loser end-game popup that reports how a power-up game went instead of the round type. A
 * null power-up game shows the normal no-win panel. Otherwise the panel whose Uid matches "CANDY"
 * or "CAKE" is shown. Each panel that exists is filled with the power-up's counts and prize
 * whenever a power-up game is given, even if its own panel stays hidden. The sounds always use the
 * normal end line, and wasPlayingSpecialRound and someoneWon are ignored.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using TaldaRio.Bingo;
using Bingo.SFX;

namespace TaldaRio.Bingo
{
    public class PopupBingo75EndGameLoserCandy75 : PopupBingo75EndGameLoser
    {
        public override void Init(bool wasPlayingSpecialRound, bool someoneWon, Bingo75PlayerPowerUpGame powerUpGame = null)
        {
            
            var noWinCandyNormalRound= GetChildGameObject("VirtualNoWinNormal");

            // This is shown only when there is no power-up game; a Uid other than CANDY or CAKE
            // leaves all three panels hidden.
            if (noWinCandyNormalRound != null)
                noWinCandyNormalRound.SetActive( powerUpGame==null );

            var noWinCandy = GetChildGameObject("VirtualNoWinCANDY");
            if (noWinCandy != null)
            {
                // The Uid check is exact and case-sensitive.
                noWinCandy.SetActive(powerUpGame != null  && powerUpGame.Uid=="CANDY");

                if (powerUpGame != null)
                {
                    // Uses the accumulated fields: 4 events with an accumulated 200 show "x4" and
                    // "+200".
                    GetChildLabel("VirtualNoWinCANDY/GameLabels/LabelSubtitle/PowerUpInfo/LabelNumberItems").text = "x" + powerUpGame.AmountOfEventsAchieved;
                    GetChildLabel("VirtualNoWinCANDY/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue").text = "+" + powerUpGame.PrizeCurrencyAccumulatedAmount;
                    // Any type other than "COINS" gets the credits icon.
                    GetChildSprite("VirtualNoWinCANDY/GameLabels/LabelSubtitle/PowerUpInfo/SpritePowerUpCurrency").SetSprite(powerUpGame.PrizeCurrencyAccumulatedType == "COINS" ? "iconCoin" : "iconCredits");

                }
                else
                {
                    // The info row is also hidden so that a later showing of the panel has no
                    // stale numbers.
                    GetChildGameObject("VirtualNoWinCANDY/GameLabels/LabelSubtitle/PowerUpInfo").SetActive(false);
                }
            }
           

            var noWinCake = GetChildGameObject("VirtualNoWinCAKE");
            if (noWinCake != null)
            {
                noWinCake.SetActive(powerUpGame != null && powerUpGame.Uid == "CAKE");

                if (powerUpGame != null)
                {
                    // Shows progress as achieved over total, for example "3/5".
                    GetChildLabel("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelNumberItems").text = powerUpGame.AmountOfEventsAchieved + "/" + powerUpGame.AmountOfEvents;
                    
                    GetChildLabel("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue").text = "+" + ((powerUpGame.AmountOfEventsAchieved < powerUpGame.AmountOfEvents) ? 0 : powerUpGame.PrizeCurrencyAmount);
                    
                    
                    // Uses the non-accumulated currency type, unlike the CANDY panel, and "COINS"
                    // is the only value that gives the coin icon.
                    GetChildSprite("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue/SpritePowerUpCurrency").SetSprite(powerUpGame.PrizeCurrencyType == "COINS" ? "iconCoin" : "iconCredits");

                    GetChildLabel("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue").SetActive( (powerUpGame.AmountOfEventsAchieved>= powerUpGame.AmountOfEvents) );
                }
                else
                {
                    GetChildGameObject("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo").SetActive(false);
                }
            }




            // Unlike the parent, this never queues SpecialRoundEnd.
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(Bingo75ShouterKeys.GameOver);
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.QueueShout(BingoVoiceShouterKeys.End);
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.QueueShout(BingoVoiceShouterKeys.BingoOther);
        }

        protected override void LaunchCampaign(bool imWinner = false)
        {
            base.LaunchCampaign(false);
        }
    }
}
