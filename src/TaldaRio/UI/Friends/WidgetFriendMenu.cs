/*
 * Fills the shared friend popup with one of three layouts: actions for a friend, a confirm/cancel
 * prompt, or details of a match. OnAwake collects the layouts, and ActiveLayout shows only the
 * chosen one. WidgetFriendList calls Init to give this menu a back-reference, then calls
 * ActiveFriendMenu or ActiveMatchMenu before it slides the menu in. Each activation assigns new
 * button handlers, replacing those set for the previous row, and the friend handlers call back
 * into the owning list to clear the selected row or hide the panel.
 */
using UnityEngine;
using System;
using TaldaRio.Extensions;
using TaldaRio.Model.Match;
using TaldaRio.Model.Friend;

namespace TaldaRio.UI.Friends
{
	public class WidgetFriendMenu : WidgetContainer
	{
		WidgetFriendList widgetFriendList;

		Transform[] layouts;

		/// <summary>
		/// Index 0 colours an enabled join button and index 1 a disabled one.
		/// </summary>
		public Color[] ChallengeColors = new Color[] { new Color32(115, 193, 0, 255), new Color32(188, 188, 188, 255) };

		Transform layoutFriend;

		Transform layoutConfirmMessage;

		Transform layoutMatch;

		public void Init(WidgetFriendList friendList)
		{
			widgetFriendList = friendList;
		}

		protected override void OnAwake()
		{
			base.OnAwake();

			Transform container = GetChildTransform("BoxContainer");
			// Sized from BoxContainer's child count; the first three slots hold the three layouts.
			layouts = new Transform[container.childCount];

			layoutFriend = GetChildTransform("LayoutFriend");
			layoutConfirmMessage = GetChildTransform("LayoutConfirmMessage");
			layoutMatch = GetChildTransform("LayoutMatch");

			layouts[0] = layoutFriend;
			layouts[1] = layoutConfirmMessage;
			layouts[2] = layoutMatch;

			AlwaysOnTop = true;
		}

		public override int GetContainerSortingOrder()
		{
			return 2;
		}

		void ActiveLayout(Transform layoutToActive)
		{
			for (int i = 0; i < layouts.Length; i++)
			{
				var layout = layouts[i];
				// A layout is shown only if it is the one passed in, so the other layouts in the
				// array are hidden.
				layout.SetActive(layout == layoutToActive);
			}
		}

		public void ActiveFriendMenu(FriendExtract friend)
		{
			ActiveLayout(layoutFriend);

			// The text and sprite offer the opposite of the current favourite state, so a friend
			// who is not a favourite shows the favourite action.
			GetChildWidget<LocalizedLabel>("LabelFavourite").SetLabelText(!friend.Relationship.Favourite ? "Friends.Friend.Favourite" : "Friends.Friend.Unfavourite");

			var buttonFavourite = GetChildButton("FavouriteButton");
			buttonFavourite.SetSprite(!friend.Relationship.Favourite ? "button-favourite-on" : "button-favourite-off");
			// The handler captures this friend; the next activation overwrites it.
			buttonFavourite.OnTouched = delegate (Button _)
			{
				widgetFriendList.ContentFriendList.BarUnselected();

				var friendId = friend.Relationship.Friend.Id;
				var favourite = !friend.Relationship.Favourite;

				FriendListManager.ChangeFriendFavourite(friendId, favourite);
			};

			var buttonProfile = GetChildButton("ProfileButton");
			buttonProfile.OnTouched = delegate (Button b)
			{
				GameClient.Instance.RequestUserProfile(friend.Relationship.Friend.Id);
				widgetFriendList.ContentFriendList.BarUnselected();
				widgetFriendList.HideWidget();
			};

			if (friend.Server != null)
			{
				// Join has three behaviours. In the same game on a local or unknown host, it opens
				// an invite popup in the lobby or sends an invite from any other scene. In the
				// same game on another host, it migrates to that host. In a different game, it
				// opens a URL built from that game's localized name key.
				var sameGame = GameClient.Instance.IdVideoGame == friend.VideoGame.Id;
				var host = GameClient.Instance.FindHostWithId(friend.Server.Id);
				// A host that the client cannot find counts as local.
				var local = host == null || host.IsCurrentHost();

				var joinButton = GetChildButton("JoinButton");

				joinButton.Enable();
				joinButton.CurrentSprite.color = ChallengeColors[0];

				if (sameGame && local)
					joinButton.OnTouched = delegate (Button _)
					{
						GameController.GetCurrentScene().Map((Scene currentscene) =>
						{
							if (currentscene.IsLobby)
							{
								LobbyScene lobby = currentscene as LobbyScene;

								lobby.OpenPopupCreateGame(
									friend.Relationship.Friend.Id, 
									friend.Relationship.Friend.Nickname,
									invite: true
								);
							}
							else
							{								
								GameController.GetInstance().Client.RequestInvite(friend.Relationship.Friend.Nickname);
							}
						});
						widgetFriendList.ContentFriendList.BarUnselected();
						widgetFriendList.HideWidget();
					};
				else if (sameGame)
					joinButton.OnTouched = delegate (Button _)
					{
						GameController.GetInstance().Connection.MigrateHost(
							host,
							delegate (bool ok)
							{
								widgetFriendList.ContentFriendList.BarUnselected();
							}
						);
					};
				else
					joinButton.OnTouched = delegate (Button _)
					{
						Application.OpenURL(string.Format("https://www.games.example/home/game/{0}/redirect", Locales.LocalizedGameNameKey(friend.VideoGame.Id)));
					};

				if (sameGame)
				{
					// For these two video-game ids the button stays visible but is disabled and
					// grey.
					if (GameClient.Instance.IdVideoGame == 4 || GameClient.Instance.IdVideoGame == 3)
					{
						joinButton.Disable();
						joinButton.CurrentSprite.color = ChallengeColors[1];
					}
				}

				// A different game reads as join, a local host as challenge, and a remote host as
				// change room.
				joinButton.GetChildWidget<LocalizedLabel>("Label").SetLabelText(!sameGame ? "Friends.Friend.JoinGame" : local ? "Friends.Friend.Challenge" : "PopupConfiguration.ChangeRoom");
			}
			else
			{
				// A friend without a server always gets a disabled, grey challenge button.
				var joinButton = GetChildButton("JoinButton");

				joinButton.Disable();
				joinButton.CurrentSprite.color = ChallengeColors[1];
				joinButton.GetChildWidget<LocalizedLabel>("Label").SetLabelText("Friends.Friend.Challenge");
			}

			var buttonDelete = GetChildButton("DeleteButton");
			buttonDelete.OnTouched = delegate (Button _)
			{
				// Delete switches to the confirm layout; cancel rebuilds this friend's layout and
				// handlers.
				this.GetChildWidget<LocalizedLabel>("LabelConfirmMessage").SetLabelText("Friends.Friend.AskRemove", friend.Relationship.Friend.Nickname);

				ActiveConfirmMenu(delegate
				{
					widgetFriendList.ContentFriendList.BarUnselected();

					var friendId = friend.Relationship.Friend.Id;

					FriendListManager.DeleteFriend(friendId);
				}, delegate
				{
					ActiveFriendMenu(friend);
				});
			};
		}

