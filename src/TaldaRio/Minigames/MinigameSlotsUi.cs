/*
 * Builds and runs the slot machine's screen. On awake it finds the buttons, labels, up to three
 * reel columns and ten paytable rows. It keeps the selected bet index and passes spins, bet
 * changes and shown rewards to the base MinigameUi through its Trigger methods. SetReward hands
 * the server's symbols to the reels with staggered turn counts, and the stop of the last reel
 * reveals the prize. Between spins an idle animation loop runs through Invoke. The help box opens
 * and closes through animation actions, whose references show whether an animation is still
 * running.
 */
using TaldaRio.Extensions;
using TaldaRio.REST.Minigames;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Minigames
{
    public class MinigameSlotsUi : MinigameUi
    {
        public MinigameSlotsCombinationWidget MinigameSlotsCombinationWidget;
        public Animator anim;


        private AvailableBetWrapper[] availableBets;

        //Machine and input box values
        private tk2dTextMesh labelJackpotValue;
        private tk2dTextMesh labelBetValue;
        private tk2dTextMesh labelPrizeValue;

        private Button buttonSpin;
        private Button buttonDecreaseBet;
        private Button buttonIncreaseBet;

        private List<MinigameSlotsColumnWidget> widgetColumnsList;
        private float minRandomIdleTime = 4;
        private float maxRandomIdleTime = 7;

        //Other objects
        private int betPosition;
        private bool betsInitialized;
        private bool paytableInitialized;

        GameObject prizeMessage;

        Button buttonHelp;
        GameObject boxHelp;
        NodeAction openHelpAction;
        NodeAction closeHelpAction;

        List<MinigameSlotsCombinationWidget> combinationsList;

        private GameObject machineLight;

        protected override void OnAwake()
        {
            base.OnAwake();
            // InitializeButtons also finds boxHelp, which the last line here uses, and it leaves
            // the bet and spin buttons disabled.
            InitializeButtons();
            InitializeLabels();
            InitializeColumns();
            InitializeCombinations();
            prizeMessage = GetChildGameObject("MiniGamePrizeMessage");

            machineLight = GetChildGameObject("MSMachineLightPoligon");
            machineLight.SetActive(false);
            // Starts the idle loop: RandomIdle runs after a random delay of 4 to 7 seconds and
            // then reschedules itself.
            Invoke("RandomIdle", Random.Range(minRandomIdleTime, maxRandomIdleTime));
            ShowPrizeMessage(false);
            boxHelp.SetActive(false);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The jackpot stays blank until InitializeAvailableBets writes it.
            labelJackpotValue.text = string.Empty;
        }

        /* Initialize labels */
        private void InitializeLabels()
        {
            labelJackpotValue = GetChildLabel("LabelMSMachineJackpotValue");
            labelBetValue = GetChildLabel("LabelSpriteMSInputBoxBetValue");
            labelPrizeValue = GetChildLabel("LabelSpriteMSInputBoxPrizeValue");

            // The prize stays hidden until a reel stop reveals it.
            labelPrizeValue.SetActive(false);
        }

        /* Initializes the onTouched of the buttons */
        private void InitializeButtons()
        {
            buttonDecreaseBet = GetChildButton("ButtonMinus");
            buttonDecreaseBet.OnTouched += OnDecreaseBet;

            buttonIncreaseBet = GetChildButton("ButtonMore");
            buttonIncreaseBet.OnTouched += OnIncreaseBet;

            buttonSpin = GetChildButton("ButtonSpineAnimationMSMachine");
            buttonSpin.OnTouched += OnButtonSpinTouched;

            // The bet and spin buttons stay disabled until InitializeAvailableBets enables them.
            SetButtonsActive(false);

            buttonHelp = GetChildButton("ButtonHelp");
            // This assigns rather than adds, so it replaces any OnTouched handler already on the
            // help button.
            buttonHelp.OnTouched = button => OnButtonHelpTouched();
            boxHelp = GetChildGameObject("BoxHelp");
            
        }

        void InitializeColumns()
        {
            widgetColumnsList = new List<MinigameSlotsColumnWidget>();
            for(int i = 0; i < 3; i++)
            {
                // Looks for up to three columns. A missing one is skipped, which moves later
                // columns to lower indices.
                GameObject col = GetChildGameObject(string.Format("SpriteMSMachineSymbolGroupBox{0}", i));
                if (col != null)
                {
                    widgetColumnsList.Add(col.GetComponent<MinigameSlotsColumnWidget>());
                }
            }
            if(widgetColumnsList.Count > 0)
            {
                // Only the last column is listened to. SetReward gives it the most turns, so it is
                // expected to stop last.
                widgetColumnsList[widgetColumnsList.Count - 1].OnCarrouselStopped += TriggerOnCarrouselStopped;
            }
        }

        void InitializeCombinations()
        {
            combinationsList = new List<MinigameSlotsCombinationWidget>();

            for (int i = 0; i < 10; i++)
            {
                GameObject expressionVirtualCombination = GetChildGameObject(string.Format("VirtualCombination{0}", i));
                // Every anchor from VirtualCombination0 to VirtualCombination9 is dereferenced, so
                // each must exist. A copy of the MinigameSlotsCombinationWidget prefab is placed
                // under each one.
                GameObject expressionCombination = InstantiateObject(MinigameSlotsCombinationWidget.gameObject, expressionVirtualCombination.transform);
                combinationsList.Add(expressionCombination.GetComponent<MinigameSlotsCombinationWidget>());
            }
        }

        void TriggerOnCarrouselStopped()
        {
            // Showing the reward label also reports the shown reward to the base class.
            SetRewardVisible(true);
            // The label holds the amount as formatted by ToStringLocale, so the prize message
            // appears only when that text is not 0.
            if (!labelPrizeValue.text.Equals("0"))
            {
                ShowPrizeMessage(true);
            }
        }

        void ShowPrizeMessage(bool show)
        {
            prizeMessage.SetActive(show);
        }

        void RandomIdle()
        {
            // The int overload excludes 2, so the choice is 0 or 1 with equal odds.
            int i = Random.Range(0, 2);
            switch(i)
            {
                case 0:
                    anim.SetTrigger("idleTrigger1Active");
                    break;

                case 1:
                    anim.SetTrigger("idleTrigger2Active");
                    break;
            }
            // Reschedules itself, so the loop keeps running until OnButtonSpinTouched cancels it.
            Invoke("RandomIdle", Random.Range(minRandomIdleTime, maxRandomIdleTime));
        }

        private void OnButtonSpinTouched(Button button)
        {
            // While the help box is open and not closing, a spin tap only closes the box.
            if(boxHelp.IsActive() && IsNotClosingBoxHelp())
            {
                HideBoxHelp();
            }
            else
            {
                CancelInvoke("RandomIdle");
                ShowPrizeMessage(false);
                SetRewardVisible(false);
                // TriggerOnAction hands the spin to the base class. The light stays on until
                // ResetState.
                TriggerOnAction();
                machineLight.SetActive(true);
            }
        }

        private void OnDecreaseBet(Button button)
        {
            // Keeps the bet index within 0 to availableBets.Length - 1, and taps at either end are
            // ignored.
            if (betPosition > 0)
            {
                betPosition--;
                OnBetSelectionChanged();
            }
        }

        private void OnIncreaseBet(Button button)
        {
            // Reads availableBets, which InitializeAvailableBets sets before it enables the
            // buttons.
            if (betPosition < (availableBets.Length - 1))
            {
                betPosition++;
                OnBetSelectionChanged();
            }
        }

        protected void OnBetSelectionChanged()
        {
            if (availableBets != null && availableBets.Length > betPosition)
            {
                labelBetValue.text = availableBets[betPosition].Bet.ToStringLocale();
            }

            // The base class is told the new index even when the label could not be updated.
            TriggerOnBetSelected(betPosition);
        }

        public override void SetButtonsActive(bool active)
        {
            base.SetButtonsActive(active);
            // Keeps the enabled state of the spin and bet buttons in step with the base state.
            SetInteractable(active);
        }

        public override void InitializeAvailableBets(AvailableBetWrapper defaultBet, AvailableBetWrapper[] bets)
        {
            availableBets = bets;
            // The selection starts on the last bet. An empty array leaves betPosition at -1 and
            // the buttons disabled.
            betPosition = bets.Length - 1;
            if (betPosition >= 0)
            {
                // The jackpot is shown as 1000 times the last bet, so a last bet of 500 shows
                // 500000.
                labelJackpotValue.text = (availableBets[bets.Length - 1].Bet * 1000).ToStringLocale();
                OnBetSelectionChanged();

                betsInitialized = true;
                SetButtonsActive(true);
            }
        }

        public override void InitializePaytable(PaytableDataWrapper paytableData)
        {
            // Fills the paytable only once, and only after OnAwake has created the rows.
            if(!paytableInitialized && combinationsList != null && combinationsList.Count > 0 && paytableData != null)
            {
                for(int i = 0; i < combinationsList.Count; i++)
                {
                    if(paytableData.PaytableCombinationsList.Count > i)
                    {
                        combinationsList[i].Init(paytableData.PaytableCombinationsList[i].Symbols, paytableData.PaytableCombinationsList[i].Multiplier);
                    }
                    else
                    {
                        // Rows beyond the number of paytable combinations are hidden.
                        combinationsList[i].SetActive(false);
                    }
                    
                }
                paytableInitialized = true;
            }
        }

        public override void SetReward(MinigameReward reward)
        {
            // Logs SpinResult[0..2] only when the result holds at least three entries.
            if (reward.SpinResult != null && reward.SpinResult.Length >= 3)
                PSLog.L(CommonLogCategories.Minigames).Invoke(PSLog.Format("REWARD: {0} --> {1},{2},{3}", reward.Amount, reward.SpinResult[0], reward.SpinResult[1], reward.SpinResult[2]));
            labelPrizeValue.text = reward.Amount.ToStringLocale();
            // The reels start only when the result has one symbol per column. Otherwise only the
            // prize label changes.
            if (reward.SpinResult != null && widgetColumnsList != null)
            {
                if(reward.SpinResult.Length == widgetColumnsList.Count)
                {
                    for (int i = 0; i < widgetColumnsList.Count; i++)
                    {
                        // Later columns spin longer, with 2, 4 and 6 turns. When the first two
                        // symbols match, the third column gets 6 * 1.5 = 9. Each column multiplies
                        // these by its MaxSpeed, 20 by default, giving 40, 80, and either 120 or
                        // 180.
                        int time = (i + 1) * 2;
                        time = (int)(time * ((i == 2 && reward.SpinResult[0] == reward.SpinResult[1]) ? 1.5f : 1f));
                        widgetColumnsList[i].UpdateSymbolValue(reward.SpinResult[i], time);
                    }
                }
            }
        }

        public override void SetRewardVisible(bool visible)
        {
            // Hiding only hides the label; showing it also raises TriggerOnRewardShown.
            labelPrizeValue.gameObject.SetActive(visible);
            if (visible)
            {
                TriggerOnRewardShown();
            }
        }

        public override void SetErrorVisible(bool visible)
        {
            PSLog.W(CommonLogCategories.Minigames).Invoke("Error Not implemented");
        }

        public override void SetError(MinigameErrors error)
        {
            PSLog.W(CommonLogCategories.Minigames).Invoke(PSLog.Format("ERROR: {0}", error.ToString()));
        }

        protected override void OnActiveChanged(bool active)
        {
            // On activation the buttons are enabled only if bets have arrived. Deactivation
            // changes nothing here.
            if (active)
                SetButtonsActive(betsInitialized);
        }

        public override void SetBenefits(BetBenefits benefits)
        {

        }

        /* Resets the game state to be able to play another game */
        public override void ResetState()
        {
            base.ResetState();

            // The buttons come back only once bets have arrived.
            SetButtonsActive(betsInitialized);
            
            machineLight.SetActive(false);
            // Restarts the idle loop that the spin cancelled.
            Invoke("RandomIdle", Random.Range(minRandomIdleTime, maxRandomIdleTime));
        }

        /* Sets the enable state of the spin and bet buttons */
        public override void SetInteractable(bool interactable)
        {
            buttonSpin.Enable(interactable);
            buttonDecreaseBet.Enable(interactable);
            buttonIncreaseBet.Enable(interactable);
        }

        void OnButtonHelpTouched()
        {
            // Works as a toggle. An open box that is not closing gets closed; otherwise the box is
            // shown, including while a close is running.
            if (boxHelp.IsActive() && IsNotClosingBoxHelp())
            {
                HideBoxHelp();
            }
            else
            {
                ShowBoxHelp();
            }
        }

        bool IsNotClosingBoxHelp()
        {
            // closeHelpAction is non-null while the close animation runs, from
            // RunHideHelpBoxAction until its finish callback.
            return closeHelpAction == null;
        }

        void ShowBoxHelp()
        {
            // A running close animation is left to finish, and the box opens after it.
            if(IsHelpBoxHideActionRunning())
            {
                ShowHelpBoxAfterHideAction();
            }
            else
            {
                RunShowHelpBoxAction();
            }
        }

        void HideBoxHelp()
        {
            // In the same way, a running open animation finishes before the close starts.
            if(IsHelpBoxShowActionRunning())
            {
                HideHelpBoxAfterShowAction();
            }
            else
            {
                RunHideHelpBoxAction();
            }            
        }

        bool IsHelpBoxShowActionRunning()
        {
            return openHelpAction != null;
        }

        void HideHelpBoxAfterShowAction()
        {
            // Registers HideBoxHelp to run when the open animation finishes.
            openHelpAction.OnFinish(nodeAction =>
            {
                HideBoxHelp();
            });
        }

        void RunHideHelpBoxAction()
        {
            buttonHelp.SetSprite("buttonHelp");
            Animation boxHelpAnimation = boxHelp.GetComponent<Animation>();
            // Playing the open animation in reverse closes the box. When it finishes, the box is
            // deactivated and the reference is cleared.
            closeHelpAction = NodeActionPlayAnimation
                .Create(boxHelpAnimation)
                .OnFinish(nodeAction =>
                    {
                        boxHelp.SetActive(false);
                        closeHelpAction = null;
                    })
                .SetReverse(true);
            RunAction(closeHelpAction);
        }

        bool IsHelpBoxHideActionRunning()
        {
            return closeHelpAction != null;
        }

        void ShowHelpBoxAfterHideAction()
        {
            closeHelpAction.OnFinish( action => {
                ShowBoxHelp();
            });
        }

        void RunShowHelpBoxAction()
        {
            buttonHelp.SetSprite("ButtonCloseHelp");
            // The box is activated before its animation starts, so the opening is visible.
            boxHelp.SetActive(true);
            var boxHelpAnimation = boxHelp.GetComponent<Animation>();
            openHelpAction = NodeActionPlayAnimation
                .Create(boxHelpAnimation)
                .OnFinish(nodeAction =>
                    {
                        // Clearing this reference marks the open animation as no longer running.
                        openHelpAction = null;
                    });
            RunAction(openHelpAction);
        }
    }
}
