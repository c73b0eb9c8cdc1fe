/*
 * Drives the screen of a three-column slot minigame. OnAwake caches buttons, labels, up to three
 * column widgets and ten paytable slots, then starts a looping idle animation. The bet buttons
 * step betPosition through the bets given to InitializeAvailableBets. The lever disables input,
 * starts the roll animation and hands off through TriggerOnAction. SetReward writes the prize and
 * each column's symbol; when the last column stops, the win or lose animation plays and the prize
 * is revealed. A help box opens and closes through animations that are chained when one is still
 * running.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.UI;
using UnityEngine;

namespace TaldaRio.Minigames
{
    public class MinigameSlotsUiV2 : MinigameUi
    {
        /// <summary>
        /// The idle loop waits a random 4 to 7 seconds between idle animations.
        /// </summary>
        private float minRandomIdleTime = 4;
	    private float maxRandomIdleTime = 7;

        public MinigameSlotsCombinationWidget MinigameSlotsCombinationWidget;

        public Animator anim;
        
        private TaldaRio.REST.Minigames.AvailableBetWrapper[] availableBets;
        
        private tk2dTextMesh labelJackpotValue;
        
        private tk2dTextMesh labelBetValue;
        private tk2dSprite spriteBetCurrency;

        private tk2dTextMesh labelPrizeValue;
        private tk2dSprite spritePrizeCurrency;

        private Button buttonSpin;
        private Button buttonDecreaseBet;
        private Button buttonIncreaseBet;
        
        private List<MinigameSlotsColumnWidget> widgetColumnsList;

        /// <summary>
        /// Index into availableBets, kept between 0 and the last index by the bet buttons.
        /// </summary>
        private int betPosition;
        /// <summary>
        /// Set only once a non-empty bet list arrives. OnActiveChanged and ResetState use it to
        /// decide whether input may be enabled.
        /// </summary>
        private bool betsInitialized;
        private bool paytableInitialized;

        private GameObject prizeMessage;

        private Button buttonHelp;
        private GameObject boxHelp;

        /// <summary>
        /// Each action field is non-null only while its animation runs and is cleared in its own
        /// finish callback. This is how the help box tracks whether it is opening or closing.
        /// </summary>
        private NodeAction openHelpAction;
        private NodeAction closeHelpAction;

        private List<MinigameSlotsCombinationWidget> combinationsList;

        protected override void OnAwake()
        {
            base.OnAwake();
            // Buttons are cached first because InitializeButtons calls SetButtonsActive, which
            // enables or disables the spin and bet buttons through SetInteractable.
            InitializeButtons();
            InitializeLabels();
            InitializeColumns();
            InitializeCombinations();
            prizeMessage = GetChildGameObject("MiniGamePrizeMessage");
            
            Invoke("RandomIdle", UnityEngine.Random.Range(minRandomIdleTime, maxRandomIdleTime));
            ShowPrizeMessage(false);
            
            // boxHelp is assigned inside InitializeButtons, so this line has to follow that call.
            boxHelp.SetActive(false);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Starts empty; InitializeAvailableBets writes the jackpot value.
            this.labelJackpotValue.text = string.Empty;
        }

        private void InitializeLabels()
        {
            this.labelJackpotValue   = GetChildLabel("LabelJackpotAmount");

            this.labelBetValue       = GetChildLabel ("LabelBetAmount");
            this.spriteBetCurrency   = GetChildSprite("SpriteBetCurrency");

            this.labelPrizeValue     = GetChildLabel ("LabelPrizeAmount");
            this.spritePrizeCurrency = GetChildSprite("SpritePrizeCurrency");
            
            labelPrizeValue.SetActive(false);
        }
        
        private void InitializeButtons()
        {
            buttonDecreaseBet   = GetChildButton("SpriteButtonBetDown");
            buttonDecreaseBet.OnTouched += OnDecreaseBet;

            buttonIncreaseBet   = GetChildButton("SpriteButtonBetUp");
            buttonIncreaseBet.OnTouched += OnIncreaseBet;

            buttonSpin          = GetChildButton("SpriteLeverBall"   );
            buttonSpin.OnTouched += OnButtonSpinTouched;

            SetButtonsActive(false);
            
            buttonHelp = GetChildButton("ButtonHelp");
            // Uses = rather than +=, so this handler replaces any existing one on the help button.
            buttonHelp.OnTouched = _ => OnButtonHelpTouched();
            
            boxHelp = GetChildGameObject("BoxHelp");
        }

        private void InitializeColumns()
        {
            widgetColumnsList = new List<MinigameSlotsColumnWidget>();

            // Columns are named SlotDisplayGroup0 to SlotDisplayGroup2. Missing ones are skipped,
            // so the list can hold fewer than three.
            for (int i = 0; i < 3; i++)
            {
                GameObject widgetColumnObject = GetChildGameObject(string.Format("SlotDisplayGroup{0}", i));
                if (widgetColumnObject != null)
                {
                    widgetColumnsList.Add(widgetColumnObject.GetComponent<MinigameSlotsColumnWidget>());
                }
            }

            if (widgetColumnsList.Count > 0)
            {
                // Only the last found column reports stopping, so the win or lose reaction fires
                // once per spin.
                widgetColumnsList[widgetColumnsList.Count - 1].OnCarrouselStopped += TriggerOnCarrouselStopped;
            }
        }
        
        private void InitializeCombinations()
        {
            combinationsList = new List<MinigameSlotsCombinationWidget>();
            for (int i = 0; i < 10; i++)
            {
                GameObject objectCombination = GetChildGameObject(string.Format("VirtualCombination{0}", i));
                // Each slot gets its own copy of the combination prefab, parented under that
                // slot's transform.
                GameObject widgetCombination = InstantiateObject(MinigameSlotsCombinationWidget.gameObject, objectCombination.transform);
                combinationsList.Add(widgetCombination.GetComponent<MinigameSlotsCombinationWidget>());
            }
        }

        private void TriggerOnCarrouselStopped()
        {
            SetRewardVisible(true);
            // The outcome is read back from the text SetReward wrote; any text other than "0"
            // counts as a win.
            if (!labelPrizeValue.text.Equals("0"))
            {
                anim.SetTrigger("win");
                ShowPrizeMessage(true);
            }
            else
            {
                anim.SetTrigger("loose");
            }
            
            anim.SetBool("roll", false);
        }

        private void ShowPrizeMessage(bool show)
        {
            prizeMessage.SetActive(show);
        }
        
        private void RandomIdle()
        {
            // Integer Range excludes the upper bound, so this picks 0 or 1 with equal chance.
            int paramRandom = UnityEngine.Random.Range(0, 2);
            anim.SetTrigger(paramRandom == 0 ? "idleTrigger1Active" : "idleTrigger2Active");
            // Reschedules itself, keeping the loop going until a spin stops it with CancelInvoke.
            Invoke("RandomIdle", UnityEngine.Random.Range(minRandomIdleTime, maxRandomIdleTime));
        }
        
        private void OnButtonSpinTouched(Button button)
        {
            // While the help box is open and not already closing, a lever touch only closes the
            // box and does not spin.
            if (boxHelp.IsActive() && IsNotClosingBoxHelp())
            {
                HideBoxHelp();
                return;
            }
            
            SetButtonsActive(false);
            
            anim.SetTrigger("push");
            anim.SetBool("roll", true);
            // Stops the idle loop so idle triggers don't interrupt the spin; ResetState restarts
            // it.
            CancelInvoke("RandomIdle");
            ShowPrizeMessage(false);
            // Hides the prize until the reels stop; TriggerOnCarrouselStopped shows it again.
            SetRewardVisible(false);

            TriggerOnAction();
        }

        private void OnDecreaseBet(Button button)
        {
            if (betPosition > 0)
            {
                betPosition--;
                OnBetSelectionChanged();
            }
        }

        private void OnIncreaseBet(Button button)
        {
            if (betPosition < (availableBets.Length - 1))
            {
                betPosition++;
                OnBetSelectionChanged();
            }
        }
        
        protected void OnBetSelectionChanged()
        {
            // Labels update only for a valid position, but listeners are notified of the selection
            // either way.
            if ((availableBets != null) && (availableBets.Length > betPosition))
            {
                TaldaRio.REST.Minigames.AvailableBetWrapper availableBet = availableBets[betPosition];

                this.labelBetValue.text = availableBet.Bet.ToStringLocale();
                this.spriteBetCurrency.SetSpriteCurrency(GetSpriteNameForCurrency(availableBet.CurrencyType));
                this.spritePrizeCurrency.SetSpriteCurrency(GetSpriteNameForCurrency(availableBet.CurrencyType));
            }

            TriggerOnBetSelected(betPosition, true);
        }
        
        protected string GetSpriteNameForCurrency(TaldaRio.REST.Minigames.MinigameConfigWrapper.CurrencyType currencyType)
        {
            // Only CREDITS has its own icon; every other currency type uses the coin icon.
            switch (currencyType)
            {
                case TaldaRio.REST.Minigames.MinigameConfigWrapper.CurrencyType.CREDITS: return "iconCredits";
            }

            return "iconCoin";
        }

        public override void SetButtonsActive(bool active)
        {
            // Call base method
            base.SetButtonsActive(active);

            SetInteractable(active);
        }
        
        public override void InitializeAvailableBets(TaldaRio.REST.Minigames.AvailableBetWrapper defaultBet, TaldaRio.REST.Minigames.AvailableBetWrapper[] bets)
        {
            availableBets = bets;

            // Starts on the last bet. An empty array gives -1 and leaves everything below
            // untouched, so the buttons stay disabled.
            betPosition = bets.Length - 1;

            if (betPosition >= 0)
            {
                // The jackpot shown is the last bet times 1000; for example, a last bet of 250
                // shows 250000.
                labelJackpotValue.text = (availableBets[bets.Length - 1].Bet * 1000).ToStringLocale();

                OnBetSelectionChanged();

                betsInitialized = true;
                SetButtonsActive(true);
            }
        }

        public override void InitializePaytable(TaldaRio.REST.Minigames.PaytableDataWrapper paytableData)
        {
            // Runs only once. Later calls return at once, as do calls made before the combination
            // slots exist or with no data.
            if (paytableInitialized || combinationsList == null || combinationsList.Count <= 0 || paytableData == null) return;
            
            for (int i = 0; i < combinationsList.Count; i++)
            {
                if (paytableData.PaytableCombinationsList.Count > i)
                {
                    combinationsList[i].Init(paytableData.PaytableCombinationsList[i].Symbols, paytableData.PaytableCombinationsList[i].Multiplier);
                }
                else
                {
                    // Slots beyond the paytable's length are hidden; for example, 7 combinations
                    // leave slots 7 to 9 inactive.
                    combinationsList[i].SetActive(false);
                }
            }

            paytableInitialized = true;
        }

        public override void SetReward(TaldaRio.REST.Minigames.MinigameReward reward)
        {
            // The spin results are logged only when at least three are present.
            if ((reward.SpinResult != null) && (reward.SpinResult.Length >= 3))
            {
                PSLog.L(CommonLogCategories.Minigames).Invoke(PSLog.Format("REWARD: {0} --> {1},{2},{3}", reward.Amount, reward.SpinResult[0], reward.SpinResult[1], reward.SpinResult[2]));
            }

            labelPrizeValue.text = reward.Amount.ToStringLocale();
            
            // Symbols are applied only when there is exactly one result per found column.
            if ((reward.SpinResult != null) && (widgetColumnsList != null) && (reward.SpinResult.Length == widgetColumnsList.Count))
            {
                for (int i = 0; i < widgetColumnsList.Count; ++i)
                {
                    // Column multipliers are 2, 4 and 6. The third becomes 6 × 1.5 = 9 when the
                    // first two results match.
                    int multiplier = (i + 1) * 2;
                    multiplier = (int)(multiplier * (i == 2 && reward.SpinResult[0] == reward.SpinResult[1] ? 1.5f : 1.0f));
                    
                    widgetColumnsList[i].UpdateSymbolValue((int)reward.SpinResult[i], multiplier);
                }
            }
        }

        public override void SetRewardVisible(bool visible)
        {
            labelPrizeValue.gameObject.SetActive(visible);
            if (visible)
            {
                // Only revealing the prize notifies listeners that the reward was shown; hiding it
                // does not.
                TriggerOnRewardShown();
            }
        }

        public override void SetErrorVisible(bool visible)
        {
            PSLog.W(CommonLogCategories.Minigames).Invoke(PSLog.Format("Error Not implemented"));
        }

        public override void SetError(MinigameErrors error)
        {
            PSLog.W(CommonLogCategories.Minigames).Invoke(PSLog.Format("ERROR: {0}", error.ToString()));
        }

        protected override void OnActiveChanged(bool active)
        {
            if (active)
            {
                // On reactivation, input is enabled only if bets were initialized; deactivation
                // changes nothing here.
                SetButtonsActive(betsInitialized);
            }
        }

        public override void SetBenefits(TaldaRio.REST.Minigames.BetBenefits benefits)
        {

        }

        public override void ResetState()
        {
            base.ResetState();

            SetButtonsActive(betsInitialized);
            // Restarts the idle loop that a spin cancelled.
            Invoke("RandomIdle", UnityEngine.Random.Range(minRandomIdleTime, maxRandomIdleTime));
        }

        public override void SetInteractable(bool interactable)
        {
            // Enable/disable buttons
            buttonSpin.Enable(interactable);
            buttonDecreaseBet.Enable(interactable);
            buttonIncreaseBet.Enable(interactable);
        }
        
        private void OnButtonHelpTouched()
        {
            // A touch while the box is closing falls through to ShowBoxHelp, which queues
            // reopening for when the close finishes.
            if (boxHelp.IsActive() && IsNotClosingBoxHelp())
            {
                HideBoxHelp();
            }
            else
            {
                ShowBoxHelp();
            }
        }

        private bool IsNotClosingBoxHelp()
        {
            return closeHelpAction == null;
        }

        private void ShowBoxHelp()
        {
            // If the box is still closing, opening waits until that close finishes instead of
            // starting a second animation.
            if (IsHelpBoxHideActionRunning())
            {
                ShowHelpBoxAfterHideAction();
                return;
            }
            
            RunShowHelpBoxAction();
        }

        private void HideBoxHelp()
        {
            // If the box is still opening, closing waits until the open animation finishes.
            if (IsHelpBoxShowActionRunning())
            {
                HideHelpBoxAfterShowAction();
                return;
            }
            
            RunHideHelpBoxAction();
        }

        private bool IsHelpBoxShowActionRunning()
        {
            return openHelpAction != null;
        }

        private void HideHelpBoxAfterShowAction()
        {
            openHelpAction.OnFinish(nodeAction => HideBoxHelp());
        }
        
        private void RunHideHelpBoxAction()
        {
            buttonHelp.SetSprite("buttonHelp");
            Animation helpAnimation = boxHelp.GetComponent<Animation>();
            // Closing replays the opening animation in reverse and deactivates the box only once
            // that ends.
            closeHelpAction = NodeActionPlayAnimation.Create(helpAnimation)
                .OnFinish(nodeAction =>
                {
                    boxHelp.SetActive(false);
                    closeHelpAction = null;
                })
                .SetReverse(true);
            
            RunAction(closeHelpAction);
        }

        private bool IsHelpBoxHideActionRunning()
        {
            return closeHelpAction != null;
        }

        private void ShowHelpBoxAfterHideAction()
        {
            closeHelpAction.OnFinish(action => ShowBoxHelp());
        }

        private void RunShowHelpBoxAction()
        {
            // The button switches to the close sprite, and the box is activated before its
            // animation starts so it is visible while the animation plays.
            buttonHelp.SetSprite("ButtonCloseHelp");
            boxHelp.SetActive(true);
            Animation helpAnimation = boxHelp.GetComponent<Animation>();
            openHelpAction = NodeActionPlayAnimation.Create(helpAnimation).OnFinish(nodeAction => openHelpAction = null);
            
            RunAction(openHelpAction);
        }
        
    }
}
