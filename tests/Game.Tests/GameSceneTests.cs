using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Job 57 in a process of its own: the framework's game scene stays loaded after its test.
	public class GameSceneTests
	{
		// Job 57: the framework's game scene (TaldaRio.GameScene; no bingo path loads it, so the test loads it as its scene would):
		// in a joined room its raise button (pressed as a tap presses it) opens the increase-bet popup, accepting proposes double the
		// bet (game.increaseBet), and the room's increaseBet variable from the server holds the button while the others answer.
		[Fact]
		public void RaisingTheBetInTheFrameworksGameScene()
		{
			MiscTests.ToLobby(false);
			Server.GameServer.Start(RoomsTests.DataWith(
				("sfs/room.join.json", "{ \"push\": [ { \"event\": \"roomJoin\", \"room\": { \"id\": 702, \"name\": \"pairs702\", \"groupId\": \"game\", \"variables\": { \"r\": { \"bel\": 500 } } } } ] }"),
				("sfs/game.increaseBet.json", "{ \"push\": [ { \"event\": \"roomVariablesUpdate\", \"variables\": { \"increaseBet\": { \"waiting\": true, \"allowed\": true, \"creator\": 1001 } } } ] }")));
			GameClient.Instance.RequestRoomJoin("pairs702");
			Assert.True(RoomsTests.Until(() => GameClient.Instance.GetLastJoinedRoom()?.Name == "pairs702", 10), "the room was not joined");
			RoomsTests.Until(() => !Traveler.IsTraveling);
			PlayerHost.Player.Scenes["TaldaRioGameScene"] = "TaldaRio.GameScene";
			UnityEngine.SceneManagement.SceneManager.LoadScene("TaldaRioGameScene");
			Assert.True(RoomsTests.Until(() => GameController.GetCurrentScene() is TaldaRio.GameScene, 10), "the game scene did not load");
			PlayerHost.Player.Wait(1);
			var button = PlayerHost.Player.Find("TaldaRioGameScene/ButtonIncreaseBet").GetComponent<WidgetButtonIncreaseBet>();
			button.OnTouched(button);
			GameObject popup = null;
			Assert.True(RoomsTests.Until(() => (popup = PlayerHost.Player.Find("PopupIncreaseBet(Clone)")) != null, 5), "no increase-bet popup");
			var accept = popup.GetComponent<PopupIncreaseBet>().GetChildButton("buttonAccept");
			accept.OnTouched(accept);
			Assert.True(RoomsTests.Until(() => button.Disabled, 5), "the raise button is not held while waiting");
		}
	}
}
