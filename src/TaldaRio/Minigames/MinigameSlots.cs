/*
 * Runs the slot-machine minigame. It creates a MinigameSlotsClient and sends the selected bet
 * index to the server when a bet is played. It answers the server's reply with the push animation
 * and either a win sound or a stop sound. After the reward has been shown, it sets the local coin
 * or credit balance to the balance the server returned, then resets itself and the animation
 * controller. Animation events from the controller arrive through OnAnimationEvent, which here
 * only logs them.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Minigames
{
    public class MinigameSlots : Minigame
    {
        private MinigameSlotsAnimationController animationController;

        protected override void OnAwake()
        {
            base.OnAwake();
            // The animation controller is expected on the same GameObject, because OnStart,
            // ResetState and the bet response all call it.
            animationController = GetComponent<MinigameSlotsAnimationController>();
        }

        protected override void OnStart()
        {
            base.OnStart();
            animationController.OnEvent += OnAnimationEvent;
            // The help box starts hidden: SetActive(false) is applied through Map to the child
            // named BoxHelp.
            GetChildGameObject("BoxHelp").Map(o => o.SetActive(false));
        }

        protected override void InitClient()
        {
            client = new MinigameSlotsClient(MinigameUid, OnClientInitialized);
        }

        protected override void PlayBet(string roomName = "")
        {
            client.PlayWithBetIndex(selectedBet, OnPlayWithBetResponse, roomName);
            PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("wheelSlots", true);
        }


        protected virtual void OnAnimationEvent(string eventName, int currentTarget)
        {
            PSLog.L(CommonLogCategories.Minigames).Invoke(PSLog.Format("Animation event: {0}", eventName));
        }

        protected override void ResetState()
        {
            base.ResetState();
            animationController.ResetState();
        }

        protected override void OnActiveChanged(bool active)
        {
            base.OnActiveChanged(active);

            // Resets only when the game becomes visible again after the client has initialized, so
            // a reopened machine starts from idle.
            if (active && initialized)
            {
                ResetState();
            }
        }

        protected override void OnPlayWithBetResponse(REST.Minigames.MinigameReward reward)
        {
            base.OnPlayWithBetResponse(reward);

            // A non-null reward starts the push animation and the win sound. A null reward only
            // plays the stop sound.
            if (reward != null)
            {
                animationController.FireToTargetWithReward(reward);
                PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("winMiniSlots", true);
            }
            else
            {
                PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("stopSlot", true);
            }
        }

        protected override void OnRewardShown()
        {
            if (client.PlayLastBetResponse != null && client.PlayLastBetResponse.Extract != null)
            {
                REST.Minigames.AvailableBetWrapper selectedBetWrapper = client.GetAvailableBets()[selectedBet];
                if (selectedBetWrapper.CurrencyType == TaldaRio.REST.Minigames.MinigameConfigWrapper.CurrencyType.COINS)
                {
                    // Adds the gap between the server's balance and the local one, so the local
                    // value ends equal to the server's. For example, server 1500 and local 1200
                    // give an increment of 300. Only the currency of the selected bet is synced.
                    long coinDifference = client.PlayLastBetResponse.Extract.Coins - gameClient.Player.UserVariables.Coins;
                    gameClient.Player.UserVariables.IncrementCurrency(CurrencyType.Coins, coinDifference, false);
                }
                else if (selectedBetWrapper.CurrencyType == TaldaRio.REST.Minigames.MinigameConfigWrapper.CurrencyType.CREDITS)
                {
                    long coinDifference = client.PlayLastBetResponse.Extract.Credits - gameClient.Player.UserVariables.Credits;
                    gameClient.Player.UserVariables.IncrementCurrency(CurrencyType.Credits, coinDifference, false);
                }
            }

            // The base handling runs after the balance update, and then the machine returns to
            // idle.
            base.OnRewardShown();
            ResetState();
        }
    }
}
