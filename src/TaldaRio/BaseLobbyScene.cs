/*
 * Lobby scene that shows the cached player and game counts, opens the welcome and rate popups on
 * start and asks the client for the private, pairs and fast game items. It subscribes to server
 * events for lobby notices, fast promos, room invites, server changes and tournament results, and
 * each of these ends in a popup, a host migration or a flag. Invites and server-change events
 * share GetHostItemFromParameters. Accepting an invite then passes through CheckOrChangeServer, so
 * the reply is sent only once the client is on the inviting host. Joining a room moves straight to
 * the game scene.
 */
using Sfs2X.Entities.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Tournaments;

namespace TaldaRio
{
	public class BaseLobbyScene : Scene
	{
		/// <summary>
		/// Inspector defaults; OnStart replaces all three with the names from the project settings.
		/// </summary>
		public string GameSceneName = "GameScene";
		public string TabletGameSceneName = "GameScene";
		public string AspectRatio4x3GameSceneName = "GameScene";

		private tk2dTextMesh labelNumPlayers;
		private tk2dTextMesh labelNumGames;
		private float lastInteraction;

		protected WidgetSpecialOffer specialOffer;

		public override Scene.SceneType GetSceneType()
		{
			return Scene.SceneType.Lobby;
		}

		protected override string GetChatWidgetName()
		{
			return "LobbyChat";
		}

		public virtual void ChangeRouletteWidgetState()
		{

		}

		protected override void OnAwake()
		{
			base.OnAwake();

			lastInteraction = Time.time;

			labelNumPlayers = this.GetChildWidget<tk2dTextMesh>("LabelNumPlayers");
			labelNumGames = this.GetChildWidget<tk2dTextMesh>("LabelNumGames");

			// The labels are filled only when both exist; they start from the client's last
			// counts, and each lobby pong updates them.
			if (labelNumPlayers != null && labelNumGames != null)
			{
				labelNumPlayers.text = gameClient.LastPLayers.ToString();
				labelNumGames.text = gameClient.LastGames.ToString();
			}
		}

		protected virtual IEnumerator WaitForCampaigns()
		{
			float timer = 0;
			// Waits frame by frame, for up to about 4 seconds of frame time, until campaignList is
			// set.
			while (campaignList == null && timer < 4)
			{

				yield return null;
				timer += Time.deltaTime;
			}

			if (campaignList == null && timer < 4)
			{
				campaignList = new List<ISFSObject>();
			}
		}

		protected override List<IEnumerator> GetTravelCompleteTasks()
		{
			var list = base.GetTravelCompleteTasks();

			if (!CampaignManager.GameFeaturesV2Campaigns)
			{
				// When the V2 campaign feature is off, the campaign wait is placed first in the
				// travel-complete task list.
				list.Insert(0, WaitForCampaigns());
			}

			return list;
		}

		protected override void PlayWelcome(bool initialLogin)
		{
			base.PlayWelcome(initialLogin);

			if (initialLogin && CurrentShouter != null)
			{
				CurrentShouter.Shout(CommonShouterKeys.Welcome);
			}
		}

		protected override void OnStart()
		{
			base.OnStart();

			var project = BaseSettings<ProjectSettings>.GetInstance();
			GameSceneName = project.SceneSettings.GameSceneName;
			TabletGameSceneName = project.SceneSettings.TabletGameSceneName;
			AspectRatio4x3GameSceneName = project.SceneSettings.AspectRatio4x3GameSceneName;

			OpenPopupWelcome();
			OpenPopupRateApp();

			// The create-game popup reads these items from the client's cache when it opens.
			gameClient.RequestPrivateGameItem();
			gameClient.RequestPairsGameItem();
			gameClient.RequestFastGameItem();

			// A match list is requested with arguments 0 and 20 only when the friends feature is
			// on, the previous scene type includes Game, and the current match list is not empty.
			if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends() && Utils.IsEnumFlagPresent(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType, Scene.SceneType.Game) && PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.MatchList.Count() > 0)
			{
				PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestMatchList(0, 20);
			}
		}

