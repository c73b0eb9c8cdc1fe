/*
 * A store button that buys cards through a power-up: it shows the card count and description, and
 * on touch tries to spend the power-up's currency. On success it records the purchase in the
 * scene's room statistics, requests the power-up from the game client and plays the buy-cards
 * sound. On failure it knocks the campaign decision point. The card count defaults to 4 and is set
 * to 1 when the room is named "rookie75".
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Bingo
{
    internal class Bingo75BuyStorePowerUpWidget : Bingo75GamePowerUpBase
    {
        private tk2dTextMesh labelButtonBuyPowerUpNumCards;
        private tk2dTextMesh labelDescription;

        /// <summary>
        /// As a public field it can be set on the component, but OnAwake replaces it with 1 in the
        /// rookie75 room.
        /// </summary>
        public int NumCards = 4;

        protected override void OnAwake()
        {
            base.OnAwake();
            // Cache references
            labelButtonBuyPowerUpNumCards = GetChildLabel("LabelButtonBuyPowerUpNumCards");
            labelDescription = GetChildLabel("LabelDescriptionPowerUp");

            var currentGameLevel = gameClient.GetRoomName();

            if (currentGameLevel.Equals("rookie75"))
                NumCards = 1;
        }

        public override void UpdatePowerUp(Bingo75PlayerPowerUp playerPowerUp, string state, bool waitingForPowerUp, Bingo75GamePowerUpsManager managerRef)
        {
            base.UpdatePowerUp(playerPowerUp, state, waitingForPowerUp, managerRef);
            // The widget is enabled only while the player's power-up is active.
            Enable(playerPowerUp.Active);
        }

        protected override void ChangePowerUp(Bingo75PlayerPowerUp playerPowerUp)
        {
            base.ChangePowerUp(playerPowerUp);
            labelDescription.text = Bingo75GameScene.GetPowerUpDescription(playerPowerUp.Uid, false);
            // Shows NumCards rather than any count taken from the power-up data.
            labelButtonBuyPowerUpNumCards.text = NumCards.ToString();
        }


        protected override void OnPowerUpTouched()
        {
            base.OnPowerUpTouched();
            var player = GameClient.Instance.Player;

            // Spending comes first; statistics, the power-up request and the sound all happen only
            // in the success callback.
            player.UserVariables.TrySpendCurrency(currencyType, currencyAmount, () =>
            {
                this.WithScene<Bingo75GameScene>(s =>
                {
                    var statistics = s.CurrentRoom75Statistics;
                    statistics.GamesPlayed++;
                    // CardsBought keeps a running total while LastCardsBought holds only this
                    // purchase, and both attempted-item-buy flags are cleared.
                    statistics.CardsBought += NumCards;
                    statistics.RoomName = s.RoomName;
                    statistics.RateUID = s.playingGameStatus.RateUid;
                    statistics.LastCardsBought = NumCards;
                    statistics.AttemptedItemBuyCoins = false;
                    statistics.AttemptedItemBuyCredits = false;
                });
                bingoGameClient.RequestBingo75PowerUp(powerUp.Uid, -1, -1);
                global::Bingo.SFX.Bingo75SFX.PlayBuyCards(4, true);
            }, () =>
            {
                CampaignManager.KnockDecisionPoint(currencyType == CurrencyType.Exp ? CampaignManager.DecisionPoint.NO_COINS : CampaignManager.DecisionPoint.NO_COINS);
            });

        }
    }
}
