/*
 * Links a MinigameUi found among the node's children to a MinigameClient. On awake it subscribes
 * to the UI's events and, unless InitializeOnAwake is off, creates the client. Once the client
 * reports success, the UI gets the bets and paytable and ShowMinigame runs. A user action checks
 * the selected bet's currency, makes the UI non-interactive, subtracts the bet locally, disables
 * player notifications and plays the bet; the reply becomes SetReward or a NO_RESPONSE error.
 * Notifications come back when the reward is shown or the node goes inactive.
 */
using TaldaRio.REST.Minigames;
using TaldaRio.Minigames;
using TaldaRio.REST;
using TaldaRio.Model;

namespace TaldaRio.Minigames
{
	
	public class Minigame : Node
	{
		public string MinigameUid;
		
		public bool InitializeOnAwake = true;
		
		protected MinigameClient client;
		protected MinigameUi ui;
		
		protected int selectedBet;
		
		protected bool initialized = false;
		private bool haveNotifactionMutex = false;

		private string roomName = string.Empty;
		
		protected override void OnAwake()
		{
			base.OnAwake();

			ui = GetComponentInChildren<MinigameUi>();
			
			if (ui != null) 
			{
				ui.OnAction += OnUserStartAction;
				ui.OnBetSelected += OnUserSelectedBet;
				ui.OnRewardShown += OnRewardShown;
			}
			
			if(InitializeOnAwake)
			{
				Init(this.MinigameUid);
			}
		}
		
		public void Init(string miniGameUid = null)
		{
			// A null argument keeps the MinigameUid already set on the component.
			if(miniGameUid != null)
			{
				MinigameUid = miniGameUid;
			}

			InitClient();
		}
		
		protected virtual void InitClient()
		{
			// Creating the client starts its configuration requests at once, and
			// OnClientInitialized runs only after every reply has come back.
			client = new MinigameClient(MinigameUid, OnClientInitialized);
		}

		public virtual void SetRoomName(string roomName = "")
		{
			this.roomName = roomName;
		}

		protected virtual void OnUserSelectedBet(int bet, bool shuffle)
		{
			selectedBet = bet;
			
			ui.SetBenefits (client.GetBenefitsForBetIndex (bet));
		}
		
		protected virtual void OnUserStartAction()
		{
			// Passing true lets the client knock a no-currency decision point when the check
			// fails; nothing else happens here in that case.
			if(client.UserHasEnoughCurrencyForBetWithIndex(selectedBet, true))
			{
				ui.SetInteractable(false);
				
				UpdateLocalPlayerEconomy();
				
				GrabNotificationMutex();
				
				PlayBet(roomName);
			}
		}
		
		protected virtual void PlayBet(string roomName = "")
		{
			client.PlayWithBetIndex(selectedBet,OnPlayWithBetResponse, roomName);
		}
		
		private void UpdateLocalPlayerEconomy ()
		{
			AvailableBetWrapper availableBet = client.GetAvailableBets () [selectedBet];

			if (availableBet.CurrencyType == MinigameConfigWrapper.CurrencyType.COINS) 
			{
				gameClient.Player.UserVariables.IncrementCurrency (CurrencyType.Coins, -availableBet.Bet, false);
			} 
			else if (availableBet.CurrencyType == MinigameConfigWrapper.CurrencyType.CREDITS) 
			{
				gameClient.Player.UserVariables.IncrementCurrency (CurrencyType.Credits, -availableBet.Bet, false);
			}
		}

		protected void GrabNotificationMutex()
		{
			// The flag keeps DisableNotifications and EnableNotifications paired, so repeated
			// grabs or frees do nothing.
			if(!haveNotifactionMutex)
			{
				gameClient.Player.DisableNotifications();
				haveNotifactionMutex = true;
			}
		}
		
		protected void FreeNotificationsMutex()
		{
			if(haveNotifactionMutex)
			{
				gameClient.Player.EnableNotifications(false, true);
				haveNotifactionMutex = false;
			}
		}
		
		protected virtual void OnRewardShown()
		{
			FreeNotificationsMutex();
		}
		
		protected virtual void OnPlayWithBetResponse(MinigameReward reward)
		{
			if(ui == null)
			{
				return;
			}
			
			// Null means the request failed, while MinigameReward.NO_REWARD is a real value and
			// still goes to SetReward.
			if(reward == null)
			{
				ui.SetError(MinigameErrors.NO_RESPONSE);
				return;
			}

			ui.SetReward(reward);
		}
		
		protected virtual void OnClientInitialized(bool success)
		{
			// On failure nothing is shown and initialized stays false.
			if(success && ui != null)
			{
				ui.InitializeAvailableBets(client.DefaultBet, client.GetAvailableBets());
				ui.InitializePaytable(client.Config.PaytableData);
				
				initialized = true;
				
				ShowMinigame();
			}
		}
		
		protected virtual void ShowMinigame()
		{
			
		}
		
		protected virtual void ResetState()
		{
			ui.ResetState();
		}
		
		protected override void OnActiveChanged (bool active)
		{
			if (active == false)
			{
				FreeNotificationsMutex ();
			}
		}
	} // class Minigame
	
} //namespace TaldaRio.Minigames
