/*
 * Slot minigame controller. It creates a MinigameSlotsClient and plays the selected bet index with
 * sounds. After the reward is shown, it syncs the player's local coin or credit balance to the
 * balance the server returned, then resets the screen.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Minigames
{
    public class MinigameSlotsV2 : Minigame
    {
        protected override void OnStart()
        {
            base.OnStart();
            
            var boxHelp = GetChildGameObject("BoxHelp");
            boxHelp.Map(o => o.SetActive(false));
        }

        protected override void InitClient()
        {
            // The client is built with this minigame's id and calls OnClientInitialized when it is
            // ready.
            client = new MinigameSlotsClient(MinigameUid, OnClientInitialized);
        }

        protected override void PlayBet(string roomName = "")
        {
            client.PlayWithBetIndex(selectedBet, OnPlayWithBetResponse, roomName);
            PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("wheelSlots");
        }

        protected virtual void OnAnimationEvent(string eventName, int currentTarget)
		{
			PSLog.L(CommonLogCategories.Minigames).Invoke(PSLog.Format("Animation event: {0}", eventName));
        }

        protected override void OnActiveChanged(bool active)
        {
            base.OnActiveChanged(active);
            // A reset runs only when the minigame becomes active again after initialization.
            if (active && initialized)
            {
                ResetState();
            }
        }

        protected override void OnPlayWithBetResponse(REST.Minigames.MinigameReward reward)
        {
            base.OnPlayWithBetResponse(reward);
            
            if (reward != null)
            {
                PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("winMiniSlots");
            }
            else
            {
                PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("stopSlot");
            }
        }

        protected override void OnRewardShown()
        {
            // Balances are synced only when the last play response carried an extract, and only
            // for the currency of the selected bet.
            if (client.PlayLastBetResponse != null && client.PlayLastBetResponse.Extract != null)
            {
                REST.Minigames.AvailableBetWrapper currentSelectedBet = client.GetAvailableBets()[selectedBet];
                if (currentSelectedBet.CurrencyType == REST.Minigames.MinigameConfigWrapper.CurrencyType.COINS)
                {
                    // Applies the difference rather than setting the total. For example, server
                    // coins of 1200 against local coins of 1000 increment by 200; a lower server
                    // value gives a negative increment.
                    long dif = client.PlayLastBetResponse.Extract.Coins - gameClient.Player.UserVariables.Coins;
                    gameClient.Player.UserVariables.IncrementCurrency(CurrencyType.Coins, dif, false);
                }
                else if (currentSelectedBet.CurrencyType == REST.Minigames.MinigameConfigWrapper.CurrencyType.CREDITS)
                {
                    long dif = client.PlayLastBetResponse.Extract.Credits - gameClient.Player.UserVariables.Credits;    
                    gameClient.Player.UserVariables.IncrementCurrency(CurrencyType.Credits, dif, false);
                }
            }
            
            
            base.OnRewardShown();
            ResetState();
        }
        
    }
}
