/*
 * Abstract base for in-game scenes that keeps the seat, turn and game-state fields and maps them
 * onto PlayerList through LocalPlayer, CurrentPlayer and IsLocalPlayerTurn. The turn, seat and
 * player-count fields are only read here, so derived scenes have to fill them from server data. On
 * wake it stores the room's "r" variables and sets up the tips button. It subscribes to
 * double-or-nothing events only when that feature is enabled. A currency deletion with the tips
 * reason is turned into a sound and a toast. The back button and ExitGame both lead to the exit
 * popup.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections;
using UnityEngine;
using System.Text.RegularExpressions;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public abstract class BaseGameScene : Scene
	{
		// Sent from server

		protected byte currentGameState;
		protected byte currentTurn;
		protected byte currentStep;

		protected bool gameStarted;
		/// <summary>
		/// Starts true, so an exit popup opened before any game starts is given the stopped state.
		/// </summary>
		protected bool gameStopped = true;
		protected bool gameEnded;

		// Dynamic data from server
		protected int playerPosition; // Position of the local player
		protected int numPlayersGame;
        protected int maxPlayersGame;

		protected float roomTimeTurn;
		public long turnTimeGoal { get; protected set; }
		public long turnTimeProgressLeft { get; protected set; }
		public long turnTimeStart { get; protected set; }

		public bool HasManualAbsent = true;
		public bool HasChatButton = true;
		public bool HasMultiLocaleChat = true;

		protected bool requestActive;

		public List<string> PalomasMessages = new List<string>();

		public bool IsGameStarted() { return gameStarted; }
		public bool IsGameStopped() { return gameStopped; }
		public bool IsGameEnded() { return gameEnded; }

		public bool HasMinislotsButton { get; protected set; }

        /// <summary>
        /// Returns null whenever playerPosition falls outside the list; for example, with 3
        /// players, position 3 or -1 yields null.
        /// </summary>
        public UserVariables LocalPlayer
		{
			get
			{
				if (playerPosition >= 0 && playerPosition < PlayerList.Count)
				{
					return PlayerList[playerPosition];
				}
				else
				{
					return null;
				}

			}
		}

		public UserVariables CurrentPlayer
		{
			get
			{
				// currentTurn is a byte, so the first test always holds and only the upper bound
				// can reject a turn; turn 4 with 4 players gives null.
				if (currentTurn >= 0 && currentTurn < PlayerList.Count)
				{
					return PlayerList[currentTurn];
				}
				else
				{
					return null;
				}

			}
		}

		protected bool bLogoutOnRoomExit;
		/// <summary>
		/// Gets the usable user variables from the player list, excluding any other players
		/// that might be pending from reservations
		/// </summary>
		/// <returns>The usable user variables list.</returns>
		public List<UserVariables> GetUsableUserVariablesList()
		{
			List<UserVariables> list = new List<UserVariables>();
			// Entries whose TalsavikId is zero are left out of the result; every other entry keeps
			// its order.
			for (int i = 0; i < PlayerList.Count; ++i)
			{
				if (PlayerList[i].TalsavikId != 0) list.Add(PlayerList[i]);
			}
			return list;
		}

		#region Scene lifecycle

		protected override string GetChatWidgetName()
		{
			return "GameChat";
		}

		/// <summary>
		/// When multi-locale chat is on, user messages are accepted whatever their locale; every
		/// other case is left to the base rule.
		/// </summary>
		protected override bool OnCheckValidMessage(WidgetChat.LoggedChatMessage msg, string chatLocale)
		{
			if (msg.Type == WidgetChat.ChatMessageType.UserMessage && HasMultiLocaleChat)
			{
				return true;
			}
			else
			{
				return base.OnCheckValidMessage(msg, chatLocale);
			}
		}

		public override Scene.SceneType GetSceneType()
		{
			return Scene.SceneType.Game;
		}

		#endregion

		#region Scene actions

		public int NumPlayers
		{
			get { return numPlayersGame; }
		}

        public int MaxPlayers
        {
            get { return maxPlayersGame; }
        }

        public int PlayerPosition
		{
			get { return playerPosition; }
		}

		protected override void OnAwake()
		{
			base.OnAwake();

			// Takes a snapshot of the room's "r" variables when the scene wakes.
			gameClient.LastGameRoomVariables = gameClient.GetRoomVariables("r");
			gameClient.RequestServerTimeUpdate();

			GetChildButton("ButtonTips").Map(b =>
			{
				// A tip price of zero or less hides the button; otherwise touching it sends the
				// tips request.
				if (gameClient.GetPalomasTipPrice() <= 0)
				{
					b.SetActive(false);
				}
				else
				{
					b.OnTouched = bb => gameClient.PalomasTips();
				}
			});
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Applies the player status command the client has cached, if there is one.
			if (gameClient.CachedPlayerStatusCommand != null) OnReceivedPlayerStatus(gameClient.CachedPlayerStatusCommand);
		}

		protected override void PlayWelcome(bool initialLogin)
		{
			base.PlayWelcome(initialLogin);

			if (CurrentShouter != null)
			{
				CurrentShouter.QueueShout(CommonShouterKeys.WelcomeGame);
			}
		}

		protected override void RegisterServerCommands()
		{
			base.RegisterServerCommands();

			if (BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameFeaturesDoubleOrNothing)
			{
				SubscribeToServerExtension("doubleOrNothing.status", OnDoubleOrNothing);
				SubscribeToServerExtension("doubleOrNothing.execute", OnExecuteDoubleOrNothing);
			}

			SubscribeToServerEvent("campaign.grantFastPromo", OnReceivedCampaignGrantFastPromo);
		}

		protected override bool OnReceivedDeleteCurrency(string reason, long amount)
		{
			var res = base.OnReceivedDeleteCurrency(reason, amount);

			// Only a deletion the base did not handle, with the reason "tipsStewardess" in any
			// letter case, counts as a tip and is reported as handled. Every other case returns
			// false, including one the base did handle.
			if (!res && reason.Equals("tipsStewardess", StringComparison.InvariantCultureIgnoreCase))
			{
				OnReceivedPalomasTips(amount);
				return true;
			}
			else
			{
				return false;
			}
		}

		protected virtual void UpdatePalomasMessages()
		{
			// Localized strings matching the pattern are loaded only while the list is null or
			// empty. A non-empty result is kept for later calls, while an empty one is looked up
			// again on the next call.
			if (PalomasMessages == null || PalomasMessages.Count == 0)
			{
				PalomasMessages = Locales.Instance.GetMatching(new Wildcard("PalomaTips.Messages.*", RegexOptions.IgnoreCase));
			}
		}

		public string GetPalomasMessage()
		{
			UpdatePalomasMessages();

			// An empty string here makes OnReceivedPalomasTips skip the toast, although the sound
			// has already played.
			return PalomasMessages.Count > 0 ? PalomasMessages.PickRandom() : string.Empty;
		}

		protected virtual void OnReceivedPalomasTips(long amount)
		{
			// Play launch tips sound
			PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("launchTip", true);

			var message = GetPalomasMessage();

			// Notify the received tips
			if (!string.IsNullOrEmpty(message))
			{
				ToastManager.FireInfoToast(Locales.Instance.Get("PalomaTips.Title"), message);
			}
		}

		private void OnDoubleOrNothing(ISFSObject obj)
		{
			var next = obj.GetLong("nextWinl");

			var roomParameters = gameClient.GetRoomVariables("r");
			// Missing room variables count as a non-rookie room.
			var isRookie = roomParameters != null && roomParameters.GetBool("rookie", false);

			// The popup is scheduled, one second later, only for a player who is not new, in a
			// non-rookie room, with a next prize above zero.
			if (!gameClient.IsNewPlayer && next > 0 && !isRookie)
			{
				StartCoroutine(OpenDoubleOrNothingPopup(next, 1f));
			}
		}

		private void OnExecuteDoubleOrNothing(ISFSObject obj)
		{
			var result = obj.GetBool("result");
			var prize = obj.GetLong("winl");
			var next = obj.GetLong("nextWinl");

			// The result goes to the popup instance already on screen, which is looked up by its
			// clone name.
			GetWidget<PopupDoubleOrNothing>("PopupDoubleOrNothing(Clone)").HandleResult(result, prize, next);
		}

		protected virtual IEnumerator OpenDoubleOrNothingPopup(long nextPrize, float delay)
		{
			yield return new WaitForSeconds(delay);
			// Checks again after the delay, so several status events close together open only one
			// popup.
			var popup = GameObject.Find("PopupDoubleOrNothing(Clone)");
			if (popup == null)
			{
				OpenPopupUnique<PopupDoubleOrNothing>(p => p.Init(nextPrize, nextPrize));
			}
		}

		#endregion

		#region Scene navigation

		public override bool OnBackButtonPressed()
		{
			bool res = base.OnBackButtonPressed();
			bool hideButtons = TaldaRio.Settings.DefaultGameServerSettings.Options.RookieHideButtons;

			// With RookieHideButtons set, a back press in a rookie room opens no exit popup and
			// stays unhandled. Otherwise an unhandled press opens the exit popup and is reported
			// as handled.
			if (hideButtons)
			{
				ISFSObject parameters = gameClient.GetRoomVariables("r");
				bool rookie = parameters != null && parameters.GetBool("rookie", false);
				if (!res && !rookie)
				{
					ExitGame();
					res = true;
				}
			}
			else
			{
				if (!res)
				{
					ExitGame();
					res = true;
				}
			}

			return res;
		}

		#endregion

		#region Game actions

		public virtual void ExitGame(bool bPendingLogout = false)
		{
			// Records whether a logout should follow leaving the room, to be read when the exit
			// finishes.
			bLogoutOnRoomExit = bPendingLogout;

			OpenPopupExitGame();
		}

		protected virtual void OpenPopupExitGame()
		{
			OpenPopup<PopupExitGame>(p => p.Init(gameStopped));
		}

		/// <summary>
		/// InitGame, ShowLeaveEmptyGamePopup, OnReceivedMinilobby and OnReceivedGameSettings have
		/// empty bodies here, so they do nothing unless a derived scene overrides them.
		/// </summary>
		protected virtual void InitGame(int maxPlayers)
		{
		}

		public bool IsLocalPlayerTurn()
		{
			return IsLocalPlayerTurn(currentTurn);
		}

		public bool IsLocalPlayerTurn(int turn)
		{
			// The int overload compares seats, while the long overload compares against the local
			// player's TalsavikId.
			return playerPosition == turn;
		}

		public bool IsLocalPlayerTurn(long turn)
		{
			return gameClient.GetPlayerTalsavikId() == turn;
		}

		protected override void OnReceivedLobbyUserVariables(ServerCommand command)
		{
			// Parses the command into a separate UserVariables so that the player id, TalsavikId
			// and nickname are cached before the base handler runs.
			var b = new UserVariables();
			b.UpdateUser(command);
			gameClient.SetCachedTalsavikId(b.PlayerId, b.TalsavikId, b.NickName);

			base.OnReceivedLobbyUserVariables(command);

			// The match is ordinal and case-sensitive.
			if ("LEAVE_EMPTY_GAME".Equals(b.EconomicLogType))
			{
				ShowLeaveEmptyGamePopup();
			}
		}

		protected virtual void ShowLeaveEmptyGamePopup()
		{
		}

		#endregion

		#region Server calls

		public virtual void OnReceivedMinilobby(List<Hashtable> rooms)
		{
		}

		public virtual void OnReceivedGameSettings(Hashtable settings)
		{
		}

		#endregion
	}
}
