using System;
using System.IO;
using System.Linq;
using TaldaRio;
using TaldaRio.Analytics;
using UnityEngine;
using Xunit;
using UIText = UnityEngine.UI.Text;

namespace Game.Tests
{
	// Admin menu, themes and bundles, analytics, private tables; from the program's start against the server stand-in's data.
	public class MiscTests
	{
		static string AdminLogin => RoomsTests.ReturningGuest.Item2.Replace("\"playerId\": 1 }", "\"playerId\": 1, \"privilegeId\": 3 }");

		// The game runs once per process: started if not yet, logged in again (admin or not) against the stand-in's data, then the lobby entered anew.
		internal static void ToLobby(bool admin)
		{
			PlayerHost.Player.Paced = false;
			Server.GameServer.Start(admin ? RoomsTests.DataWith(("sfs/login.json", AdminLogin)) : RoomsTests.DataWith(RoomsTests.ReturningGuest));
			var started = UnityEngine.Object.FindObjectOfType<GameController>();
			if (!started)
			{
				PlayerHost.Player.Start(Path.Combine(Path.GetTempPath(), "bingo-misc-test-" + Path.GetRandomFileName()));
				Assert.True(RoomsTests.Until(() => GameController.GetCurrentScene() is LoginScene || GameController.GetCurrentScene() is BaseLobbyScene), "the Entry scene did not move on");
			}
			var connection = GameController.Instance.Connection;
			if (GameClient.Instance.IsConnected)
			{
				connection.ForceDisconnect();
				Assert.True(RoomsTests.Until(() => !GameClient.Instance.IsConnected && !connection.HasRunningJob()), "no disconnect");
			}
			connection.Retry(TalsavikConnection.LoginType.Guest, null);
			Assert.True(RoomsTests.Until(() => connection.IsConnectionReady() && GameClient.Instance.IsPlayerAdmin() == admin), "no log-in");
			RoomsTests.Until(() => !Traveler.IsTraveling && GameController.GetCurrentScene() != null);
			var before = GameController.GetCurrentScene();
			Traveler.Instance.GoToLobby();
			Assert.True(RoomsTests.Until(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene l && l != before && !Traveler.IsTraveling && PlayerHost.Player.Find("LobbyScene") != null), "the lobby was not reached from " + before + " " + GameController.GetCurrentScene() + " " + Traveler.IsTraveling);
		}

		// The options menu's admin button opens the admin menu, which lists the admin-only tabs; hidden, it lets the lobby's bingo
		// admin button open the bingo admin menu; shown again, Remote Prefs' user reset reaches the server (lobby.admin), which drops the
		// connection.
		[Fact]
		public void AdminOpensTheMenusAndResetsTheUserOnTheServer()
		{
			const string Menu = "AdminMenu(Clone)/MainPanel/", Prefs = Menu + "CategoryPanel/Content/CategoryButton(Clone)[7]";
			ToLobby(true);
			Assert.True(RoomsTests.Until(() => PlayerHost.Player.Tap("LobbyScene/LobbyButtons/Slot0/BingoMenuMetroButton(Clone)") && PlayerHost.Player.Find("PopupMenuOptions(Clone)/ButtonAdminMenu") != null, 5), "no options menu");
			PlayerHost.Player.Wait(1); // the menu's intro (a tap while it grows lands on its close button)
			Assert.True(RoomsTests.Until(() => PlayerHost.Player.Tap("PopupMenuOptions(Clone)/ButtonAdminMenu") && PlayerHost.Player.Find(Prefs) != null, 5), "no admin menu");
			Assert.Equal("Remote Prefs (A)", PlayerHost.Player.Find(Prefs).GetComponentInChildren<UIText>().text);
			PlayerHost.Player.Wait(0.5f);
			PlayerHost.Player.Tap(Prefs);
			Assert.Equal("Remote Prefs", PlayerHost.Player.Find(Menu + "CategoryTitleText").GetComponent<UIText>().text);
			PlayerHost.Player.Tap(Menu + "HideButton");
			Assert.True(RoomsTests.Until(() => PlayerHost.Player.Tap("LobbyScene/BingoAdminButton") && PlayerHost.Player.Find("BingoAdminMenu(Clone)") != null, 5), "no bingo admin menu");
			PlayerHost.Player.Tap("AdminMenu(Clone)/ShowButton");
			Assert.True(GameClient.Instance.IsTheoreticallyConnected);
			PlayerHost.Player.Tap(Menu + "ContentPanel/PrefsAdminMenu(Clone)/ResetUserButton");
			Assert.True(RoomsTests.Until(() => !GameClient.Instance.IsTheoreticallyConnected, 5), "the server did not drop the reset user");
		}

