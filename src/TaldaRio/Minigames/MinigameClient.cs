/*
 * Loads a minigame's configuration and plays it on the server. The constructor asks for the config
 * without a bet, and that reply supplies the bet list. One more request follows for each other
 * bet, and the reply count must match the request count before OnInitialized(true) fires. Each
 * reply's prizes are stored as BetBenefits in bet-list order, so a bet index selects both a bet
 * and its benefits. Plays by bet index or by ticket turn the server reply into a MinigameReward
 * for the caller, and the currency check compares the bet against the player's coins or credits.
 */
using TaldaRio.REST.Minigames;
using System.Linq;
using System.Collections.Generic;
using System;

namespace TaldaRio.Minigames
{

	public class MinigameClient
	{
		public delegate void ClientInitializedHandler(bool success);

		public delegate void PlayBetResultHandler(MinigameReward reward);

		protected string minigameUid;

		protected AvailableBetWrapper[] bets;

		protected ClientInitializedHandler OnInitialized;
		
		private int launchedRequests = 0;
		private int receivedResponses = 0;

		private List<BetBenefits> rewards = new List<BetBenefits> ();
		private List<int> rewardBetOrder = new List<int> ();

		public AvailableBetWrapper DefaultBet { get; protected set; }
		public PlayMinigameResponseWrapper PlayLastBetResponse { get; private set; }
		public MinigameConfigWrapper Config { get; private set; }

		private GameClient gameClient = null;

		public MinigameClient (string minigameUid, ClientInitializedHandler OnInitialized)
		{
			this.minigameUid = minigameUid;
			// A null callback is replaced by an empty delegate so OnInitialized can be invoked
			// without checks.
			this.OnInitialized = OnInitialized ?? delegate {};

			this.gameClient = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
		
			RequestMinigameConfiguration (-1L);
		}
		
		//When we have previously got a minigame config, for example, from Events init event
		public MinigameClient (string minigameUid, ConfigMinigameResponseWrapper config)
		{
			this.minigameUid = minigameUid;
			this.OnInitialized = delegate {};
			this.gameClient = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;

			// OnInitialized is an empty delegate here, so no one is notified; requests for the
			// other bets are still launched.
			OnSuccessfulMinigameConfigReceived(-1L, config);
		}

		private void RequestMinigameConfiguration(long bet)
		{
			// The counter is raised before the call so the request is already counted when its
			// reply comes in.
			launchedRequests++;
			Api.GetMinigameConfig(minigameUid, bet, (success, minigameConfig) => OnMinigameConfigReceived(bet, success, minigameConfig));
		}

		private void OnMinigameConfigReceived(long bet, bool success, ConfigMinigameResponseWrapper minigameConfig)
		{
			if(success == false)
			{
				// A failed reply isn't added to receivedResponses, so the two counts can't become
				// equal and OnInitialized(true) is not reported.
				OnInitialized(false);
				return;
			}

			receivedResponses++;

			OnSuccessfulMinigameConfigReceived(bet, minigameConfig);
		}

		private void OnSuccessfulMinigameConfigReceived (long bet, ConfigMinigameResponseWrapper minigameConfig)
		{
			//If we have no bet previously, the minigame config has been requested without bet
			//We have to parse the configuration for the first time, and request the rest of bets configuration
			if(bet == -1L)
			{
				InitializeBets(minigameConfig);
				
				// The reply to the request without a bet is filed under the first bet's amount, so
				// that amount is skipped when requesting the rest.
				bet = bets[0].Bet;
				
				RequestsOtherBetsConfiguration(bet, minigameConfig);
			}
			
			InitializeConfig(minigameConfig);
			
			AddRewardForBet(bet, minigameConfig.Prizes);
			
			// With three bets, the first reply makes received 1 and launches two more requests
			// (launched 3); initialization is reported when the third reply arrives.
			if(launchedRequests == receivedResponses)
			{
				OnInitialized(true);
			}
		}

		protected virtual void InitializeBets (ConfigMinigameResponseWrapper minigameConfig)
		{
			// Only the first config sets bets and DefaultBet, and later replies can't replace
			// them.
			if (bets != null) 
			{
				return;
			}

			bets = minigameConfig.Config.AvailableBets;
		
			if(minigameConfig.Config.HasBet)
			{
				DefaultBet = new AvailableBetWrapper(Convert.ToInt64(minigameConfig.Config.Bet), minigameConfig.Config.CurrencyTypeBet);
			}
		}

		protected virtual void InitializeConfig (ConfigMinigameResponseWrapper minigameConfig)
		{
			if (Config != null) 
			{
				return;
			}

			Config = minigameConfig.Config;
		}

		private void RequestsOtherBetsConfiguration (long betToExclude, ConfigMinigameResponseWrapper minigameConfig)
		{
			foreach(AvailableBetWrapper bet in bets)
			{	
				if(bet.Bet == betToExclude) 
				{
					continue;
				}
				
				RequestMinigameConfiguration (bet.Bet);
			}
		}

