using System;
using System.IO;
using System.Linq;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Rooms and bingo play, run from the program's start against the server stand-in's data.
	public class RoomsTests
	{
		internal static string DataWith(params (string file, string json)[] files)
		{
			string src = Path.Combine(AppContext.BaseDirectory, "ServerData"), dir = Path.Combine(Path.GetTempPath(), "bingo-rooms-" + Path.GetRandomFileName());
			foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(dir, Path.GetRelativePath(src, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			foreach (var (file, json) in files) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file))); File.WriteAllText(Path.Combine(dir, file), json); }
			return dir;
		}

		// The shipped guest once it has played before: the server counts a game ("g") and no longer marks it a newbie, so the lobby keeps
		// its first-time tutorial closed and the 90-ball room opens no newbie tutorial.
		internal static (string, string) ReturningGuest => ("sfs/login.json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/login.json"))
			.Replace("\"g\": [0, 0]", "\"g\": [1, 0]").Replace("\"newbie\": true", "\"newbie\": false"));

		// Its prefs on the server (newer than the device's): the tutorials of the 90-ball room's gift button and of the lobby's bonus
		// buttons shown.
		internal static (string, string) ReturningPrefs => ("rest/GET/api/user/config/{}/{}.json",
			"{ \"metadata\": { \"nounce\": 7 }, \"bingo\": { \"giftcardstutorialshown\": true, \"dailybonustutorialshown\": true, \"extrabonustutorialshown\": true } }");

		// Runs the body with the game's and the server stand-in's log (stderr) caught in the writer it is handed.
		internal static void WithLog(Action<StringWriter> body)
		{
			var log = new StringWriter();
			TextWriter stderr = Console.Error;
			Console.SetError(TextWriter.Synchronized(log));
			try { body(log); }
			finally { Console.SetError(stderr); }
		}

		// Frames run unpaced while the server stand-in answers on the clock, so a wait is bounded in real seconds.
		internal static bool Until(Func<bool> condition, double seconds = 20)
		{
			for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; PlayerHost.Player.Frame())
				if (condition()) return true;
			return condition();
		}

		internal static void Start(string data)
		{
			PlayerHost.Player.Paced = true;
			Server.GameServer.Start(data);
			PlayerHost.Player.Start(Path.Combine(Path.GetTempPath(), "bingo-rooms-test-" + Path.GetRandomFileName()));
			Assert.True(Until(() => GameController.GetCurrentScene() is LoginScene), "LoginScene was not reached");
		}

		// A guest taps through the login selector and its advice from the program's start, to the lobby.
		internal static void GuestTapsToLobby(string data, string name)
		{
			PlayerHost.Player.Paced = true;
			Server.GameServer.Start(data);
			PlayerHost.Player.Start(Path.Combine(Path.GetTempPath(), name + Path.GetRandomFileName()));
			Assert.True(PlayerHost.Player.WaitFor(() => GameController.GetCurrentScene() is LoginScene, 60), "LoginScene was not reached");
			PlayerHost.Player.Wait(1);
			PlayerHost.Player.Tap("PopupLoginSelector(Clone)/ButtonGuestLogin");
			PlayerHost.Player.Wait(2);
			PlayerHost.Player.Tap("PopupLoginGuestAdvice(Clone)/ButtonGuestLogin");
			// The guest's first session drops and resumes in the lobby.
			PlayerHost.Player.WaitFor(() => !GameClient.Instance.IsConnected, 10);
			Assert.True(PlayerHost.Player.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && GameController.Instance.Connection.IsConnectionReady() && ((BingoGameClient)GameClient.Instance).Rookies?.Count == 3 && !Traveler.IsTraveling, 60), "the lobby was not reached");
			PlayerHost.Player.Wait(3);
		}

		// After a drop the server puts the player back in the 90-ball room (client ready answered with the room join);
		// the game scene opens on that room at store time. The buy button's purchase (2 cards) goes out as store.buy and its status
		// deals the server's two cards, whose numbers the board lays out by line. The server's balls then auto-mark card 1 line by
		// line; its line, two lines and bingo are won in turn and announced to the player. The win takes the player to level 2
		// (lobby.levelUp): the level-up popup shows the levels either side and closes on its accept button.
		[Fact]
		public void RejoinAfterADropThenBuyCardsAndPlayARoundToBingo()
		{
			string buy = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo1/store.buy.json")).TrimEnd();
			buy = buy.Substring(0, buy.Length - 2) + ", {\"delay\": 9.0, \"cmd\": \"lobby.levelUp\", \"params\": {\"l\": 2, \"ben\": [{\"de\": \"lobby.coins\", \"int\": 500}]}}]}";
			Start(DataWith(ReturningGuest, ReturningPrefs, ("sfs/lobby.clientready.json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo1/room.join.json"))),
				("sfs/store.autoBuy/cards=2.json", "{}"), ("sfs/rooms/bingo1/store.buy.json", buy)));
			GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
			Assert.True(Until(() => GameController.GetCurrentScene() is BingoGameScene), "the game scene was not reached");
			Assert.True(Until(() => PlayerHost.Player.Find("GameScene/LabelGameId").GetComponent<tk2dTextMesh>().text == "id: 1001"), "the room's status did not arrive");
			Assert.Equal("bingo1", ((BingoGameScene)GameController.GetCurrentScene()).RoomName);
			Assert.Equal("+2", PlayerHost.Player.Find("GameScene/BuyWidget/ButtonCards2/LabelNumCards").GetComponent<tk2dTextMesh>().text);

			// Auto-buy: a tap on each slider takes half its range (2 of 4 cards, 15 of 30 games) and the save button sends them
			// as store.autoBuy, which the server answers from the file for 2 cards.
			Until(() => !Traveler.IsTraveling);
			WithLog(log =>
			{
				foreach (string tap in new[] { "SliderCards", "SliderGames", "ButtonSave" }) Assert.True(PlayerHost.Player.Tap("GameScene/BuyWidget/" + tap));
				Assert.True(Until(() => log.ToString().Contains("store.autoBuy -> sfs/store.autoBuy/cards=2.json"), 5), "no auto-buy of 2 cards was sent\n" + log);
			});
			Assert.Equal("15", PlayerHost.Player.Find("GameScene/BuyWidget/SliderGames/LabelValue").GetComponent<tk2dTextMesh>().text);

			UnityEngine.Object.FindObjectOfType<BingoBuyWidget>().BuyCards(2, false);
			CardBoardWidget[] cards = null;
			Assert.True(Until(() => (cards = UnityEngine.Object.FindObjectsOfType<CardBoardWidget>().Where(c => c.IsBought).OrderBy(c => c.CardId).ToArray()).Length == 2), "the bought cards were not dealt");
			Assert.Equal(new byte[] { 1, 2 }, cards.Select(c => c.CardId).ToArray());
			Assert.Equal(new byte[] { 1, 12, 23, 34, 45 }, cards[0].CardLines[0].Cells.Where(c => c.Value != 0).Select(c => c.Value).ToArray());

			var play = UnityEngine.Object.FindObjectOfType<BingoPlayWidget>();
			Assert.True(Until(() => play.GetPricesAlreadyWon().Count == 3), "the round was not played to a bingo");
			Assert.Equal(new[] { BingoWinners.Type.Line, BingoWinners.Type.DoubleLine, BingoWinners.Type.Bingo }, play.GetPricesAlreadyWon());
			// The board is built again when the round starts: the cards are looked up anew.
			cards = UnityEngine.Object.FindObjectsOfType<CardBoardWidget>().Where(c => c.IsBought).OrderBy(c => c.CardId).ToArray();
			Assert.Equal(new[] { 15, 0 }, cards.Select(c => c.CellPool.Count(x => x.IsMarked)).ToArray());
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<PopupBingoGameUserWins>());

			Assert.True(Until(() => PlayerHost.Player.Find("PopupLevelUp(Clone)") != null), "no level-up popup");
			Assert.Equal(new[] { "2", "1", "3", "+500" }, new[] { "LabelLevel", "SpriteLevelBefore/LabelLevelBefore", "SpriteLevelAfter/LabelLevelAfter", "LabelRewardCoins" }
				.Select(l => PlayerHost.Player.Find("PopupLevelUp(Clone)/" + l).GetComponent<tk2dTextMesh>().text));
			Assert.True(PlayerHost.Player.Tap("PopupLevelUp(Clone)/ButtonAccept"));
			Assert.True(Until(() => PlayerHost.Player.Find("PopupLevelUp(Clone)") == null), "the level-up popup did not close");
		}
	}
}
