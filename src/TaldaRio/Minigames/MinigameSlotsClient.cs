/*
 * Builds the slot machine's bet list from the server config. Each configured value is a percentage
 * of the player's balance in the bet currency. That percentage is turned into a whole amount and
 * clamped to the config's minimum and maximum bet.
 */
using TaldaRio.REST.Minigames;
using System;
using System.Collections.Generic;

namespace TaldaRio.Minigames
{
    public class MinigameSlotsClient : MinigameClient
    {

        public MinigameSlotsClient(string minigameUid, ClientInitializedHandler OnInitialized) : base(minigameUid, OnInitialized)
        {
           
        }

        protected override void InitializeBets(ConfigMinigameResponseWrapper minigameConfig)
        {
            // Bets are built once; any later config is ignored while bets is set.
            if(bets != null)
            {
                return;
            }

            List<AvailableBetWrapper> _availableBets = new List<AvailableBetWrapper>();

            foreach(float currentBet in minigameConfig.Config.Bets)
            {
                _availableBets.Add(GetBetWrapper(currentBet, minigameConfig));
            }

            bets = _availableBets.ToArray();

            // DefaultBet is set only when the config marks a bet, and it uses the same percentage
            // rule.
            if(minigameConfig.Config.HasBet)
            {
                DefaultBet = GetBetWrapper(minigameConfig.Config.Bet, minigameConfig);
            }
        }

        private AvailableBetWrapper GetBetWrapper(float bet, ConfigMinigameResponseWrapper minigameConfig)
        {
            // For all currencies is: UserBalance * % / 100
            long userBalanceOfCurrency;
            if(minigameConfig.Config.CurrencyTypeBet == MinigameConfigWrapper.CurrencyType.COINS)
            {
                userBalanceOfCurrency = minigameConfig.Extract.Coins;
            }
            else // == MinigameConfigWrapper.CurrencyType.CREDITS
            {
                userBalanceOfCurrency = minigameConfig.Extract.Credits;
            }

            // Dividing before multiplying drops the balance's last two digits: a balance of 1234
            // and a bet of 10 give 12 * 10 = 120. Any balance under 100 gives 0, which the clamp
            // below raises to MinBet. Convert.ToInt64 rounds the percentage to a whole number.
            long betValue = (userBalanceOfCurrency / 100) * Convert.ToInt64(bet);

            // Clamps the value into MinBet..MaxBet. With MinBet 50 and MaxBet 100, 120 becomes 100
            // and 0 becomes 50.
            long betValueValidated = Math.Min(Math.Max(betValue, minigameConfig.Config.MinBet), minigameConfig.Config.MaxBet);

            return new AvailableBetWrapper(betValueValidated, minigameConfig.Config.CurrencyTypeBet);
        }
    }
}