		// The admin menu does not open for a player who is not an admin: no bingo admin button, no menu button, no admin-only tab.
		[Fact]
		public void PlayerWhoIsNotAdminGetsNoAdminMenu()
		{
			ToLobby(false);
			PlayerHost.Player.Frame();
			Assert.Null(PlayerHost.Player.Find("LobbyScene/BingoAdminButton"));
			Assert.False(AdminMenu.CanShowMenuButton());
			GameClient.EnableAdminMenu = true;
			Assert.Null(PlayerHost.Player.Find("OldAdminMenu(Clone)"));
			Assert.False(GameClient.EnableAdminMenu);
		}

		// The bingo admin menu's tutorials button opens the tutorials panel, whose lobby reset saves the user settings; the
		// menu's close button closes it.
		[Fact]
		public void BingoAdminMenuResetsTheLobbyTutorials()
		{
			ToLobby(true);
			Assert.True(RoomsTests.Until(() => PlayerHost.Player.Tap("LobbyScene/BingoAdminButton") && PlayerHost.Player.Find("BingoAdminMenu(Clone)") != null, 5), "no bingo admin menu");
			PlayerHost.Player.Tap("BingoAdminMenu(Clone)/TutorialsButton");
			const string Reset = "BingoAdminMenu(Clone)/ContentPanel/BingoTutorialsPanel(Clone)/ResetLobbyTutorialButton";
			Assert.True(PlayerHost.Player.Tap(Reset), "no tutorials panel");
			Assert.True(RoomsTests.Until(() => PlayerHost.Player.Find(Reset).GetComponentInChildren<UIText>().text.StartsWith("Done."), 5), "the lobby tutorials were not reset");
			PlayerHost.Player.Tap("BingoAdminMenu(Clone)/CloseButton");
			Assert.True(RoomsTests.Until(() => PlayerHost.Player.Find("BingoAdminMenu(Clone)") == null, 5), "the bingo admin menu did not close");
		}

		// The campaign's theme command moves the lobby to that theme: its background comes from the theme's folder on the CDN
		// stand-in and the theme gate opens once the downloads land.
		[Fact]
		public void ThemeCommandReskinsTheLobbyFromTheCdn()
		{
			ToLobby(false);
			try
			{
				CampaignCommandProcessor.ProcessCommand("theme", new System.Collections.Hashtable { { "theme", "christmas" } }, new System.Collections.Hashtable());
				var background = PlayerHost.Player.Find("LobbyScene/Background").GetComponent<RemoteSprite>();
				Assert.Equal("christmas", ThemeManager.Instance.CurrentTheme);
				Assert.True(RoomsTests.Until(() => ThemeManager.Instance.IsReady, 10), "the theme gate did not open");
				Assert.Equal("graphicsResources/mobile/bingo/themes/christmas/lobby/bg", background.Resource);
				Assert.True(RoomsTests.Until(() => background.RemoteTexture != null, 10), "no texture");
			}
			finally { ThemeManager.Instance.UpdateTheme(ThemeManager.DEFAULT_THEME); }
		}

		// With the server's analytics settings the logged-in player's device and UI events reach the deltaDNA stand-in with the
		// player's facts, a special offer press goes out as its own event, and the HTTP profiling group times the game's GET requests.
		[Fact]
		public void AnalyticsEventsAndProfilingStatsAreRecorded()
		{
			ToLobby(false);
			var events = DeltaDNA.DDNA.Instance.RecordedEvents;
			Assert.Contains(events, e => e.Key == "clientDevice" && e.Value["clientVersion"] as string == "1.0.0");
			Assert.Contains(events, e => e.Key == "uiInteraction" && e.Value["UIType"] as string == "scene" && e.Value["UIName"] as string == "lobby" && e.Value["UIAction"] as string == "show");
			TalsavikAnalytics.Instance.RegisterSpecialOfferEvent(new SpecialOfferEvent(SpecialOfferInteraction.PRESS));
			var press = events.Last();
			Assert.Equal("specialOfferButton", press.Key);
			Assert.Equal("PRESS", press.Value["specialOfferInteractionType"]);
			Assert.Equal(1L, Convert.ToInt64(press.Value["userLevel"]));

			TaldaRio.Profiling.ScriptProfiler.Init();
			Assert.Null(TaldaRio.Profiling.ScriptProfiler.GetStat<HTTPGetStat>());
			TaldaRio.Profiling.ScriptProfiler.EnableStatGroup(typeof(HTTPStatGroup), true);
			try
			{
				bool done = false;
				PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.Get(Server.GameServer.Start().HttpUrl + "/api/globalProperties", r => done = !r.HasError);
				Assert.True(RoomsTests.Until(() => done, 10), "no answer");
				Assert.True(TaldaRio.Profiling.ScriptProfiler.GetStat<HTTPGetStat>().Count >= 1);
			}
			finally { TaldaRio.Profiling.ScriptProfiler.EnableStatGroup(typeof(HTTPStatGroup), false); TaldaRio.Profiling.ScriptProfiler.Flush(); }
		}