		public override bool OnBackButtonPressed()
		{
			var res = base.OnBackButtonPressed();

			// When the base does not handle the press and no webview popup is open, a confirmation
			// dialog appears. Choosing Ok moves the Android activity to the background with
			// moveTaskToBack instead of quitting.
			if (!res && !IsPopupOpen<PopupWebview>())
			{
				ShowDialog(string.Empty, "PopupGeneric.Exit", c =>
				{
					if (c == PopupGeneric.ResultCode.Ok)
					{
						AndroidJavaObject jo = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
						jo.Call<bool>("moveTaskToBack", true);

						res = true;
					}
				});
			}

			return res;
		}

		protected override void RegisterServerCommands()
		{
			base.RegisterServerCommands();

			SubscribeToServerEvent("lobby.window", OnReceivedLobbyWindow);
			SubscribeToServerEvent("campaign.grantFastPromo", OnReceivedCampaignGrantFastPromo);
			SubscribeToServerEvent("room.invite", OnReceivedRoomInvite);
			SubscribeToServerEvent("lobby.changeServer", OnReceivedLobbyChangeServer);

			SubscribeToServerEvent("tournament.next", OnReceivedTournamentNext);
			SubscribeToServerEvent("tournament.winTournament", OnReceivedTournamentWinTournament);
			SubscribeToServerEvent("tournament.winRound", OnReceivedTournamentWinRound);
			SubscribeToServerEvent("tournament.loseRound", OnReceivedTournamentLoseRound);

			// The handler for this extension has an empty body, so its responses are received and
			// ignored.
			SubscribeToServerExtension("store.itemsByEquipmentType", (parms) =>
			{

			});
		}

		private void OnReceivedLobbyWindow(ServerCommand command)
		{
			var b = command.SmartFoxEvent;
			var parameters = (SFSObject)b.Params["params"];

			var type = parameters.GetString("t", string.Empty);
			var keys = parameters.GetStringArray("x", null);

			// Without a type, or without at least one key, nothing is shown. The first key is the
			// message, and the second, if present, is the amount; an amount that cannot be
			// converted becomes 0.
			if (string.IsNullOrEmpty(type) || keys == null || keys.Length < 1) return;

			var message = keys[0];
			var amount = keys.Length > 1 ? keys[1].Convert<int>(0) : 0;

			PopupSystem.CustomType popupType = PopupSystem.CustomType.SimpleMessage;

			if (type.EqualsIgnoreCase("login.extracoins"))
			{
				popupType = PopupSystem.CustomType.LobbyCoins;
				// The amount is taken off first, with the third argument false, and added back
				// with true when the popup's callback runs. For example, keys of "msg" and "500"
				// lower coins by 500 and then raise them by 500 once the popup's callback runs.
				gameClient.Player.UserVariables.IncrementCurrency(CurrencyType.Coins, -amount, false);
			}
			// Coins destroyed
			else if (type.EqualsIgnoreCase("login.destroycoins"))
			{
				popupType = PopupSystem.CustomType.LobbyDestroyCoins;
				gameClient.Player.UserVariables.IncrementCurrency(CurrencyType.Coins, -amount, false);
			}
			else if (type.EqualsIgnoreCase("login.extracredits"))
			{
				popupType = PopupSystem.CustomType.LobbyCredits;
				gameClient.Player.UserVariables.IncrementCurrency(CurrencyType.Credits, -amount, false);
			}

			PSLog.L(CommonLogCategories.SmartFox, true).Invoke(PSLog.Format("Type {0} -  Msg {1} - Value {2}", type, message, amount));

			OpenPopup<PopupSystem>(delegate (PopupSystem p)
			{
				p.Init(message, popupType, null, false, delegate (bool b0, bool b1)
				{
					// With an amount of 0 nothing is added back; a notice of an unknown type stays
					// SimpleMessage and changes no currency.
					if (amount > 0)
					{
						if (popupType == PopupSystem.CustomType.LobbyCoins || popupType == PopupSystem.CustomType.LobbyDestroyCoins)
						{
							gameClient.Player.UserVariables.IncrementCurrency(CurrencyType.Coins, amount, true);
						}
						else if (popupType == PopupSystem.CustomType.LobbyCredits)
						{
							gameClient.Player.UserVariables.IncrementCurrency(CurrencyType.Credits, amount, true);
						}
					}
				}, true, null, false, true, PopupSystem.AdviceType.Warning);
			});
		}

