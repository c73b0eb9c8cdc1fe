/*
 * A two-button variant of the shooting UI in which each shoot button also picks the bet. Touching
 * button 1 or 2 selects bet 0 or 1 without shuffling, plays a sound, and then triggers the shot.
 * The bet button group is never looked up.
 */
using System;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.REST.Minigames;
using UnityEngine;

namespace Bingo.Minigames
{
    public class ShootingMinigameUiHocus : ShootingMinigameUi
    {
        /// <summary>
        /// Index 0 and 1 match "ButtonShoot1" and "ButtonShoot2" and also bet indexes 0 and 1.
        /// </summary>
        Button[] buttonsShoot;

        protected override void InitializeButtons()
        {
            // Replaces the base setup entirely, so buttonGroupBets and buttonShoot are left
            // unassigned; the overrides below avoid using them.
            buttonsShoot = new Button[2];

            
            buttonsShoot[0] = GetChildButton("ButtonShoot1");
            buttonsShoot[1] = GetChildButton("ButtonShoot2");

            buttonsShoot[0].OnTouched += OnActionButton1Touched;
            buttonsShoot[1].OnTouched += OnActionButton2Touched;

            SetButtonsActive(false);
        }

        void OnActionButton1Touched(Button button)
        {
            OnActionButtonTouched(0, button);
        }

        void OnActionButton2Touched(Button button)
        {
            OnActionButtonTouched(1, button);
        }

        void OnActionButtonTouched(int index, Button button)
        {
            // The bet is selected before the action so that the shot uses the touched button's
            // bet.
            TriggerOnBetSelected(index, false);

            gameClient.Shouter.Shout(CommonSFXKeys.SFX_001);
            // Calls the inherited overload, which triggers the action.
            OnActionButtonTouched(button);
        }

        public override void InitializeAvailableBets(AvailableBetWrapper defaultBet, AvailableBetWrapper[] bets)
        {
            // At most two bets are shown; extra bets are ignored, and with one bet the second
            // label keeps its old text.
            int listLenght = Math.Min(bets.Length, 2);
            for (int i = 0; i < listLenght; i++)
            {
                GetChildLabel(string.Format("LabelBetValue{0}", i + 1)).text = bets[i].Bet.ToStringLocale();
                GetChildSprite(string.Format("SpriteBetCurrency{0}", i + 1)).SetSprite(GetSpriteNameForCurrency(bets[i].CurrencyType));
            }

           
            // Preselects bet 0 without shuffling, so a bet is set before the player touches
            // anything.
            TriggerOnBetSelected(0, false);
         
            betsInitialized = true;
            SetButtonsActive(true);
        }

        protected override void OnActiveChanged(bool active)
        {
            if (active)
            {
                // Unlike the base, it does not reselect an initial button, because there is no bet
                // group.
                SetButtonsActive(betsInitialized);
            }
        }

        public override void SetInteractable(bool interactable)
        {
            buttonsShoot[0].Enable(interactable);
            buttonsShoot[1].Enable(interactable);
        } 
    }
}
