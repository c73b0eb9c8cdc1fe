using System;
using System.IO;
using System.Linq;
using Bingo;
using TaldaRio;
using TaldaRio.Popups;
using TaldaRio.Popups.Guest;
using TaldaRio.Settings;
using UnityEngine;
using Xunit;
using Host = PlayerHost.Player;

namespace Game.Tests
{
	// Friends, invites, the profile, notifications, settings and web pages, run from the program's start to the lobby.
	public class SocialTests : IClassFixture<SocialTests.Lobby>
	{
		// The game started once for these tests (a guest in the lobby), on the shipped server data with the files below.
		public class Lobby
		{
			public readonly BingoLobbyScene Scene = ToLobby(
				("rest/GET/api/user/config/{}/{}.json", "{ \"metadata\": { \"nounce\": 7 }, \"audio\": { \"music\": false, \"fx\": true } }"),
				// Lucas (2003) asks to be a friend, then comes online.
				// Pablo (2004), a friend who was offline, comes online; an achievement is won.
				("sfs/lobby.timeserver.json", "{ \"params\": { \"t\": ${now} }, \"push\": [ { \"delay\": 1, \"cmd\": \"friend.request\", \"params\": { \"idUser\": 2003 } }, "
					+ "{ \"delay\": 2, \"cmd\": \"friend.online\", \"params\": { \"idUser\": 2004 } }, "
					+ "{ \"delay\": 3, \"cmd\": \"lobby.achievement\", \"params\": { \"id\": \"win1\", \"title\": \"First win\", \"points\": 10 } }, "
					+ "{ \"delay\": 20, \"cmd\": \"friend.online\", \"params\": { \"idUser\": 2003 } } ] }"),
				("rest/GET/api/user/friend/2004.json", "{ \"relationship\": { \"friend\": { \"id\": 2004, \"nickname\": \"Pablo\" }, \"authType\": \"Talsavik\" }, "
					+ "\"videoGame\": { \"id\": 1 }, \"server\": { \"id\": 1 }, \"level\": 6 }"),
				// A new nick is taken: the server updates the player's user variables with it.
				("sfs/lobby.changeNickname.json", "{ \"params\": {}, \"push\": [ { \"event\": \"userVariablesUpdate\", \"variables\": { \"uc\": [1, 0, \"${nickname}\", 1001, \"US\", 1] } } ] }"),
				// Every player may change the nick, from the profile the options menu's profile tile opens.
				("rest/GET/api/globalProperties.json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/rest/GET/api/globalProperties.json"))
					.Replace("\"options\": { ", "\"options\": { \"change_nick\": { \"change_nick_for_all\": true }, ")
					.Replace("{ \"name\": \"more_games\"", "{ \"name\": \"profile\", \"type\": \"popup\", \"title\": \"Profile\" }, { \"name\": \"more_games\"")));
		}

		// The toasts the game queued since the log-in (seen through the toast manager's own check).
		static readonly System.Collections.Generic.List<TaldaRio.Widgets.Toasts.ToastData> toasts = new System.Collections.Generic.List<TaldaRio.Widgets.Toasts.ToastData>();

		// The lobby the game shows now (a test may enter it anew).
		static BingoLobbyScene lobby => (BingoLobbyScene)GameController.GetCurrentScene();
		public SocialTests(Lobby fixture) { }

		static void Tap(string path) { Host.Wait(0.5f); Assert.True(Host.Tap(path), "no object " + path); Host.Wait(0.5f); }

		static BingoLobbyScene ToLobby(params (string file, string json)[] files)
		{
			Host.Paced = true;
			Server.GameServer.Start(RoomsTests.DataWith(files.Prepend(RoomsTests.ReturningGuest).ToArray()));
			Host.Start(Path.Combine(Path.GetTempPath(), "bingo-social-test-" + Path.GetRandomFileName()));
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupLoginSelector>() != null, 60), "no login selector: " + GameController.GetCurrentScene());
			ToastManager.Instance.OnValidateToast += t => { toasts.Add(t); return true; };
			Tap("PopupLoginSelector(Clone)/ButtonGuestLogin");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupLoginGuestAdvice>() != null, 10), "no guest advice");
			Tap("PopupLoginGuestAdvice(Clone)/ButtonGuestLogin");
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is BingoLobbyScene, 60), "the lobby was not reached");
			Assert.True(Host.WaitFor(() => !Traveler.IsTraveling && UnityEngine.Object.FindObjectOfType<PopupLoading>() == null, 30), "still loading");
			return (BingoLobbyScene)GameController.GetCurrentScene();
		}

		// The remote prefs are newer than the device's (higher nounce) and turn the music off; the options menu's options tile
		// opens the options panel, which shows it off and, with one host, no change-room option; its music box turns it back on and
		// its help button opens the help page in a web view.
		[Fact]
		public void RemotePrefsSyncAndTheOptionsPanelTogglesMusicAndOpensHelp()
		{
			Assert.False(AudioUserSettings.IsMusicEnabled);
			Tap("LobbyScene/LobbyButtons/Slot0/BingoMenuMetroButton(Clone)");
			Host.Wait(1);
			Tap("PopupMenuOptions(Clone)/ItemsVirtualPosition/Content/options");
			PopupConfiguration popup = null;
			Assert.True(Host.WaitFor(() => (popup = UnityEngine.Object.FindObjectOfType<PopupConfiguration>()) != null, 5), "no options panel");
			Assert.DoesNotContain("OptionButtonChangeRoom", Host.Look());
			var music = popup.GetChildWidget<CheckBox>("ButtonMusic");
			Assert.False(music.IsChecked());
			Tap(PathOf(music.transform));
			Assert.True(music.IsChecked());
			Assert.True(AudioUserSettings.IsMusicEnabled);
			Tap("PopupConfiguration(Clone)/ButtonHelp");
			PopupWebview page = null;
			Assert.True(Host.WaitFor(() => (page = UnityEngine.Object.FindObjectOfType<PopupWebview>()) != null && page.widgetWebview.Visible, 10), "the help page did not show");
			Assert.EndsWith("/home/help", page.CurrentUrl);
			Tap(PathOf(page.transform.Find("ButtonClose")));
			popup.Close();
			Tap("PopupMenuOptions(Clone)/ButtonClose");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupMenuOptions>() == null && UnityEngine.Object.FindObjectOfType<PopupWebview>() == null, 5), "the menu or the page did not close");
		}

		// The friend list, a friend request pushed by the server and presence: the request is accepted, and when the new
		// friend comes online his entry is fetched and joins the list.
		[Fact]
		public void FriendRequestAcceptedAndTheFriendComesOnline()
		{
			var friends = FriendListManager.Instance;
			Assert.True(Host.WaitFor(() => friends.FriendList.Count() >= 2 && friends.ReceivedRequestList.Count() == 1, 10),
				"friends not loaded " + friends.FriendList.Count() + " " + friends.ReceivedRequestList.Count());
			Assert.Equal("Marta", friends.FriendList.GetListData()[0].Relationship.GetDisplayName());
			Assert.Equal(2003, friends.ReceivedRequestList.GetListData()[0].User.Id);
			FriendListManager.AcceptFriendRequest(2003);
			Assert.Equal(0, friends.ReceivedRequestList.Count());
			Assert.True(Host.WaitFor(() => friends.FriendList.Count() == 3, 25), "the new friend did not join the list");
			Assert.Contains(friends.FriendList.GetListData(), f => f.Relationship.Friend.Id == 2003 && f.VideoGame.Id == 1);
		}

		// A friend of the list who was offline (no server) comes online: his entry is fetched and a toast tells of him.
		[Fact]
		public void AnOfflineFriendComingOnlineShowsAToast()
		{
			Assert.True(Host.WaitFor(() => toasts.OfType<TaldaRio.Widgets.Toasts.FriendToastData>().Any(t => t.friendNickname == "Pablo"), 20), "no toast for Pablo");
		}

		// An achievement the server pushes (lobby.achievement) is shown in a toast.
		[Fact]
		public void APushedAchievementShowsAToast()
		{
			Assert.True(Host.WaitFor(() => toasts.OfType<TaldaRio.Widgets.Toasts.AchievementToastData>().Any(t => t.Achievement.Title == "First win"), 20), "no achievement toast");
		}

		// The options menu's friends tile slides in the friends panel, a row for each friend with his avatar; a tap on a friend's
		// avatar asks for his profile (lobby.profile); a tap on his row opens his menu beside the row, whose profile button does the
		// same and closes the panel.
		[Fact]
		public void TheFriendsPanelListsTheFriendsAndOpensTheirMenuAndProfile()
		{
			Tap("LobbyScene/LobbyButtons/Slot0/BingoMenuMetroButton(Clone)");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupMenuOptions>() != null, 5), "no options menu\n" + Host.Look());
			Host.Wait(1);
			Tap("PopupMenuOptions(Clone)/ItemsVirtualPosition/Content/friends");
			Host.Wait(1);
			var friends = FriendListManager.Instance.FriendList.GetListData().Select(f => f.Relationship.GetDisplayName()).ToArray();
			var rows = Host.Find("WidgetFriendList/ContentFriends/Content").GetComponentsInChildren<TaldaRio.UI.Friends.FriendListElementWidget>();
			Assert.Equal(friends, rows.Select(r => r.GetChildLabel("LabelRealName").text));
			// Each row's avatar comes from the avatar server (the settings' avatar_api_url).
			Assert.True(Host.WaitFor(() => rows.All(r => r.GetComponentInChildren<AvatarRemoteSprite>().RemoteTexture != null), 5), "the avatars did not load");
			string row(string name) => PathOf(rows.First(r => r.GetChildLabel("LabelRealName").text == name).transform);

			Tap(row("Pablo") + "/Avatar");
			PopupUserProfile profile = null;
			Assert.True(Host.WaitFor(() => (profile = UnityEngine.Object.FindObjectOfType<PopupUserProfile>()) != null, 10), "no profile popup");
			Host.Wait(1);
			Assert.Equal("Player2004", profile.GetChildLabel("LabelUserName").text);
			profile.Close();
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupUserProfile>() == null, 5), "the profile did not close");

			Tap(row("Marta"));
			var panel = Host.Find("WidgetFriendList").GetComponent<TaldaRio.UI.Friends.WidgetFriendList>();
			Assert.True(Host.WaitFor(() => panel.IsMenuActive, 5), "no friend menu");
			Tap("TaldaRio.FriendListManager/WidgetFrienMenu/BoxContainer/LayoutFriend/ProfileButton");
			Assert.True(Host.WaitFor(() => (profile = UnityEngine.Object.FindObjectOfType<PopupUserProfile>()) != null && !panel.gameObject.activeSelf, 10), "no profile from the menu");
			Host.Wait(1);
			Assert.Equal("Player2002", profile.GetChildLabel("LabelUserName").text);
			profile.Close();
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupUserProfile>() == null, 5), "the profile did not close");
		}

		// A tap on another player's avatar asks the server for his profile (lobby.profile); the profile popup shows his name,
		// level and weekly games, and asks for his user variables (lobby.userVariables) for the level bar and trophies.
		[Fact]
		public void AnotherPlayersProfileShowsTheServerStats()
		{
			GameClient.Instance.RequestUserProfile(2002);
			PopupUserProfile popup = null;
			Assert.True(Host.WaitFor(() => (popup = UnityEngine.Object.FindObjectOfType<PopupUserProfile>()) != null, 10), "no profile popup");
			Host.Wait(1);
			Assert.Equal("Player2002", popup.GetChildLabel("LabelUserName").text);
			Assert.Equal("14", popup.GetChildLabel("levelStarLabel").text);
			Assert.Equal("2", popup.GetChildLabel("LabelTrophies").text);
			Assert.Equal("40%", popup.GetChildLabel("levelUpPercentage").text);
			// All three achievements show, two in the "wins" subcategory (its grid's column count marks the last in a row); each
			// subcategory's background is as tall as its achievements.
			Assert.Equal(3, popup.GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("WidgetAchievement_(")));
			void backgroundsFit()
			{
				foreach (var sub in popup.GetComponentsInChildren<TaldaRio.UI.Achievements.WidgetAchievementSubcategory>())
					Assert.Equal(TaldaRio.Extensions.ComponentExt.GetMaxBounds(sub.transform.Find("AchievementsGrid")).size.y,
						TaldaRio.Extensions.ComponentExt.GetMaxBounds(sub.GetChildSlicedSprite("Background")).size.y, 1);
			}
			backgroundsFit();
			// The list answered again while the profile is open refills the rows it has: each achievement still shows once.
			GameClient.Instance.RequestAchievementList(2002);
			Host.Wait(1);
			Assert.Equal(3, popup.GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("WidgetAchievement_(")));
			backgroundsFit();
			popup.Close();
		}

		// Blocking a player from his profile (not a friend: the friends test keeps its list) bans him on the server
		// (/user/friend/banned/{id}); the blocked list is fetched again and holds him, and his profile then offers to unblock.
		[Fact]
		public void BlockingAPlayerFromHisProfileBansHim()
		{
			GameClient.Instance.RequestUserProfile(2005);
			PopupUserProfile popup = null;
			Assert.True(Host.WaitFor(() => (popup = UnityEngine.Object.FindObjectOfType<PopupUserProfile>()) != null, 10), "no profile popup");
			Host.Wait(1);
			var block = popup.GetChildButton("ButtonBlock");
			Assert.Equal("BlockFriend", block.GetChildWidget<LocalizedLabel>("LabelBlock").LocaleKey);
			// The server's list once the ban is made.
			File.WriteAllText(Path.Combine(Server.GameServer.Start().DataFolder, "rest/GET/api/user/friend/banned.json"),
				"{ \"values\": [ { \"user\": { \"id\": 1001 }, \"friend\": { \"id\": 2005, \"nickname\": \"Rita\" } } ], \"totalAmount\": 1 }");
			Tap(PathOf(block.transform));
			Assert.True(Host.WaitFor(() => FriendListManager.Instance.BlockedList.GetListData().Any(u => u.User.Id == 2005), 5), "the blocked list does not hold him");
			Assert.Equal("UnblockFriend", block.GetChildWidget<LocalizedLabel>("LabelBlock").LocaleKey);
			popup.Close();
		}

		// The player's own profile (the options menu's profile tile) offers the nick change; its popup sends the typed nick
		// (lobby.changeNickname) and the server's user variables update brings it to the player.
		[Fact]
		public void ChangingTheNickReachesThePlayer()
		{
			Tap("LobbyScene/LobbyButtons/Slot0/BingoMenuMetroButton(Clone)");
			Tap("PopupMenuOptions(Clone)/ItemsVirtualPosition/Content/profile");
			Assert.True(Host.WaitFor(() => Host.Find("PopupUserProfile(Clone)/ButtonChangeNick")?.activeInHierarchy == true, 10), "no nick change offered");
			Tap("PopupUserProfile(Clone)/ButtonChangeNick");
			PopupChangeNick popup = null;
			Assert.True(Host.WaitFor(() => (popup = UnityEngine.Object.FindObjectOfType<PopupChangeNick>()) != null, 5), "no change-nick popup");
			Assert.Equal("Guest1001", popup.GetChildWidget<TextField>("nickField").GetText());
			Tap("PopupChangeNick(Clone)/nickField");
			Assert.True(Engine.TypeLine(" Lucky "), "no keyboard opened");
			Tap("PopupChangeNick(Clone)/buttonAccept");
			Assert.True(Host.WaitFor(() => GameClient.Instance.Player.UserVariables.NickName == "Lucky", 5), "the nick did not change: " + GameClient.Instance.Player.UserVariables.NickName);
			UnityEngine.Object.FindObjectOfType<PopupUserProfile>().Close();
			UnityEngine.Object.FindObjectOfType<PopupMenuOptions>().Close();
		}

		// A push for this player arrives while the app runs (not opened from the tray): the game reports it processed to
		// /fcm/{game}/{platform}/stat and keeps it in the inbox, which the inbox popup lists.
		[Fact]
		public void APushLandsInTheInbox()
		{
			var message = new Firebase.Messaging.FirebaseMessage { MessageId = "push-77", Data = { ["idUser"] = "1001", ["showOnOpen"] = "true", ["title"] = "Bonus", ["body"] = "Come back" } };
			// The push service's part: the SDK raises MessageReceived for the listeners the game attached.
			var received = (EventHandler<Firebase.Messaging.MessageReceivedEventArgs>)typeof(Firebase.Messaging.FirebaseMessaging)
				.GetField("MessageReceived", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
			received(null, new Firebase.Messaging.MessageReceivedEventArgs(message));
			Assert.True(Host.WaitFor(() => UserInboxSettings.Messages.Values.Any(m => m.Id == "push-77"), 5), "the push did not reach the inbox");
			lobby.OpenInbox();
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupInbox>() != null, 5), "no inbox");
			Host.Wait(1);
			Assert.Contains("LabelTitle \"Bonus\"", Host.Look());
			UnityEngine.Object.FindObjectOfType<PopupInbox>().Close();
		}

		// "collect all" in an empty inbox has nothing to run and closes the inbox at once.
		[Fact]
		public void CollectAllInAnEmptyInboxClosesIt()
		{
			foreach (var message in UserInboxSettings.Messages.Values.ToList()) UserInboxSettings.RemoveFromInbox(message);
			lobby.OpenInbox();
			PopupInbox popup = null;
			Assert.True(Host.WaitFor(() => (popup = UnityEngine.Object.FindObjectOfType<PopupInbox>()) != null, 5), "no inbox");
			Host.Wait(1);
			Tap(PathOf(((Button)typeof(PopupInbox).GetField("buttonCollectAll", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(popup)).transform));
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupInbox>() == null, 5), "the inbox did not close");
		}

		// "invite friends" opens the invite popup; the Facebook app request dialog comes back cancelled (nobody picks friends
		// here), so no confirmation shows, and the popup closes.
		[Fact]
		public void InviteFriendsByFacebookCancelledShowsNoConfirmation()
		{
			GameClient.Instance.ShareGame();
			PopupBingoInviteFriends popup = null;
			Assert.True(Host.WaitFor(() => (popup = UnityEngine.Object.FindObjectOfType<PopupBingoInviteFriends>()) != null, 5), "no invite popup");
			Tap(PathOf(popup.FacebookButton.transform));
			Host.Wait(1);
			Assert.DoesNotContain("PopupBingoInviteFriends.Message", Host.Look());
			Tap(PathOf(popup.CloseButton.transform));
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupBingoInviteFriends>() == null, 5), "the invite popup did not close");
		}

		// The lobby's menu button (from the server's button layout) opens the options menu, whose tiles come from the
		// server settings and which its close button closes; "more games" asks the game host for the other games and lists them but
		// this one, and the help tile opens its page in a web view once the menu is gone, which shows itself when the page has loaded.
		[Fact]
		public void TheOptionsMenuListsTheOtherGamesAndOpensTheHelpPage()
		{
			Tap("LobbyScene/LobbyButtons/Slot0/BingoMenuMetroButton(Clone)");
			PopupMenuOptions menu = null;
			Assert.True(Host.WaitFor(() => (menu = UnityEngine.Object.FindObjectOfType<PopupMenuOptions>()) != null, 5), "no options menu");
			Host.Wait(1);
			Assert.NotNull(menu.transform.Find("ItemsVirtualPosition/Content/options"));
			// Its close button closes it; the lobby's menu button opens it again.
			Tap("PopupMenuOptions(Clone)/ButtonClose");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupMenuOptions>() == null, 5), "the options menu did not close");
			Tap("LobbyScene/LobbyButtons/Slot0/BingoMenuMetroButton(Clone)");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupMenuOptions>() != null, 5), "the options menu did not open again");
			Host.Wait(1);
			// The tiles are tapped through the menu's scroll panel, which hands the touch on to them.
			Tap("PopupMenuOptions(Clone)/ItemsVirtualPosition/Content/more_games");
			PopupMoreGames more = null;
			Assert.True(Host.WaitFor(() => (more = UnityEngine.Object.FindObjectOfType<PopupMoreGames>()) != null, 10), "no other games");
			Assert.Equal(2, more.GetComponentsInChildren<MoreGamesWidget>().Length);
			more.Close();
			Tap("PopupMenuOptions(Clone)/ItemsVirtualPosition/Content/help");
			PopupWebview page = null;
			Assert.True(Host.WaitFor(() => (page = UnityEngine.Object.FindObjectOfType<PopupWebview>()) != null && page.widgetWebview.Visible, 10), "the help page did not show");
			Assert.Null(UnityEngine.Object.FindObjectOfType<PopupMenuOptions>());
			Assert.EndsWith("/home/help", page.CurrentUrl);
			// A popup opened over the page hides it; a pause and resume of the app leave it hidden under that popup, and it
			// shows again once the popup has gone.
			lobby.ShowErrorMessage("over the page", PopupError.FeedbackType.Neutral, false);
			PopupError error = null;
			Assert.True(Host.WaitFor(() => (error = UnityEngine.Object.FindObjectOfType<PopupError>()) != null && !page.widgetWebview.Visible, 5), "the page was not hidden under the popup");
			page.OnApplicationPause(true);
			page.OnApplicationPause(false);
			Host.Wait(2);
			Assert.False(page.widgetWebview.Visible, "the page showed over the popup after the resume");
			error.Close();
			Assert.True(Host.WaitFor(() => page.widgetWebview.Visible, 5), "the page did not show again");
			Tap(PathOf(page.transform.Find("ButtonClose")));
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupWebview>() == null, 5), "the page did not close");
		}

		// A round won with a prize asks for the rating (PopupBingoGameEnd sets the flag); the next lobby opens the rate popup,
		// and rating records this version, so the next lobby asks no more.
		[Fact]
		public void AWinAsksForARatingInTheNextLobbyOnce()
		{
			Prefs.Set("show_rate_popup", true);
			Assert.True(GoToLobby() && Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupRate>() != null, 5), "no rate popup");
			Tap("PopupRate(Clone)/ButtonRate");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupRate>() == null, 5), "the rate popup did not close");
			Assert.Equal(GameClient.Instance.GameVersion, PlayerPrefs.GetInt("popupRateShowed"));
			Prefs.Set("show_rate_popup", true);
			Assert.True(GoToLobby());
			Host.Wait(1);
			Assert.Null(UnityEngine.Object.FindObjectOfType<PopupRate>());
		}

		static bool GoToLobby()
		{
			var before = GameController.GetCurrentScene();
			Traveler.Instance.GoToLobby();
			return Host.WaitFor(() => GameController.GetCurrentScene() is BingoLobbyScene l && l != before && !Traveler.IsTraveling, 30);
		}

		static string PathOf(Transform t) { string p = t.name; for (t = t.parent; t != null; t = t.parent) p = t.name + "/" + p; return p; }
	}
}