		private void OnReceivedRoomInvite(ServerCommand command)
		{
			var b = command.SmartFoxEvent;
			var parameters = (SFSObject)b.Params["params"];
			var uc = parameters.GetSFSArray("uc");
			// The inviter's id is read from index 3 of the "uc" array. Invites from a blocked id
			// are dropped silently, but the check only happens once the blocked list has been
			// initiated.
			var inviterId = uc.GetLong(3);
			if (PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.BlockedListInitiated
				&& PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.BlockedList.ContainsId(inviterId))
			{
				return;
			}
			string inviter = parameters.GetUtfString("inviter");
			long coins = parameters.GetLong("coinsl", 0L);
			int players = parameters.GetInt("players");

			OpenPopup<PopupGeneric>(delegate (PopupGeneric p)
			{
				p.Init(Locales.Instance.Get("PopupGeneric.ChallengeReceiveTitle"), Locales.Instance.Get("PopupGeneric.ChallengeReceiveDesc", inviter, players, coins), PopupGeneric.Type.OkCancel);
				// Accepting resolves the host from the invite. The accept reply is sent only after
				// the client is confirmed on, or migrated to, that host; otherwise the discard
				// error is shown.
				p.buttonAccept.OnTouched = delegate (Button _)
				{
					var host = GetHostItemFromParameters(parameters);
					CheckOrChangeServer(host, delegate (bool ok)
					{
						if (ok)
						{
							gameClient.RequestInviteResponse(inviter, true);
						}
						else
						{
							OpenPopup<PopupError>(delegate (PopupError pp)
							{
								pp.SetText(Locales.Instance.Get("PopupGeneric.ChallengeReceiveDiscard"));
								pp.SetFeedback(PopupError.FeedbackType.Error);
							});
						}
					});
				};
				// Cancel and close both send a decline, close the popup, play the same sound and
				// show the discard error.
				p.buttonCancel.OnTouched = delegate (Button _)
				{
					gameClient.RequestInviteResponse(inviter, false);
					p.Close();
					PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("Chicken01", true);
					OpenPopup<PopupError>(delegate (PopupError pp)
					{
						pp.SetText(Locales.Instance.Get("PopupGeneric.ChallengeReceiveDiscard"));
						pp.SetFeedback(PopupError.FeedbackType.Error);
					});
				};
				p.buttonClose.OnTouched = delegate (Button _)
				{
					gameClient.RequestInviteResponse(inviter, false);
					p.Close();
					PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("Chicken01", true);
					OpenPopup<PopupError>(delegate (PopupError pp)
					{
						pp.SetText(Locales.Instance.Get("PopupGeneric.ChallengeReceiveDiscard"));
						pp.SetFeedback(PopupError.FeedbackType.Error);
					});
				};
			});
		}

		private HostItem GetHostItemFromParameters(SFSObject parameters)
		{
			// Uses the nested "server" object when present, and the parameters themselves
			// otherwise. All of "host", "port" and "id" must be there, or the result is null.
			var server = parameters.GetObject("server", null) ?? (parameters as ISFSObject);
			if (!server.ContainsKey("host")) return null;
			if (!server.ContainsKey("port")) return null;
			if (!server.ContainsKey("id")) return null;

			var id = server.GetShort("id", -1);
			// The room label is built from the localized "Generic.Room" format with the server id.
			var label = string.Format(Locales.Instance.GetRaw("Generic.Room"), id);
			return new HostItem(label, server.GetString("host", string.Empty), server.GetInt("port", -1), id);
		}

		private void CheckOrChangeServer(HostItem hostItem, Action<bool> Callback)
		{
			// A null host reports failure and the current host reports success, both at once; any
			// other host is migrated and the migration reports the result.
			if (hostItem == null)
			{
				Callback(false);
				return;
			}

			if (hostItem.IsCurrentHost())
			{
				Callback(true);
				return;
			}

			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.MigrateHost(hostItem, Callback);
		}