		private void AddRewardForBet (long bet, BenefitWrapper[] benefits)
		{
			// Rewards are kept in bet order whatever the reply order, so once every reply is in,
			// GetBenefitsForBetIndex maps an index to the n-th bet.
			int order = Array.FindIndex (bets, b => b.Bet == bet);
			// The position is the number of stored bets that come earlier in the list. E.g. with
			// bets 10, 50, 100 and replies arriving for 10, 100, 50, the order list grows [0],
			// [0,2], [0,1,2]. An unknown bet gets order -1 and goes first.
			int position = rewardBetOrder.Count (o => o < order);
			rewardBetOrder.Insert (position, order);
			rewards.Insert (position, new BetBenefits (bet, benefits));
		}

		public AvailableBetWrapper[] GetAvailableBets()
		{
			// A new array is returned, so callers can't reorder the client's own list.
			return bets.ToArray ();
		}

		public BetBenefits GetBenefitsForBetIndex (int betIndex)
		{
			// Until every reply is in, an index may land on a different bet or fall out of range
			// and return null.
			if(betIndex < 0 || betIndex >= rewards.Count) 
			{
				return null;
			}

			return rewards [betIndex];
		}

		public void PlayWithBetIndex(int betIndex, PlayBetResultHandler Handler, string roomName = "")
		{
			// An out-of-range index returns without ever calling Handler.
			if(betIndex < 0 || betIndex >= bets.Length) 
			{
				return;
			}
			
			Api.PlayMinigame(minigameUid, bets [betIndex].Bet, (success, playBetResponse) =>
			                         {
				// The raw response is kept even on failure. A failure gives Handler null, and a
				// reply with neither prize nor spin gives MinigameReward.NO_REWARD.
				PlayLastBetResponse = playBetResponse;

				if(success == false)
				{
					Handler(null);
					return;
				}

				if(playBetResponse.HasPrize || playBetResponse.HasSpin)
				{
					PlayBetHandleResponse(playBetResponse, Handler);
				}
				else
				{
					Handler(MinigameReward.NO_REWARD);
				}
			}, roomName);
		}

		public void PlayWithTicket(
			int ticketId, 
			PlayBetResultHandler Handler,
			string roomName = "",
			string extraInfo = "")
		{
			// Results are handled the same way as in PlayWithBetIndex, but the play is identified
			// by ticket id and extraInfo is passed along.
			Api.PlayUsingTicket(ticketId, (success, playBetResponse) =>
			{
				PlayLastBetResponse = playBetResponse;
				
				if(success == false)
				{
					Handler(null);
					return;
				}
				
				if(playBetResponse.HasPrize || playBetResponse.HasSpin)
				{
					PlayBetHandleResponse(playBetResponse, Handler);
				}
				else
				{
					Handler(MinigameReward.NO_REWARD);
				}
			}, roomName, extraInfo);
		}
		
		private void PlayBetHandleResponse(PlayMinigameResponseWrapper playBetResponse, PlayBetResultHandler Handler)
		{
			//Invoke Handler
			if (playBetResponse.HasPrize)
			{
				Handler(new MinigameReward (playBetResponse.Prize.Value, playBetResponse.Prize));
			}
			else if(playBetResponse.HasSpin)
			{
				Handler(new MinigameReward (playBetResponse.Spin.Bet, 
				                            playBetResponse.Spin.Prize,
				                            playBetResponse.Spin.SpinResult));
			}
		}

		public bool UserHasEnoughCurrencyForBetWithIndex (int betIndex, bool knockDecisionPointIfNot)
		{
			// A missing bet list, a bad index or a null entry counts as not affordable.
			if(betIndex < 0 || bets == null || betIndex >= bets.Length || bets[betIndex] == null) 
			{
				return false;
			}

			MinigameConfigWrapper.CurrencyType requiredType = bets [betIndex].CurrencyType;
			long requiredAmount = bets [betIndex].Bet;

			if(UserHasEnoughCurrency(requiredType, requiredAmount)) 
			{
				return true;
			}
			else
			{
				if(knockDecisionPointIfNot)
				{
					KnockNoCurrencyDecisionPoint(requiredType);
				}
			
				return false;
			}
		}

		private void KnockNoCurrencyDecisionPoint (MinigameConfigWrapper.CurrencyType requiredType)
		{
			switch(requiredType)
			{
				case MinigameConfigWrapper.CurrencyType.COINS:
					CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_COINS);
					break;
				
				case MinigameConfigWrapper.CurrencyType.CREDITS:
					CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_CREDITS);
					break;
			}
		}

		private bool UserHasEnoughCurrency (MinigameConfigWrapper.CurrencyType requiredType, long requiredAmount)
		{
			switch(requiredType)
			{
				case MinigameConfigWrapper.CurrencyType.COINS:
					return gameClient.Player.UserVariables.Coins >= requiredAmount;
				
				case MinigameConfigWrapper.CurrencyType.CREDITS:
					return gameClient.Player.UserVariables.Credits >= requiredAmount;
				
				// Currency types other than coins and credits are never affordable.
				default:
					return false;
			}
		}

	} // class MinigameClient

} // namespace TaldaRio.Minigames
