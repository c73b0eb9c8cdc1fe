using System;
using System.IO;
using System.Linq;
using TaldaRio;
using TaldaRio.Bingo;
using UnityEngine;
using Xunit;
using Host = PlayerHost.Player;

namespace Game.Tests
{
	// The 75-ball room, its power-ups, voices and tutorials, from the program's start.
	[TestCaseOrderer("Game.Tests.ByName", "Game.Tests")]
	public class Bingo75Tests : IClassFixture<Bingo75Tests.Lobby>
	{
		// The game is started once for these tests, a guest in the lobby.
		public class Lobby
		{
			public Lobby()
			{
				RoomsTests.GuestTapsToLobby(RoomsTests.DataWith(RoomsTests.ReturningGuest), "bingo-75-test-");
			}
		}

		// Entered from the lobby (EnterRoom), a tap on the one-card buy button sends bingo75.addPlayer; the server's balls auto-mark the card's top line and a
		// tap on the card's call-bingo button wins the round (bingo75.callBingo answers the winners and the finished game).
		// While the bought card waits for the round, the store shows the room's shooter (Bingo75BuyMiniGame), whose shot takes
		// its bet and wins the server's prize.
		[Fact]
		public void BuyACardAndWinTheLine()
		{
			var scene = EnterRoom();
			Assert.True(Host.Tap("Bingo75GameScene/VirtualBuyWidget/Bingo75BuyWidget(Clone)/ButtonBuy1"));
			const string shooter = "Bingo75GameScene/VirtualBuyWidget/Bingo75BuyWidget(Clone)/MiniGameWidget/Bingo75BuyMiniGame(Clone)/Candy75Minigame";
			Assert.True(Host.WaitFor(() => Host.Find(shooter)?.activeInHierarchy == true, 1), "no shooter at store time\n" + Host.Look());
			var coins = GameClient.Instance.Player.UserVariables.Coins;
			Host.Wait(0.3f); // the buy button's press holds the room's input while it scales back
			Assert.True(Host.Tap(shooter + "/ButtonShoot"));
			Assert.True(Host.WaitFor(() => Host.Find(shooter + "/LabelPrizeValue")?.GetComponent<tk2dTextMesh>().text == "400", 5), "the shot won nothing");
			Assert.Equal(coins - 100, GameClient.Instance.Player.UserVariables.Coins);
			Assert.True(Host.WaitFor(() => scene.playingGameStatus.GameId == 2001 && scene.playingGameStatus.ThrownBalls?.Length == 5, 30), "the balls were not called\n" + Host.Look());
			// The room's voice (gv_en) calls each ball in turn; the last one called is 61.
			Assert.True(Host.WaitFor(() => AudioManager.Instance.GetComponents<AudioSource>().Any(a => a.clip?.name == "chico_ball_61"), 5), "ball 61 was not called out");
			Host.Wait(1);
			Assert.True(Host.Tap(Card + "/ButtonCallBingo"), Host.Look());
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingo75EndGameWinner(Clone)") != null, 10), "the bingo was not won\n" + Host.Look());
			Assert.True(Host.Find(Card + "/AnimBingoCalled").activeInHierarchy);
			Assert.Equal("FINISHED", scene.playingGameStatus.State);
			// The win is told in the room's chat, laid out between the menu button and the chat's roll button.
			Assert.True(Host.WaitFor(() => Host.Find("Bingo75GameScene/ChatWidget/ChatWidget(Clone)/LastChatMsg/ChatMessageLabel")?.GetComponent<tk2dTextMesh>().text.Length > 0, 5), "the win's chat line was not shown");
		}