		public void ActiveConfirmMenu(Action confirm, Action cancel)
		{
			ActiveLayout(layoutConfirmMessage);

			var buttonAccept = GetChildButton("AcceptButton");
			buttonAccept.OnTouched = delegate (Button _)
			{
				confirm.Invoke();
			};

			var buttonCancel = GetChildButton("CancelButton");
			buttonCancel.OnTouched = delegate (Button _)
			{
				cancel.Invoke();
			};
		}

		public void ActiveMatchMenu(Game game)
		{
			ActiveLayout(layoutMatch);

			this.GetChildWidget<GameRemoteSprite>("SpriteGame").Load((int)game.VideoGame.Id, null);

			GetChildLabel("LabelPairs").SetActive(game.GameConfig.Pairs);
			GetChildLabel("LabelTurbo").SetActive(game.GameConfig.Fast);

			this.GetChildWidget<LocalizedLabel>("LabelNumPlayers").SetLabelText("Friends.Match.NumPlayers", game.UserGameCoinsList.Count);
			// Shows -1 when the local user has no entry in the game's coin list.
			this.GetChildWidget<LocalizedLabel>("LabelBetAmount").SetLabelText("Friends.Match.BetAmount", GetLocalPlayerBetCoins(game));
			this.GetChildWidget<LocalizedLabel>("LabelGameId").SetLabelText("Friends.Match.GameId", game.Id);

			var labelRounds = this.GetChildWidget<LocalizedLabel>("LabelRounds");
			labelRounds.SetLabelText("Friends.Match.Rounds", game.GameConfig.Rounds);
			// The rounds label is hidden for single-round games.
			labelRounds.SetActive(game.GameConfig.Rounds > 1);

			// For video-game ids 3 and 4 the title shows the room name. Otherwise the label is
			// reset to its own locale key, which replaces a room name left over from an earlier
			// match.
			if (game.VideoGame.Id == 3 || game.VideoGame.Id == 4)
				GetChildLabel("LabelConfigTitle").text = game.GameConfig.RoomName;
			else
			{
				var widgetLabel = this.GetChildWidget<LocalizedLabel>("LabelConfigTitle");
				widgetLabel.SetLabelText(widgetLabel.LocaleKey);
			}
		}

		long GetLocalPlayerBetCoins(Game game)
		{
			// Scans linearly for the local user's entry and returns its coins, or -1 when the user
			// is absent or the list is empty.
			for (var i = 0; i < game.UserGameCoinsList.Count; i++)
			{
				var userCoins = game.UserGameCoinsList[i];
				var localId = GameClient.Instance.IdUser;

				if (userCoins.User.Id == localId)
				{
					return userCoins.Coins;
				}
			}

			return -1;
		}
	}
}
