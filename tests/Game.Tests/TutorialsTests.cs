using System;
using System.IO;
using TaldaRio;
using UnityEngine;
using Xunit;
using Host = PlayerHost.Player;

namespace Game.Tests
{
	// Loading tips, the tutorials (the game's own data), the room's info and the rookie rooms, from the program's start (a new
	// guest in the lobby). The rookie rooms (bingo751's answers and prefabs under the name rookie75, bingo1's answers under the name
	// rookie) are this class's own copies.
	[TestCaseOrderer("Game.Tests.ByName", "Game.Tests")]
	public class TutorialsTests : IClassFixture<TutorialsTests.Lobby>
	{
		public class Lobby
		{
			public Lobby()
			{
				Host.Paced = true;
				string list = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/room.list.json")), room = "\"rooms\": [ { \"roomName\": \"{0}\", \"type\": \"{1}\", \"active\": true, \"canJoin\": true, \"or\": 0, \"level\": 1, \"maxCards\": 4 },";
				string join = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo1/room.join.json"));
				string bingo = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/room.list/mode=bingo.json"));
				// Madrid's round, bought as the room's tutorial asks, starts with its first ball and calls the others a minute later; the server
				// counts the guest's first game.
				string buy = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/madrid/store.buy.json")), "\"delay\": ([0-9.]+), \"cmd\": \"b\"",
					m => "\"delay\": " + (double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) is double d && d > 1.5 ? d + 60 : d).ToString(System.Globalization.CultureInfo.InvariantCulture) + ", \"cmd\": \"b\"");
				string data = RoomsTests.DataWith(("sfs/room.list/mode=bingo75.json", list.Replace("\"rooms\": [", room.Replace("{0}", "rookie75").Replace("{1}", "bingo75"))),
					("sfs/room.list/mode=bingo.json", bingo.Replace("\"rooms\": [", room.Replace("{0}", "rookie").Replace("{1}", "bingo"))),
					("sfs/room.join/nameRoom=madrid.json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/madrid/room.join.json"))),
					("sfs/rooms/madrid/store.buy.json", buy.Replace("\"push\": [", "\"push\": [{\"delay\": 0.5, \"event\": \"userVariablesUpdate\", \"variables\": {\"g\": [1, 0]}},")));
				Copy(Path.Combine(data, "sfs/rooms/bingo751"), Path.Combine(data, "sfs/rooms/rookie75"), "bingo751", "rookie75");
				// The rookie round is one game (2001) whose balls start when the tutorial asks for them (a mark of -1): four of the
				// line, then two more, leaving 61 to the power-up.
				string rookie = Path.Combine(data, "sfs/rooms/rookie75/"), marks = Path.Combine(data, "sfs/bingo75.markNumber");
				File.WriteAllText(rookie + "bingo75.powerUp.json", File.ReadAllText(rookie + "bingo75.powerUp.json").Replace("2002", "2001"));
				File.Move(rookie + "bingo75.markNumber.json", marks + ".json");
				Directory.CreateDirectory(marks);
				File.WriteAllText(Path.Combine(marks, "number=-1.json"), File.ReadAllText(rookie + "bingo75.addPlayer.json").Replace("46, 61]", "46, 2]")
					.Replace("{\"delay\": 5.5", "{\"delay\": 7, \"event\": \"roomVariablesUpdate\", \"variables\": {\"playingGameStatus\": {\"gameId\": 2001, \"version\": 8, \"state\": \"PLAYING\", \"thrownBalls\": [1, 16, 31, 46, 2, 17], \"autoMark\": true, \"msPerBall\": 1000, \"patternsUIDs\": [\"LINE\"], \"maxBingos\": 3, \"winners\": []}}}, {\"delay\": 5.5"));
				Copy(Path.Combine(data, "sfs/rooms/bingo1"), Path.Combine(data, "sfs/rooms/rookie"), "bingo1", "rookie");
				File.WriteAllText(Path.Combine(data, "sfs/rooms/rookie/room.join.json"), join.Replace("bingo1", "rookie").Replace("\"gv_en\": 2", "\"gv_en\": 2, \"rookie\": true, \"nextRoomAfterRookie\": \"madrid\""));
				string props = Path.Combine(data, "rest/GET/api/globalProperties.json");
				File.WriteAllText(props, File.ReadAllText(props).Replace("{ \"name\": \"bingo751\",", "{ \"name\": \"rookie75\", \"uses_bundles\": false }, { \"name\": \"rookie\" }, { \"name\": \"bingo751\","));
				string res = Path.Combine(Path.GetTempPath(), "bingo-tutorials-res-" + Path.GetRandomFileName());
				Copy(UnityEngine.Engine.ResourcesPath, res, null, null);
				Copy(Path.Combine(res, "bingo/Prefabs/Widgets/Bingo75/bingo751"), Path.Combine(res, "bingo/Prefabs/Widgets/Bingo75/rookie75"), null, null);
				string settings = Path.Combine(res, "Settings/ProjectSettings.json");
				File.WriteAllText(settings, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(settings), "\"bingo/Prefabs/Widgets/Bingo75/bingo751/(\\w+)\"", "$0, \"bingo/Prefabs/Widgets/Bingo75/rookie75/$1\""));
				Server.GameServer.Start(data);
				Host.Start(Path.Combine(Path.GetTempPath(), "bingo-tutorials-test-" + Path.GetRandomFileName()));
				UnityEngine.Engine.ResourcesPath = res;
				Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is LoginScene, 60), "LoginScene was not reached");
				GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
				Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && BingoUserFiltersManager.Instance.UserFiltersForTips != null, 60), "the lobby was not reached");
				Host.Wait(3);
			}

			static void Copy(string from, string to, string name, string rename)
			{
				foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
				{
					string target = Path.Combine(to, Path.GetRelativePath(from, f));
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.WriteAllText(target, name == null ? File.ReadAllText(f) : File.ReadAllText(f).Replace(name, rename));
				}
			}
		}

		// The lobby tutorial (a guest who has played no game) opens pointing at the 90-ball button; a tap on it moves on to the room madrid,
		// whose tap takes the guest into that room. There the room's tutorial points at the buy buttons; once the guest buys (the server
		// counts the game), the room's info button opens the game's info, and back in the lobby the tutorial stays closed.
		[Fact]
		public void ALobbyTutorialLeadsTheNewGuestIntoMadrid()
		{
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingoGenericTutorial(Clone)") != null, 10), Host.Look());
			Host.Wait(1);
			Assert.Contains("Tutorial.Lobby.Step0", Host.Look());
			Assert.NotNull(Host.Find("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonBingo90/ArrowSprite"));
			// Taps pass once the lobby's travel has ended; the tutorial accepts them within the button's sprite and its remote image.
			Assert.True(Host.WaitFor(() => !Traveler.IsTraveling, 20));
			Assert.True(TaldaRio.Extensions.BoundsExt.Contains2D(TaldaRio.Extensions.ComponentExt.GetMaxBounds(Host.Find("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonBingo90")), new Vector3(120, 150, 0)));
			Assert.False(Host.Tap("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonBingo75") && Host.WaitFor(() => Host.Find("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/rookie75") != null, 3));
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonBingo90"));
			Assert.True(Host.WaitFor(() => Host.Find("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/madrid/ArrowSprite") != null, 10), Host.Look());
			Assert.Contains("Tutorial.Lobby.Step1", Host.Look());
			Host.Wait(1);
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/madrid"));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is BingoGameScene s && s.RoomName == "madrid" && !Traveler.IsTraveling, 30), Host.Look());
			Assert.True(Host.WaitFor(() => Host.Find("GameScene/BuyWidget/ButtonCards1/ArrowSprite") != null, 10), Host.Look());
			Assert.Contains("Tutorial.NewbieGames.Step0", Host.Look());
			Assert.True(Host.Tap("GameScene/BuyWidget/ButtonCards2"));
			Assert.True(Host.WaitFor(() => Host.Find("PopupSystem(Clone)") != null, 10), Host.Look());
			Assert.True(Host.Tap("PopupSystem(Clone)/ButtonBuy"));
			Host.Wait(1);
			Assert.True(Host.Tap("GameScene/ButtonInfo"));
			Assert.True(Host.WaitFor(() => Host.Find("PopupGameInfo(Clone)") != null, 5), Host.Look());
			Assert.Contains("LabelTitle \"PopupGameInfo.Title\"", Host.Look());
			Assert.True(Host.Tap("PopupGameInfo(Clone)/ButtonClose"));
			Host.Wait(1);
			Assert.True(Host.Tap("GameScene/ButtonExitGame"));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && !Traveler.IsTraveling, 30), Host.Look());
			Host.Wait(3);
			Assert.Null(Host.Find("PopupBingoGenericTutorial(Clone)"));
		}

		// The rookie room, entered from the lobby: its store tutorial opens at its first step (the power-up store).
		[Fact]
		public void RookieRoomOpensItsStoreTutorial()
		{
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonBingo75"));
			Assert.True(Host.WaitFor(() => Host.Find("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/rookie75") != null, 20), Host.Look());
			Host.Wait(2);
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/rookie75"));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is TaldaRio.Bingo.Bingo75GameScene s && s.RoomName == "rookie75" && Host.Find("PopupBingo75Tutorial(Clone)") != null, 30), Host.Look());
			Host.Wait(2);
			Assert.Contains("MessageLabel \"Bingo75GameScene.Tutorial.Step0\"", Host.Look());
			// The room's own buy buttons are locked; the player taps the store power-up it points at: the tutorial moves on to the
			// timer, and when the bought round starts, on to the game's part (remaining bingos and patterns).
			Assert.False(Host.Find("Bingo75GameScene/VirtualBuyWidget/Bingo75BuyWidget(Clone)/ButtonBuy1").GetComponent<TaldaRio.Button>().HasInput);
			Assert.True(Host.Tap("Bingo75GameScene/VirtualBuyWidget/Bingo75BuyWidget(Clone)/PowerUpsBuyManager/VirtualPowerUpStorePosition1/Bingo75BuyStorePowerUpWidget(Clone)"));
			Assert.True(Host.WaitFor(() => Host.Look().Contains("MessageLabel \"Bingo75GameScene.Tutorial.Step1\""), 10), Host.Look());
			Assert.True(Host.WaitFor(() => Host.Look().Contains("MessageLabel \"Bingo75GameScene.Tutorial.Step2\""), 10), Host.Look());
			// A touch moves on to the power-up tip; a touch on that asks for the balls, and each of the first five points at its slot.
			Assert.True(Host.Tap("PopupBingo75Tutorial(Clone)"));
			Assert.True(Host.WaitFor(() => Host.Look().Contains("MessageLabel \"Bingo75GameScene.Tutorial.Step3\""), 10), Host.Look());
			Assert.True(Host.Tap("PopupBingo75Tutorial(Clone)"));
			Assert.True(Host.WaitFor(() => Host.Look().Contains("MessageLabel \"Bingo75GameScene.Tutorial.Step5\""), 15), Host.Look());
		}

		// The lobby's loading popup (the game's PopupLoading prefab, a PopupBingoLoading) shows a game tip: of the server's tips, the
		// one whose user filter the server passes; the tip whose filter fails and the one above the player's level are left out.
		[Fact]
		public void LoadingPopupInTheLobbyShowsAGameTip()
		{
			for (int i = 0; i < 2; i++)
			{
				Traveler.Instance.ShowLoadingPopup(() => { });
				Assert.True(Host.WaitFor(() => Host.Find("PopupLoading(Clone)") != null, 10), Host.Look());
				Assert.Contains("LabelOptionalMessage \"Tips.game.patterns\"", Host.Look());
				Traveler.Instance.HideLoadingPopup();
				Assert.True(Host.WaitFor(() => Host.Find("PopupLoading(Clone)") == null, 10), Host.Look());
			}
		}

		// The 90-ball rookie room (r.rookie, nextRoomAfterRookie madrid), entered from the lobby's list, hides its exit button and opens its
		// tutorial at the buy button; buying moves it on to the timer, the round's start to the prize pot. When the end popup of its round
		// closes, the player is moved on into madrid.
		[Fact]
		public void TheNinetyBallRookieRoomMovesThePlayerOnToItsNextRoom()
		{
			Traveler.Instance.GoToLobby();
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && !Traveler.IsTraveling, 30), Host.Look());
			Host.Wait(2);
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonBingo90"));
			Assert.True(Host.WaitFor(() => Host.Find("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/rookie") != null, 20), Host.Look());
			Host.Wait(2);
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/rookie"));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is BingoGameScene s && s.RoomName == "rookie" && !Traveler.IsTraveling, 30), Host.Look());
			Assert.True(Host.WaitFor(() => Host.Find("GameScene/BuyWidget/ButtonCards2/ArrowSprite") != null, 10), Host.Look());
			Assert.Contains("LabelMessage \"Tutorial.Rookie.Step0\"", Host.Look());
			Assert.False(Host.Find("GameScene/ButtonExitGame").activeSelf);
			Assert.True(Host.Tap("GameScene/BuyWidget/ButtonCards2"));
			Assert.True(Host.WaitFor(() => Host.Look().Contains("LabelMessage \"Tutorial.Rookie.Step1\""), 10), Host.Look());
			Assert.NotNull(Host.Find("GameScene/BuyWidget/TimerClock/ArrowSprite"));
			Assert.True(Host.WaitFor(() => Host.Look().Contains("LabelMessage \"Tutorial.Rookie.Step2\""), 10), Host.Look());
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingoGameEnd(Clone)") != null, 30), Host.Look());
			GameController.GetCurrentScene().ClosePopup<PopupSystem>();
			Host.Wait(2);
			Assert.True(Host.Tap("PopupBingoGameEnd(Clone)/acceptButton"));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is BingoGameScene s && s.RoomName == "madrid", 30), Host.Look());
		}
	}
}