		// Auto-call: in a room whose status sets the bingo auto-call at 0 balls, a new card (no pattern yet, its call-bingo
		// button hidden) calls no bingo: back in the room (left and entered again), the bought card's round plays its five balls, and the
		// line, which the server's status then reports on the card, is called by itself and won.
		[Fact]
		public void BuyACardAndWinTheLineWithAutoCallAtZero()
		{
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingo75EndGameWinner(Clone)") == null, 15), "the round's end popup stays open");
			string add = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo751/bingo75.addPlayer.json")), line = "\"maxBingos\": 1, \"patternsUIDs\": [\"LINE\"]";
			add = add.Remove(add.IndexOf(line), line.Length).Insert(add.IndexOf(line), "\"maxBingos\": 1, \"patternsUIDs\": []");
			Server.GameServer.Start(RoomsTests.DataWith(("sfs/rooms/bingo751/bingo75.addPlayer.json", add.Replace("\"autoMark\": true,", "\"autoMark\": true, \"numBallsToAutoCallBingo\": 0,"))));
			Assert.True(EnterRoom().OnBackButtonPressed());
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && !Traveler.IsTraveling, 30), "the lobby was not reached");
			Host.Wait(2);
			var scene = EnterRoom();
			Assert.True(Host.Tap("Bingo75GameScene/VirtualBuyWidget/Bingo75BuyWidget(Clone)/ButtonBuy1"));
			bool allBalls = false;
			Assert.True(Host.WaitFor(() =>
			{
				allBalls |= scene.playingGameStatus.GameId == 2001 && scene.playingGameStatus.State == "PLAYING" && scene.playingGameStatus.ThrownBalls?.Length == 5;
				return Host.Find("PopupBingo75EndGameWinner(Clone)") != null;
			}, 30), "the line was not called\n" + Host.Look());
			Assert.True(allBalls, "a bingo was called before the card had its line");
			Server.GameServer.Start(RoomsTests.DataWith(RoomsTests.ReturningGuest));
		}

		// At store time (here after the round) a tap on the store power-up spends its coins and
		// sends bingo75.powerUp; the answer brings the pack's four cards and the spent power-up leaves the store.
		[Fact]
		public void StoreTimeBuysTheFourCardsPowerUp()
		{
			EnterRoom();
			const string powerUp = "Bingo75GameScene/VirtualBuyWidget/Bingo75BuyWidget(Clone)/PowerUpsBuyManager/VirtualPowerUpStorePosition1/Bingo75BuyStorePowerUpWidget(Clone)";
			Assert.True(Host.WaitFor(() => Host.Find(powerUp)?.activeInHierarchy == true, 20), Host.Look());
			Host.Wait(2);
			var coins = GameClient.Instance.Player.UserVariables.Coins;
			Assert.True(Host.Tap(powerUp));
			Assert.True(Host.WaitFor(() => Host.Look().Contains("LabelNumCardsBoughtValue \"4\""), 10), "no cards came with the power-up\n" + Host.Look());
			Assert.Equal(coins - 300, GameClient.Instance.Player.UserVariables.Coins);
			Assert.False(Host.Find(powerUp).activeInHierarchy);
		}

		// Use: the pack's game starts; the player's free coins power-up, enabled in play, is tapped and sent as bingo75.powerUp
		// (its uid); the answer plays the power-up on every card.
		[Fact]
		public void TheFourCardsPlayWithTheCoinsPowerUp()
		{
			EnterRoom();
			const string powerUp = "Bingo75GameScene/PlayWidget/VirtualPowerUpsManager/Bingo75GamePowerUpsManager(Clone)/VirtualPowerUpPosition1/Bingo75GamePowerUpWidget(Clone)";
			Assert.True(Host.WaitFor(() => Host.Find(powerUp)?.activeInHierarchy == true && !Host.Find(powerUp).GetComponent<Button>().Disabled, 20), Host.Look());
			Host.Wait(2);
			Assert.True(Host.Tap(powerUp));
			Assert.True(Host.WaitFor(() => Host.Find("Bingo75GameScene/PlayWidget/CardsManager/VirtualCardPosition4/Bingo75CardBoardWidget(Clone)/RANDOM_COINS")?.activeInHierarchy == true, 10), Host.Look());
		}

		// Special round, jackpot: game 2002's call bingo is answered with a jackpot card and a SPECIAL_ROUND status; the card opens
		// PopupBingo75Jackpot with the jackpot prize, the round opens PopupBingo75SpecialRound, and the FINISHED round pays the special prize.
		[Fact]
		public void TheSpecialRoundPaysTheJackpotAndTheSpecialPrize()
		{
			EnterRoom();
			string data = Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo751/"), pack = File.ReadAllText(data + "bingo75.powerUp.json");
			string status(int v, string state, string winners) => "{\"gameId\": 2002, \"version\": " + v + ", \"state\": \"" + state + "\", \"specialRound\": true, \"thrownBalls\": [1, 16, 31, 46, 61], \"autoMark\": true, \"msPerBall\": 1000, \"patternsUIDs\": [\"LINE\"], \"maxBingos\": 3, \"bingoSpecialPrizeCurrencyType\": \"COINS\", \"jackpotBingoPrize\": 5000, \"jackpotBingoPrizeCurrencyType\": \"COINS\", \"winners\": [], \"winnersJackpotBingo\": [[{\"idUser\": 1001, \"nickname\": \"Guest1001\", \"prize\": 5000, \"prizeType\": \"COINS\"}]], \"winnersSpecial\": " + winners + "}";
			string won = "[[{\"idUser\": 1001, \"nickname\": \"Guest1001\", \"prize\": 700, \"prizeType\": \"COINS\"}]]";
			var answer = pack.Substring(0, pack.IndexOf(", \"push\"") - 1).Replace("[\"LINE\"]}", "[\"LINE\"], \"jackpotBingo\": true, \"bingos\": 1}") + ", \"gameStatus\": " + status(10, "SPECIAL_ROUND", "[]") + "}, \"push\": [" +
				"{\"delay\": 3, \"event\": \"roomVariablesUpdate\", \"variables\": {\"playingGameStatus\": " + status(11, "SPECIAL_ROUND", won) + "}}, {\"delay\": 5, \"event\": \"roomVariablesUpdate\", \"variables\": {\"playingGameStatus\": " + status(12, "FINISHED", won) + "}}]}";
			Server.GameServer.Start(RoomsTests.DataWith(("sfs/rooms/bingo751/bingo75.callBingo.json", answer)));
			const string card4 = "Bingo75GameScene/PlayWidget/CardsManager/VirtualCardPosition4/Bingo75CardBoardWidget(Clone)";
			Assert.True(Host.WaitFor(() => Host.Find(card4 + "/ButtonCallBingo")?.activeInHierarchy == true, 10), Host.Look());
			Host.Wait(3); // the four cards open before they take taps
			Assert.True(Host.Tap(card4 + "/ButtonCallBingo"));
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingo75Jackpot(Clone)") != null, 10), "no jackpot popup\n" + Host.Look());
			Assert.Contains("LabelPrize \"+5,000\"", Host.Look());
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingo75SpecialRound(Clone)") != null, 10), "no special round\n" + Host.Look());
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingo75EndGameWinner(Clone)") != null, 15), "the special prize was not paid\n" + Host.Look());
			Assert.Contains("LabelSubtitle \"+700\"", Host.Look());
		}

		// Charge: back in the room (left from the store and entered again), a new round's bingo75.playerStatus pushes count the
		// server's auto-marks toward the charger (2, then 4 of 4); the full charger offers the granted RANDOM_COINS, and its discard
		// button sends bingo75.powerUpReset, whose answer empties the pieces.
		[Fact]
		public void TheStatusMarksChargeAPowerUpUntilItIsDiscarded()
		{
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingo75EndGameWinner(Clone)") == null, 15), "the round's end popup stays open");
			string data = Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/"), add = File.ReadAllText(data + "rooms/bingo751/bingo75.addPlayer.json"), full = add.Substring(add.IndexOf("{\"delay\": 5.5"))[..^2];
			Server.GameServer.Start(RoomsTests.DataWith(("sfs/rooms/bingo751/bingo75.addPlayer.json", add.Replace(full, full.Replace("5.5", "3.5").Replace("\"markedToPowerUp\": 4", "\"markedToPowerUp\": 2") + ", " + full))));
			Assert.True(EnterRoom().OnBackButtonPressed());
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && !Traveler.IsTraveling, 30), "the lobby was not reached");
			Host.Wait(2);
			EnterRoom();
			const string charger = "Bingo75GameScene/PlayWidget/VirtualPowerUpsManager/Bingo75GamePowerUpsManager(Clone)/PowerUpsCharger";
			bool piece(int i, string p = "launched") => Host.Find(charger + "/AnimPiece" + i)?.GetComponent<Animator>().GetBool(p) == true;
			Assert.True(Host.Tap("Bingo75GameScene/VirtualBuyWidget/Bingo75BuyWidget(Clone)/ButtonBuy1"));
			Assert.True(Host.WaitFor(() => piece(2) && !piece(3), 20), "the charger did not fill halfway\n" + Host.Look());
			Assert.False(piece(2, "hasPowerUp"));
			Assert.True(Host.WaitFor(() => piece(4) && piece(4, "hasPowerUp"), 10), "the charger was not filled");
			Assert.Equal("Booster-RANDOM_COINS", Host.Find(charger + "/SpritePowerUp").GetComponent<tk2dSprite>().CurrentSprite.name);
			Assert.True(Host.Tap(charger + "/ButtonClose"));
			Assert.True(Host.WaitFor(() => !piece(1), 10), "the charge was not reset");
		}

		// Help: the buy panel's help button opens the room's help page in a webview popup. Its address is a locale text, and
		// with no translation files the page fails to load (reported, not thrown) and the popup hides.
		[Fact]
		public void HelpButtonOpensTheRoomsHelpPage()
		{
			EnterRoom();
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingo75EndGameWinner(Clone)") == null, 15), "the round's end popup stays open");
			Assert.True(Host.Tap("Bingo75GameScene/VirtualBuyWidget/Bingo75BuyWidget(Clone)/ButtonHelp"));
			Assert.True(Host.WaitFor(() => Host.Find("PopupBingo75WebviewHelp(Clone)/WidgetWebview") != null, 10), Host.Look());
			// The failed page hides the popup, which then lets the room's taps through.
			Assert.True(Host.WaitFor(() => !Host.Find("PopupBingo75WebviewHelp(Clone)").GetComponent<PopupBingo75WebviewHelp>().EatInput, 10));
		}

		const string Card = "Bingo75GameScene/PlayWidget/CardsManager/VirtualCardPositionCenter/Bingo75CardBoardWidget(Clone)";

		// The room, entered once from the lobby: the 75-ball mode, then the room's cover; the room joins (its status, next game and last
		// game come as room variables, the player's status as bingo75.playerStatus) and the 75-ball scene opens at store time.
		static Bingo75GameScene EnterRoom()
		{
			if (GameController.GetCurrentScene() is Bingo75GameScene room) return room;
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonBingo75"));
			Assert.True(Host.WaitFor(() => Host.Find("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/bingo751") != null, 20), "no 75-ball rooms listed");
			Host.Wait(2);
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/bingo751"));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo75GameScene, 30), "the 75-ball room was not reached");
			var scene = (Bingo75GameScene)GameController.GetCurrentScene();
			Assert.True(Host.WaitFor(() => scene.GetStep() == 0 && scene.IsStoreTime && !Traveler.IsTraveling, 20), "the player's status did not arrive");
			Assert.Contains("LabelGameId \"id: 2000\"", Host.Look());
			return scene;
		}
	}
}
