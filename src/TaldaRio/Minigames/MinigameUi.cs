/*
 * Base for minigame screens. Minigame subscribes to the three events and drives the screen through
 * the abstract setters, while a concrete screen reports user input through the protected Trigger
 * methods. Each event starts with an empty delegate, so triggering it with no subscribers does
 * nothing instead of failing.
 */
using TaldaRio.Model.Store;
using TaldaRio.REST.Minigames;

namespace TaldaRio.Minigames
{
    public abstract class MinigameUi : Node
    {
        public delegate void BetSelectedHandler(int bet, bool shuffle);
        public delegate void ActionHandler();
        public delegate void RewardShownHandler();

        public event BetSelectedHandler OnBetSelected = delegate { };
        public event ActionHandler OnAction = delegate { };
        public event RewardShownHandler OnRewardShown = delegate { };

        public abstract void InitializeAvailableBets(
        	AvailableBetWrapper defaultBet,
            AvailableBetWrapper[] bets);
        public abstract void SetReward(MinigameReward reward);
        public abstract void SetRewardVisible(bool visible);
        public abstract void SetError(MinigameErrors error);
        public abstract void SetErrorVisible(bool visible);
        public abstract void SetInteractable(bool interactable);

        public virtual void ResetState()
        {
            // The default reset hides any error and makes the screen interactive again; overrides
            // such as ExtraBonusMinigameUi call this first.
            SetErrorVisible(false);
            
            SetInteractable(true);
        }
        
        protected void TriggerOnAction()
        {
            OnAction();
        }

        protected void TriggerOnBetSelected(int bet, bool shuffle = false)
        {
            OnBetSelected(bet, shuffle);
        }
        
        protected void TriggerOnRewardShown()
        {
            OnRewardShown();
        }
        
        public virtual void SetButtonsActive(bool active)
        {
            // Some minigames like horse races may have more buttons like 
            // PLAY Another one
        }

        public virtual void InitializePaytable(PaytableDataWrapper paytableData)
        {
	        //Some minigames have paytable, others don't
        }

        /// <summary>
        /// Minigame.OnUserSelectedBet calls this with the chosen bet's benefits, which can be null
        /// when the index has no entry.
        /// </summary>
        public virtual void SetBenefits(BetBenefits benefits)
        {
	        //Some minigames have benefits table, other don't
        }
        
        public virtual void InitializePaymentMinigame(CurrencyPack pack)
        {
	        //Some minigames let the user buy the Bet
        }
    }
	
} // namespace TaldaRio.Minigames