		private void OnReceivedLobbyChangeServer(ServerCommand command)
		{
			var b = command.SmartFoxEvent;
			var parameters = (SFSObject)b.Params["params"];

			var hostItem = GetHostItemFromParameters(parameters);

			if (hostItem == null) return;

			// The login parameters are set only while the migration runs, and they are cleared in
			// its callback whether it succeeds or fails.
			BaseAuthentication.ExtraParams.ServerLoginParams = parameters.GetObject("loginParams", null);
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.MigrateHost(hostItem, (ok) =>
			{
				BaseAuthentication.ExtraParams.ServerLoginParams = null;
			});
		}

		public override void OnReceivedLobbyPong(int games, int players, int gifts)
		{
			base.OnReceivedLobbyPong(games, players, gifts);

			if (labelNumPlayers != null && labelNumGames != null)
			{
				labelNumPlayers.text = players.ToString();
				labelNumGames.text = games.ToString();
			}
		}

		private void OnReceivedTournamentNext(ServerCommand command)
		{
			var parameters = (SFSObject)command.SmartFoxEvent.Params["params"];

			var tournamentInfo = parameters.GetSFSObject("tournament");

			// The flag is true only when the event carries a "tournament" object.
			HasTournamentNext = tournamentInfo != null;
		}

		private void OnReceivedTournamentWinTournament(ServerCommand command)
		{
			// A win popup gets -1 as its round number. A round win passes the server's "nextRound"
			// value instead.
			OpenPopupUnique<PopupTournamentResult>(p => p.Init((PopupTournamentResult.Result.WinTournament), -1));
		}

		private void OnReceivedTournamentWinRound(ServerCommand command)
		{
			var b = command.SmartFoxEvent;
			var parameters = (SFSObject)b.Params["params"];

			OpenPopupUnique<PopupTournamentResult>(p => p.Init((PopupTournamentResult.Result.WinRound), parameters.GetLong("nextRound")));
		}

		private void OnReceivedTournamentLoseRound(ServerCommand command)
		{
			OpenPopupUnique<PopupTournamentResult>(p => p.Init((PopupTournamentResult.Result.LoseRound), -1));
		}

		public override void TravelTransitionFinished()
		{
			base.TravelTransitionFinished();
			PostDelayedStart();
		}

		protected virtual void PostDelayedStart()
		{
			CheckForFrontendError();
		}

		protected override void OnLobbyJoin()
		{
			base.OnLobbyJoin();

			// An open create-game popup refreshes its social section when the lobby is joined. The
			// loading screen is closed here only when no travel is in progress.
			var pCreateGame = FindPopup<PopupCreateGame>();
			if (pCreateGame != null)
			{
				pCreateGame.RefreshSocialUI();
			}

			if (!Traveler.IsTraveling)
			{
				CloseLoading();
			}
		}

		protected override void OnRoomJoin()
		{
			base.OnRoomJoin();

			// Every room join leads straight into the game scene.
			GoToGame();
		}

		protected virtual void OpenPopupWelcome()
		{
			if (gameClient.FeaturesWelcomePopup())
			{
				if (gameClient.IsNewPlayer)
				{
					OpenPopup<PopupWelcome>(p => p.InitPopup(gameClient.InitialCoins));
				}
			}
		}

		protected virtual void OpenPopupRateApp()
		{
			// The rate popup opens when the stored flag is set and either no record exists or the
			// recorded value differs from the current GameVersion. The flag is cleared in both
			// cases, so the check runs only once per setting of it.
			var showRatePopup = Prefs.Get<bool>("show_rate_popup");
			if (showRatePopup)
			{
				if (!PlayerPrefs.HasKey("popupRateShowed"))
				{
					OpenPopup<PopupRate>();
				}
				else if (PlayerPrefs.GetInt("popupRateShowed") != gameClient.GameVersion)
				{
					OpenPopup<PopupRate>();
				}

				Prefs.Set("show_rate_popup", false);
			}
		}
	}
}
