/*
 * Provides the bet, shoot and prize-message widgets for the shooting minigame. It looks up its
 * children in OnAwake and starts with the buttons hidden. InitializeAvailableBets labels one
 * button per bet and then shows the controls. Bet selection and the shoot button are forwarded
 * through TriggerOnBetSelected and TriggerOnAction. Showing the reward message raises
 * TriggerOnRewardShown. betsInitialized keeps the controls hidden on activation or reset until
 * bets have arrived.
 */
using System;
using TaldaRio;
using TaldaRio.REST.Minigames;
using TaldaRio.Minigames;
using TaldaRio.Extensions;
using TaldaRio.Bingo;
using UnityEngine;

namespace Bingo.Minigames
{
    public class ShootingMinigameUi : MinigameUi
    {
        ButtonGroup buttonGroupBets;
        Button buttonShoot;

        GameObject prizeMessage;
        GameObject bet;
        tk2dTextMesh prizeLabel;
        tk2dSprite prizeSprite;

        /// <summary>
        /// Stays false until InitializeAvailableBets runs; activation and reset both use it to
        /// decide whether to show the buttons.
        /// </summary>
        protected bool betsInitialized = false;

        protected override void OnAwake()
        {
            base.OnAwake();

            bet = GetChildGameObject("MiniGameBet");
            prizeMessage = GetChildGameObject("MiniGamePrizeMessage");

            InitializeButtons();

            InitializePrizeMessage();
        }

        void InitializePrizeMessage()
        {
            prizeLabel = GetChildLabel("LabelPrizeValue");
            
            // The prize message starts hidden and only appears through SetRewardVisible(true).
            prizeMessage.SetActive(false);
        }

        protected virtual void InitializeButtons()
        {
            buttonGroupBets = GetChildGameObject("ButtonGroupBets").GetComponent<ButtonGroup>();
            buttonShoot = GetChildButton("ButtonShoot");

            buttonShoot.OnTouched += OnActionButtonTouched;
            buttonGroupBets.OnSelectionChanged += OnBetSelectionChanged;

            // The buttons stay hidden until InitializeAvailableBets supplies bets.
            SetButtonsActive(false);
        }

        protected void OnActionButtonTouched(Button button)
        {
            TriggerOnAction();
        }

        protected void OnBetSelectionChanged(int selectedIndex)
        {
            // Always asks for shuffled target rewards; the Hocus variant passes false instead.
            TriggerOnBetSelected(selectedIndex, true);
        }

        public override void SetButtonsActive(bool active)
        {
            base.SetButtonsActive(active);

            // The "MiniGameBet" object is shown or hidden together with the base buttons.
            bet.SetActive(active);
        }

        public override void InitializeAvailableBets(AvailableBetWrapper defaultBet, AvailableBetWrapper[] bets)
        {
            // Fills only as many buttons as both sides have: 5 bets on 4 buttons labels 4, and 3
            // bets on 4 buttons leaves the fourth unchanged.
            int listLength = Math.Min(bets.Length, buttonGroupBets.GetNumberOfButtons());
            for (int i = 0; i < listLength; i++)
            {
                Node node = buttonGroupBets.GetButtonAt(i);
                if (node == null)
                {
                    continue;
                }
                
                node.GetChildLabel("LabelNumber").text = bets[i].Bet.ToStringLocale();
                node.GetChildSprite("SpriteBet").SetSprite(GetSpriteNameForCurrency(bets[i].CurrencyType));
                
                // If more than one bet equals the default, the last matching index becomes the
                // initial selection.
                if (bets[i].Equals(defaultBet))
                {
                    buttonGroupBets.initiallySelected = i;
                }
            }

            // Set before SetButtonsActive so that later activations and resets also show the
            // buttons.
            betsInitialized = true;
            SetButtonsActive(true);
        }

        protected string GetSpriteNameForCurrency(MinigameConfigWrapper.CurrencyType currencyType)
        {
            // Any currency other than CREDITS gets the coin sprite.
            return currencyType == MinigameConfigWrapper.CurrencyType.CREDITS ? "itemCredit" : "itemCoin";
        }

        public override void SetReward(MinigameReward reward)
        {
            PSLog.L(CommonLogCategories.Minigames).Invoke(PSLog.Format("REWARD: {0} {1}", reward.Amount, reward.BenefitType.ToString()));
            
            // Only the amount is shown; the benefit type is logged but not displayed.
            prizeLabel.text = reward.Amount.ToStringLocale();
        }

        public override void SetRewardVisible(bool visible)
        {
            prizeMessage.gameObject.SetActive(visible);
            if (visible)
            {
                // Fires only when the message is shown, not when it is hidden.
                TriggerOnRewardShown();
            }
        }

        public override void SetErrorVisible(bool visible)
        {
            // Only logs a warning; no error widget is shown.
            PSLog.W(CommonLogCategories.Minigames).Invoke(PSLog.Format("Not implemented"));
        }

        public override void SetError(MinigameErrors error)
        {
            PSLog.W(CommonLogCategories.Minigames).Invoke(PSLog.Format("ERROR: {0}", error.ToString()));
        }

        protected override void OnActiveChanged(bool active)
        {
            if (active)
            {
                // On activation, buttons appear only if bets are already known, and the group goes
                // back to its initial selection.
                SetButtonsActive(betsInitialized);
                buttonGroupBets.SelectInitialButton();
            }
        }

        /// <summary>
        /// Empty override; benefits are shown by the animation controller's targets instead.
        /// </summary>
        public override void SetBenefits(BetBenefits benefits)
        {
        }

        public override void ResetState()
        {
            base.ResetState();

            SetRewardVisible(false);
            // Hides the prize message, which does not fire TriggerOnRewardShown, and restores the
            // buttons only if bets exist.
            SetButtonsActive(betsInitialized);
        }

        public override void SetInteractable(bool interactable)
        {
            buttonShoot.Enable(interactable);
            
            foreach (SelectableButton button in buttonGroupBets.buttons)
            {
                // Every bet button is disabled along with the shoot button.
                button.Disabled = !interactable;    
            }
        }
    }
}