		// The lobby's match listing (opened as its lobby button opens it) subscribes to the game room group and lists the
		// public rooms above the minimum bet, highest bet first; a row's join button asks the server to join that room, without its '$'.
		[Fact]
		public void MatchListingListsPublicRoomsAndJoinsOne()
		{
			ToLobby(false);
			Server.GameServer.Start(RoomsTests.DataWith(("sfs/room.join.json", "{ \"push\": [ { \"event\": \"roomJoin\", \"room\": { \"id\": 502, \"name\": \"${nameRoom}\", \"groupId\": \"game\" } } ] }")));
			GameController.GetCurrentScene().OpenPopup<TaldaRio.MatchListing.PopupMatchListing>("Prefabs/Popups/MatchListing", p => p.Init());
			GameObject rows = null;
			Assert.True(RoomsTests.Until(() => (rows = PlayerHost.Player.Find("PopupMatchListing(Clone)/WidgetMatchListingContent/Content")) != null && rows.transform.childCount == 2, 10), "the rooms were not listed");
			string Label(int row, string name) => rows.transform.GetChild(row).Find(name).GetComponent<tk2dTextMesh>().text;
			Assert.Equal(new[] { "90,000", "4", "MiniGameInfo.typePairs" }, new[] { Label(0, "LabelPotAmount"), Label(0, "LabelNumPlayers"), Label(0, "LabelTitlePlayers") });
			var second = rows.transform.GetChild(1).GetComponent<TaldaRio.MatchListing.WidgetMatchListingRow>().Data;
			Assert.True(second.Bet == 20000 && second.IsFast && second.NumPlayers == 2);
			// The row's join button is a blank placeholder (no sprite to touch): it is pressed as a tap presses it.
			var join = rows.transform.Find("WidgetMatchListingRow0/ButtonJoin").GetComponent<TaldaRio.Button>();
			join.OnTouched(join);
			Assert.True(RoomsTests.Until(() => GameClient.Instance.GetLastJoinedRoom()?.Name == "pairs502", 5), "the room was not joined");
			ToLobby(false); // back in the lobby for the tests that follow
		}

		// A challenge from another player's profile opens the create-game popup for him (as the profile's challenge button
		// does) with its game configs; creating asks the server for a two-player room at the minimum bet (room.new), and the game joins
		// the room it made.
		[Fact]
		public void AChallengeCreatesARoomWithTheFriendInvited()
		{
			ToLobby(false);
			AdminMenu.Close(); // an admin's menu outlives his log-in; this player is no admin
			Server.GameServer.Start(RoomsTests.DataWith(("sfs/room.new.json", "{ \"push\": [ { \"event\": \"roomJoin\", \"room\": { \"id\": 610, \"name\": \"duel610-${numUsers}-${coinsl}\", \"groupId\": \"game\" } } ] }")));
			((LobbyScene)GameController.GetCurrentScene()).OpenPopupCreateGame(2002, "Player2002", true);
			GameObject popup = null;
			Assert.True(RoomsTests.Until(() => (popup = PlayerHost.Player.Find("PopupCreateGame(Clone)")) != null, 5), "no create-game popup");
			PlayerHost.Player.Frame();
			// The lobby asked for the private, pairs and fast game items, so each of their configs shows.
			Assert.True(popup.transform.Find("ImageFastGame").gameObject.activeSelf, "the game configs were not opened");
			PlayerHost.Player.Wait(1);
			Assert.True(PlayerHost.Player.Tap("PopupCreateGame(Clone)/ButtonCreate"));
			Assert.True(RoomsTests.Until(() => GameClient.Instance.GetLastJoinedRoom()?.Name == "duel610-2-5000", 10), "the room was not joined");
			ToLobby(false);
		}
	}
}
