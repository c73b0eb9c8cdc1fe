using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bingo;
using Bingo.Settings;
using TaldaRio;
using TaldaRio.Popups;
using TaldaRio.Popups.Guest;
using TaldaRio.Settings;
using UnityEngine;
using Xunit;
using Host = PlayerHost.Player;

// The game is one engine and one server stand-in per process: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// Boot, guest sign-in, the SmartFox session, the lobby and its room lists, from the program's start.
	public class LoginLobbyTests
	{

		static readonly string ServerData = RoomsTests.DataWith(RoomsTests.ReturningGuest, RoomsTests.ReturningPrefs);

		static bool Reach<T>(float seconds = 60) => Host.WaitFor(() => GameController.GetCurrentScene() is T, seconds);

		static BingoGameClient Client => (BingoGameClient)GameClient.Instance;

		// A copy of the shipped server data with some files replaced (path relative to the data folder -> its text).
		static string DataWith(params (string file, string text)[] files) => RoomsTests.DataWith(files.Prepend(RoomsTests.ReturningPrefs).Prepend(RoomsTests.ReturningGuest).ToArray());

		// Taps the named button of the open popup or widget T, as a touch on its place on the screen.
		static void Tap<T>(string button) where T : Component
		{
			Transform b = null;
			Assert.True(Host.WaitFor(() => (b = UnityEngine.Object.FindObjectsOfType<T>().Select(t => t.transform.Find(button)).FirstOrDefault(x => x != null)) != null, 30), typeof(T).Name + "/" + button + " not shown");
			Host.WaitFor(() => !Traveler.IsTraveling, 30);
			Host.Wait(1);
			string path = b.name;
			for (Transform t = b.parent; t != null; t = t.parent) path = t.name + "/" + path;
			Assert.True(Host.Tap(path), "no object " + path);
		}

		// The game started as the player starts it, once (a restarted run keeps some of the game's static state), past the Entry scene.
		static void Started()
		{
			Host.Paced = true;
			Server.GameServer.Start(ServerData);
			if (!UnityEngine.Object.FindObjectOfType<GameController>()) Host.Start(Path.Combine(Path.GetTempPath(), "bingo-login-test-" + Path.GetRandomFileName()));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is LoginScene || GameController.GetCurrentScene() is BaseLobbyScene, 60), "the Entry scene did not move on");
		}

		// A guest in the lobby: from the login scene the way a player taps it.
		static void GuestInLobby()
		{
			Started();
			if (GameController.GetCurrentScene() is LoginScene)
			{
				Tap<PopupLoginSelector>("ButtonGuestLogin");
				Tap<PopupLoginGuestAdvice>("ButtonGuestLogin");
			}
			else if (!GameController.Instance.Connection.IsConnectionReady()) GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest);
			if (GameController.GetCurrentScene() is BingoLoungeScene lounge) lounge.OnBackButtonPressed();
			Assert.True(Reach<BingoLobbyScene>() && Host.WaitFor(() => GameController.Instance.Connection.IsConnectionReady(), 30), "the lobby was not reached");
			Assert.True(Host.WaitFor(() => Client.Rookies?.Count == 3 && !Traveler.IsTraveling, 20), "the lobby did not get its room modes");
		}

		// From the lobby back to the login scene, and the guest's log-in again with the server answering from data.
		static void GuestLogsInAgainWith(string data)
		{
			GuestInLobby();
			Server.GameServer.Start(data);
			GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin);
			Assert.True(Reach<LoginScene>(), "the login scene was not reached");
			Tap<PopupLoginSelector>("ButtonGuestLogin");
			Tap<PopupLoginGuestAdvice>("ButtonGuestLogin");
		}

		// The Entry scene's gate opens on the server settings (game modes, rooms, log-in configuration); the texts are the server's
		// translations (api/translations, fetched as the game starts).
		[Fact]
		public void BootAppliesTheServerSettings()
		{
			Started();
			Assert.True(Host.WaitFor(() => Locales.Instance.Get("PopupLoginSelector.LabelGuestLogin") == "Play as guest", 10), "no translations");
			Assert.Equal(new[] { "bingo", "tombola", "bingo75" }, GameClient.Instance.GameModes.Select(m => m.Name));
			Assert.NotNull(RoomSettings.GetRoomByName("tombola2"));
			Assert.Equal(AutoLoginConfiguration.FacebookOrGuest, DefaultGameServerSettings.Configuration.AutoLoginConfig);
		}

		// A server that asks for a newer game version stops the guest's log-in with the update prompt (in the server's translations),
		// which no connection-lost notice replaces; the next log-in with the usual server goes through.
		[Fact]
		public void OldGameVersionIsStoppedAtLogIn()
		{
			GuestLogsInAgainWith(DataWith(("sfs/login.json", File.ReadAllText(Path.Combine(ServerData, "sfs/login.json")).Replace("\"minDeviceGameVersion\": 0", "\"minDeviceGameVersion\": 2000000000"))));
			Assert.True(Host.WaitFor(() => Host.Look().Contains("labelTitle \"New version\""), 20), "no update prompt\n" + Host.Look());
			Host.Wait(3);
			Assert.DoesNotContain("ConnectionLost", Host.Look());
			Assert.False(GameClient.Instance.IsLoggedIn);
			GameController.GetCurrentScene().ClosePopup<PopupGeneric>();
			Server.GameServer.Start(ServerData);
			GuestInLobby();
		}

		// A server that refuses the guest's saved session (invalid session) stops the log-in on the login scene with its
		// log-in error, not with the reconnect prompt of a network or maintenance error; the next log-in with the usual server goes through.
		[Fact]
		public void RefusedSessionIsStoppedAtLogIn()
		{
			GuestLogsInAgainWith(DataWith(("rest/GET/api/platform/status/{}/{}.json", "{ \"errorCode\": 7, \"error\": \"Invalid session\" }")));
			Assert.True(Host.WaitFor(() => Host.Look().Contains("LabelText \"PSLoginError.error7\""), 20), "no log-in error\n" + Host.Look());
			Assert.IsType<LoginScene>(GameController.GetCurrentScene());
			Assert.False(GameClient.Instance.IsLoggedIn);
			Assert.DoesNotContain("ConnectionLost", Host.Look());
			Tap<PopupError>("ButtonAccept");
			Server.GameServer.Start(ServerData);
			GuestInLobby();
		}

		// The guest gets its credentials, logs in to SmartFox with its user variables and is put in the lobby.
		[Fact]
		public void GuestLogsInAndReachesTheLobby()
		{
			GuestInLobby();
			Assert.True(GameClient.Instance.IsLoggedIn && GameClient.Instance.IsInRoom);
			Assert.Equal(TalsavikConnection.LoginType.Guest, TalsavikConnection.CurrentToken.LoginType);
			Assert.Equal("Guest1001", GameClient.Instance.Player.UserVariables.NickName);
			Assert.Equal(5000, GameClient.Instance.Player.UserVariables.Coins);
		}

		// The keep-alive ping is answered with the lobby counts, and a dropped connection resumes in the lobby.
		[Fact]
		public void SessionKeepsAliveAndResumesAfterADrop()
		{
			GuestInLobby();
			GameClient.Instance.SendLobbyPing();
			Assert.True(Host.WaitFor(() => GameClient.Instance.LastPLayers == 1234 && GameClient.Instance.LastGames == 56, 10), "no lobby.pong");
			Assert.Contains("LabelNumPlayers \"1234\"", Host.Look());
			Assert.Contains("LabelNumGames \"56\"", Host.Look());
			var sfs = (Sfs2X.SmartFox)typeof(GameClient).GetField("smartfox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameClient.Instance);
			sfs.KillConnection();
			Assert.True(Host.WaitFor(() => !GameClient.Instance.IsConnected, 5), "the connection did not drop");
			Assert.True(Host.WaitFor(() => GameController.Instance.Connection.IsConnectionReady(), 30), "the session did not resume");
			Assert.IsType<BingoLobbyScene>(GameController.GetCurrentScene());
		}

		// The lobby (entered with its room modes, see GuestInLobby) enables the modes the server has and shows the player in its header.
		[Fact]
		public void LobbyShowsModesAndThePlayer()
		{
			GuestInLobby();
			Assert.All(GameClient.Instance.GameModes, m => Assert.True(m.Enabled, m.Name));
			Assert.Contains("LabelPlayerName \"Guest1001\"", Host.Look());
		}

		// A server layout with the tournaments, daily offer, extra (a BoaCompra pack) and special offer buttons; each
		// opens its screen from the lobby: the tournaments popup, the coin store, the payment page and the offer's purchase (unpaid).
		[Fact]
		public void LobbyLayoutButtonsOpenTheirScreens()
		{
			GuestInLobby();
			Server.GameServer.Start(DataWith(("rest/GET/api/gameui/{}/{}/preferences.json", """
				{ "preferences": { "id": 1, "testEnvironment": false }, "components": [
				  { "id": 1, "visible": true, "gameUIComponentType": { "uid": "BINGO_BUTTON_TOURNAMENTS" } },
				  { "id": 2, "visible": true, "gameUIComponentType": { "uid": "BINGO_BUTTON_DAILY_OFFER" } },
				  { "id": 3, "visible": true, "gameUIComponentType": { "uid": "BINGO_BUTTON_MISCELLANEOUS" }, "gameUIComponentActionType": "COMMAND", "command": "payment.pack",
				    "content": "{ \"pack_data\": { \"pack\": { \"paymentPlatform\": \"BOACOMPRA\", \"currency\": \"BRL\", \"formatPrice\": \"R$ 9,90\", \"idCurrencyPack\": 13, \"idCurrencyPackFilter\": 1 } } }" },
				  { "id": 4, "visible": true, "gameUIComponentType": { "uid": "BINGO_BUTTON_PACK" }, "content": "{ \"specialOffer\": { \"packtorequest\": \"SPECIAL\" } }" } ] }
				"""), ("rest/GET/api/payment/{}/{}/pack/uid/{}.json", """
				{ "currencyPacks": [ { "idCurrencyPack": 13, "paymentUid": "bingo.coins.150000", "formatPrice": "4.99 EUR", "filterBenefits": [ { "benefit": { "id": 1, "type": "COINS", "intVal": 150000 } } ] } ] }
				""")));
			GameController.GetCurrentScene().TravelToScene("LobbyScene");
			Assert.True(Host.WaitFor(() => Host.Find("LobbyScene/LobbyButtons/Slot3/BingoSpecialOfferButton(Clone)") != null, 30), "the layout's buttons were not built");
			var scene = GameController.GetCurrentScene();
			try
			{
				Tap<BingoLobbyButtonsConfiguration>("Slot0/BingoLastTournamentsButton(Clone)");
				Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupBingoTournaments>() != null, 10), "no tournaments popup");
				scene.ClosePopup<PopupBingoTournaments>();
				Tap<BingoLobbyButtonsConfiguration>("Slot1/BingoDailyOfferButton(Clone)");
				Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupStore>() != null, 10), "no coin store");
				scene.ClosePopup<PopupStore>();
				Tap<BingoLobbyButtonsConfiguration>("Slot2/BingoLobbyExtraButton(Clone)");
				Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupBoacompraWebview>() != null, 10), "no payment page\n" + Host.Look());
				scene.ClosePopup<PopupBoacompraWebview>();
				Assert.True(Host.WaitFor(() => Host.Find("LobbyScene/LobbyButtons/Slot3/BingoSpecialOfferButton(Clone)").transform.localScale.x == 1, 10), "the offer was not shown\n" + Host.Look());
				Assert.Contains("LabelPrice \"4.99 EUR\"", Host.Look());
				scene.ClosePopup<PopupError>();
				Tap<BingoLobbyButtonsConfiguration>("Slot3/BingoSpecialOfferButton(Clone)");
				Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupError>() != null, 10), "the offer was not bought");
				scene.ClosePopup<PopupError>();
			}
			finally { Server.GameServer.Start(ServerData); }
		}

		// Choosing a mode lists that mode's rooms; a locked room is listed but not joinable.
		[Fact]
		public void ChoosingAModeListsItsRooms()
		{
			GuestInLobby();
			Tap<BingoModeSelectorGroupWidget>("ButtonTombola");
			var holder = UnityEngine.Object.FindObjectOfType<BingoRoomCoverHolder>();
			Assert.True(Host.WaitFor(() => holder.RoomList.Count == 2 && holder.RoomList[0].GetRoomType() == BingoGameClient.BingoGameMode.TOMBOLA, 10), "no room list");
			Assert.Equal(new[] { "tombola1", "tombola2" }, holder.RoomList.Select(r => r.RoomName));
			Assert.Equal(new[] { true, false }, holder.RoomList.Select(r => r.IsJoinable));
			Assert.Contains("LabelRoomName \"tombola 1\"", Host.Look());
		}

		// The lounge (opened by the lobby's create-game button) lists the selected mode's rooms; Back (its button's action)
		// returns to the lobby; a tap on a cover whose join the server refuses leaves the lounge usable, and the next tap opens that room.
		[Fact]
		public void LoungeListsTheModesRoomsAndJoinsOne()
		{
			GuestInLobby();
			Tap<BingoModeSelectorGroupWidget>("ButtonTombola");
			Tap<BingoLobbyWidget>("ButtonCreateGame");
			Assert.True(Reach<BingoLoungeScene>(), "the lounge was not reached");
			var lounge = (BingoLoungeScene)GameController.GetCurrentScene();
			Assert.True(Host.WaitFor(() => lounge.RoomList.Count == 2, 10), "no room list");
			Assert.Equal(new[] { "tombola1", "tombola2" }, lounge.RoomList.Select(r => r.RoomName));
			Assert.True(lounge.OnBackButtonPressed());
			Assert.True(Reach<BingoLobbyScene>(), "Back did not return to the lobby");
			Tap<BingoLobbyWidget>("ButtonCreateGame");
			Assert.True(Reach<BingoLoungeScene>(), "the lounge was not reached again");
			lounge = (BingoLoungeScene)GameController.GetCurrentScene();
			Server.GameServer.Start(DataWith(("sfs/rooms/tombola1/room.join.json", "{ \"push\": [ { \"event\": \"roomJoinError\", \"errorMessage\": \"Room full\", \"errorCode\": 20 } ] }")));
			try
			{
				Tap<BingoLoungeScene>("RowContainer/Content/tombola1");
				Host.Wait(2);
				Assert.Same(lounge, GameController.GetCurrentScene());
			}
			finally { Server.GameServer.Start(ServerData); }
			Tap<BingoLoungeScene>("RowContainer/Content/tombola1");
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is BingoGameScene s && s.IsSceneReady && s.RoomName == "tombola1", 30), "the room did not open");
			Host.Wait(2);
			Assert.True(Host.Tap("GameScene/ButtonExitGame"));
			Assert.True(Reach<BingoLobbyScene>(), "the room was not left");
		}
	}
}
