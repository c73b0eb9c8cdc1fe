using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// In a process of its own: the framework's game scene stays loaded after its test.
	public class GameSceneTests
	{
		// The lobby is reached anew from the framework's game scene that a test before left loaded.
		static void ToLobby()
		{
			if (GameController.GetCurrentScene() is TaldaRio.GameScene)
			{
				Traveler.Instance.GoToLobby();
				RoomsTests.Until(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && !Traveler.IsTraveling, 10);
			}
			MiscTests.ToLobby(false);
		}

		// The framework's game scene (TaldaRio.GameScene; no bingo path travels to it, so the test does): in a joined room
		// a tap on its raise button opens the increase-bet popup, accepting proposes double the
		// bet (game.increaseBet), and the room's increaseBet variable from the server holds the button while the others answer.
		[Fact]
		public void RaisingTheBetInTheFrameworksGameScene()
		{
			ToLobby();
			Server.GameServer.Start(RoomsTests.DataWith(
				("sfs/room.join.json", "{ \"push\": [ { \"event\": \"roomJoin\", \"room\": { \"id\": 702, \"name\": \"pairs702\", \"groupId\": \"game\", \"variables\": { \"r\": { \"bel\": 500 } } } } ] }"),
				("sfs/game.increaseBet.json", "{ \"push\": [ { \"event\": \"roomVariablesUpdate\", \"variables\": { \"increaseBet\": { \"waiting\": true, \"allowed\": true, \"creator\": 1001 } } } ] }")));
			GameClient.Instance.RequestRoomJoin("pairs702");
			Assert.True(RoomsTests.Until(() => GameClient.Instance.GetLastJoinedRoom()?.Name == "pairs702", 10), "the room was not joined");
			RoomsTests.Until(() => !Traveler.IsTraveling);
			PlayerHost.Player.Scenes["TaldaRioGameScene"] = "TaldaRio.GameScene";
			Traveler.TravelToScene(Traveler.TravelConfig.Force("TaldaRioGameScene"));
			Assert.True(RoomsTests.Until(() => GameController.GetCurrentScene() is TaldaRio.GameScene && GameController.GetCurrentScene().IsSceneReady && !Traveler.IsTraveling, 10), "the game scene did not load");
			var button = PlayerHost.Player.Find("TaldaRioGameScene/ButtonIncreaseBet").GetComponent<WidgetButtonIncreaseBet>();
			Assert.True(PlayerHost.Player.Tap("TaldaRioGameScene/ButtonIncreaseBet"));
			GameObject popup = null;
			Assert.True(RoomsTests.Until(() => (popup = PlayerHost.Player.Find("PopupIncreaseBet(Clone)")) != null, 5), "no increase-bet popup");
			var accept = popup.GetComponent<PopupIncreaseBet>().GetChildButton("buttonAccept");
			accept.OnTouched(accept);
			Assert.True(RoomsTests.Until(() => button.Disabled, 5), "the raise button is not held while waiting");
		}

		// In the framework's game scene a joined room that waits for players opens the waiting popup (from the cached player
		// status); the server's game.start asks to confirm the start, accepting sends game.confirm, and game.startcancel closes the wait.
		[Fact]
		public void WaitingForPlayersAndConfirmingTheServersStart()
		{
			ToLobby();
			Server.GameServer.Start(RoomsTests.DataWith(
				("sfs/room.join.json", "{ \"push\": [ { \"event\": \"roomJoin\", \"room\": { \"id\": 703, \"name\": \"duel703\", \"groupId\": \"game\", \"maxUsers\": 2, \"variables\": { \"r\": { \"bel\": 500, \"o\": 1 }, \"$GS\": \"NEW\" } } },"
					+ " { \"cmd\": \"playerStatus\", \"params\": { \"players\": [ { \"playerId\": 1, \"position\": 0, \"psId\": 1001, \"nickname\": \"Guest1001\" } ] } },"
					+ " { \"delay\": 4, \"cmd\": \"game.start\", \"params\": {} } ] }"),
				("sfs/game.confirm.json", "{ \"cmd\": \"game.startcancel\", \"params\": {} }")));
			GameClient.Instance.RequestRoomJoin("duel703");
			Assert.True(RoomsTests.Until(() => GameClient.Instance.GetLastJoinedRoom()?.Name == "duel703", 10), "the room was not joined");
			RoomsTests.Until(() => !Traveler.IsTraveling);
			PlayerHost.Player.Scenes["TaldaRioGameScene"] = "TaldaRio.GameScene";
			Traveler.TravelToScene(Traveler.TravelConfig.Force("TaldaRioGameScene"));
			GameObject waiting = null;
			Assert.True(RoomsTests.Until(() => (waiting = PlayerHost.Player.Find("PopupWaitingUsers(Clone)")) != null, 10), "no waiting popup");
			Assert.Equal("500", waiting.GetComponent<PopupWaitingUsers>().GetChildLabel("LabelBetValue").text);
			PopupGeneric confirm = null;
			Assert.True(RoomsTests.Until(() => (confirm = Object.FindObjectOfType<PopupGeneric>()) != null, 10), "the server's start was not offered");
			confirm.buttonAccept.OnTouched(confirm.buttonAccept);
			Assert.True(RoomsTests.Until(() => !Object.FindObjectOfType<PopupGeneric>() && !Object.FindObjectOfType<PopupLoading>() && PlayerHost.Player.Find("PopupWaitingUsers(Clone)") != null, 5), "the start was not cancelled");
		}
	}
}
