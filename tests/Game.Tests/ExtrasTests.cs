using System;
using System.IO;
using System.Linq;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The room extras (chat, lucky ball, ...), run from the program's start in the 90-ball room.
	public class ExtrasTests : IClassFixture<ExtrasTests.Room>
	{
		// The game is started once for these tests (a second start in one process does not reach the login scene).
		public class Room { public Room() => StartInRoom(); }

		const string Chat = "GameScene/ChatWidget/ChatWidget(Clone)/";

		// The shipped server data with the room joined at client ready (as after a drop), guests allowed to chat, and the given files.
		static string dir;

		static void StartInRoom()
		{
			dir = RoomsTests.DataWith(RoomsTests.ReturningGuest, RoomsTests.ReturningPrefs);
			File.WriteAllText(Path.Combine(dir, "sfs/lobby.clientready.json"), File.ReadAllText(Path.Combine(dir, "sfs/rooms/bingo1/room.join.json"))
				.Replace("\"roomName\": \"bingo1\",", "\"roomName\": \"bingo1\", \"benefitLuckyBall\": {\"de\": \"lobby.coins\", \"t\": 2, \"int\": 500},"));
			string buy = Path.Combine(dir, "sfs/rooms/bingo1/store.buy.json");
			File.WriteAllText(buy, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(buy).Replace("{\"params\": {}", "{\"delay\": 3, \"params\": {\"purchased\": true}")
				.Replace("\"u\": true, \"p\": true", "\"u\": false, \"p\": false"), "\"delay\": ([0-9.]+), \"cmd\": \"b\"",
				m => "\"delay\": " + (double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) + 60).ToString(System.Globalization.CultureInfo.InvariantCulture) + ", \"cmd\": \"b\""));
			string props = Path.Combine(dir, "rest/GET/api/globalProperties.json");
			File.WriteAllText(props, File.ReadAllText(props).Replace("\"bingo_game\":", "\"guest_login\": { \"chat_available\": true }, \"bingo_game\":"));
			PlayerHost.Player.Paced = false;
			Server.GameServer.Start(dir);
			PlayerHost.Player.Start(Path.Combine(Path.GetTempPath(), "bingo-extras-test-" + Path.GetRandomFileName()));
			Assert.True(WaitReal(() => GameController.GetCurrentScene() is LoginScene, 60), "LoginScene was not reached");
			GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
			Assert.True(WaitReal(() => GameController.GetCurrentScene() is BingoGameScene s && s.IsSceneReady, 60), "the room was not reached");
			WaitReal(() => false, 3);
		}

		static void UnrollChat()
		{
			PlayerHost.Player.Tap(Chat + "ChatRollButton");
			Assert.True(PlayerHost.Player.WaitFor(() => Node.CurrentScene.ChatWidget.IsChatUnrolled, 3), "the chat did not unroll");
			PlayerHost.Player.Wait(0.5f);
		}

		static void RollChatUp()
		{
			PlayerHost.Player.Tap(Chat + "ChatRollButton");
			Assert.True(PlayerHost.Player.WaitFor(() => !Node.CurrentScene.ChatWidget.IsChatUnrolled, 3), "the chat did not roll up");
			PlayerHost.Player.Wait(1);
		}

		static bool WaitReal(Func<bool> condition, float seconds)
		{
			PlayerHost.Player.Paced = true;
			try { return PlayerHost.Player.WaitFor(condition, seconds); } finally { PlayerHost.Player.Paced = false; }
		}

		static string Text(string path) => PlayerHost.Player.Find(path)?.GetComponent<tk2dTextMesh>()?.text;

		static void Type(string field, string line)
		{
			Assert.True(PlayerHost.Player.Tap(field), "no " + field);
			Assert.True(UnityEngine.Engine.TypeLine(line), "no keyboard opened");
			PlayerHost.Player.Wait(0.5f);
		}

		// The chat unrolls, sends nothing for an empty line and a typed line (lobby.message), shows it with another player's line and a tweet, and the report
		// form sends the logged chat with the player's note (lobby.report).
		[Fact]
		public void ChatSendsReceivesTweetsAndReports()
		{
			UnrollChat();
			string holder = Chat + "ChatScrollZone/ChatFullHolder/";
			Type(Chat + "ChatInputField", "");
			WaitReal(() => false, 2);
			Assert.Equal(0, PlayerHost.Player.Find(holder).transform.childCount);
			Type(Chat + "ChatInputField", "Hello room");
			Assert.True(WaitReal(() => PlayerHost.Player.Find(holder + "ChatMsg003") != null, 10), "the messages did not arrive");
			Assert.Equal("Hello room", Text(holder + "ChatMsg001/ChatMessageLabel"));
			Assert.Equal("Marta", Text(holder + "ChatMsg002/ChatUsernameLabel"));
			Assert.Equal("@BingoHall", Text(holder + "ChatMsg003/ChatUsernameLabel"));
			RollChatUp();

			PlayerHost.Player.Tap(Chat + "ReportButton");
			PlayerHost.Player.Wait(1);
			PlayerHost.Player.Tap("PopupRules(Clone)/ButtonReport");
			PlayerHost.Player.Wait(1);
			Assert.Contains("Marta:Good luck everyone!", Text("PopupReportChat(Clone)/LabelMessages"));
			Type("PopupReportChat(Clone)/UserMessageField", "Marta was rude");
			PlayerHost.Player.Tap("PopupReportChat(Clone)/ButtonYes");
			PlayerHost.Player.Wait(1);
			Assert.Equal("PopupReportChat.success", Text("PopupError(Clone)/LabelText"));
			PlayerHost.Player.Tap("PopupError(Clone)/ButtonAccept");
			PlayerHost.Player.Wait(1);
		}

		// With no card the lucky ball button warns; buying one there offers the lucky ball (utils.existLuckyBall), and the
		// chosen ball is played (utils.playLuckyBall) and shown in the room.
		[Fact]
		public void LuckyBallNeedsACardThenPlaysTheChosenBall()
		{
			Assert.True(PlayerHost.Player.Tap("GameScene/BuyWidget/ButtonLuckyBall"));
			Assert.True(PlayerHost.Player.WaitFor(() => PlayerHost.Player.Find("PopupBingoWarningLuckyBall(Clone)") != null, 3), "no warning without a card");
			PlayerHost.Player.Tap("PopupBingoWarningLuckyBall(Clone)/ButtonBuy");
			Assert.True(WaitReal(() => PlayerHost.Player.Find("PopupBingoLuckyBall(Clone)/Content/BALL_23") != null, 8), "the lucky ball was not offered");
			PlayerHost.Player.Tap("PopupBingoLuckyBall(Clone)/Content/BALL_23");
			PlayerHost.Player.Wait(0.5f);
			PlayerHost.Player.Tap("PopupBingoLuckyBall(Clone)/ButtonChoose");
			Assert.True(WaitReal(() => Text("GameScene/LabelLuckyBallNumber") == "23", 3), "the lucky ball was not played");
			Assert.Equal(23, ((BingoGameScene)GameController.GetCurrentScene()).LuckyBall);
		}
	
		// The extra ball popup (no code of the game opens it; a prefab would, with the room's extra ball info and the player's
		// card) plays a ball (utils.playExtraBall) and a winning ball opens the win popup with the coins.
		[Fact]
		public void ExtraBallPlayWins()
		{
			Assert.Equal("Win 2500", PlayExtraBall("{ \"params\": { \"isWinner\": true, \"thrownBall\": 42, \"attempts\": 1 } }"));
		}

		// A miss on the server's third attempt ends the extra ball with the lose popup.
		[Fact]
		public void ExtraBallThirdMissLoses()
		{
			Assert.Equal("Loose ", PlayExtraBall("{ \"params\": { \"isWinner\": false, \"thrownBall\": 7, \"attempts\": 3 } }"));
		}

		// The popup's end ("Win" with its reward, or "Loose"), once the server answers the play with the given data.
		static string PlayExtraBall(string answer)
		{
			File.WriteAllText(Path.Combine(dir, "sfs/rooms/bingo1/utils.playExtraBall.json"), answer);
			var scene = (BingoGameScene)GameController.GetCurrentScene();
			// the scene asks at game start; asked here too, so the test need not wait for a game
			((BingoGameClient)GameClient.Instance).RequestExtraBallInfo();
			Assert.True(WaitReal(() => scene.ExtraBallInfo.IsExtraBallAvailable, 5), "no extra ball info from utils.existExtraBall");
			scene.OpenPopup<PopupBingoExtraBall>("Bingo/Prefabs/Popups", p => p.Init(scene.ExtraBallInfo, new GameObject("ExtraBallCard")));
			Assert.True(PlayerHost.Player.WaitFor(() => PlayerHost.Player.Find("PopupBingoExtraBall(Clone)/ButtonPlay") != null, 3), "the extra ball popup did not open");
			PlayerHost.Player.Tap("PopupBingoExtraBall(Clone)/ButtonPlay");
			string end = null;
			WaitReal(() => (end = PlayerHost.Player.Find("PopupBingoExtraBallWin(Clone)") != null ? "Win " + Text("PopupBingoExtraBallWin(Clone)/RewardLabel")
				: PlayerHost.Player.Find("PopupBingoExtraBallLoose(Clone)") != null ? "Loose " : null) != null, 6);
			PlayerHost.Player.WaitFor(() => PlayerHost.Player.Find("PopupBingoExtraBallWin(Clone)") == null && PlayerHost.Player.Find("PopupBingoExtraBallLoose(Clone)") == null, 6);
			PlayerHost.Player.Wait(1);
			return end;
		}
	
		// The gift button asks how many cards are left to gift (store.amountOfCardsToGift) and opens the room's other players, the
		// friend Marta first; Pablo, picked on the all-players tab, stays picked when select-all on the friends tab picks Marta, so a
		// card is priced for each, and Gift sends them (store.giftCards, its answer caught here) and closes the popup.
		[Fact]
		public void GiftCardsToThePlayersInTheRoom()
		{
			File.WriteAllText(Path.Combine(dir, "sfs/store.giftCards.json"), "{ \"params\": { \"gc\": ${gc} } }");
			Sfs2X.Entities.Data.ISFSObject sent = null;
			GameClient.Instance.SubscribeToServerExtension(this, "store.giftCards", p => sent = p);
			const string Popup = "PopupBingoGiftCards(Clone)/";
			Assert.True(PlayerHost.Player.Tap("GameScene/ButtonGiftCards"));
			Assert.True(WaitReal(() => PlayerHost.Player.Find(Popup + "CheckBoxSelectAll") != null, 5), "the gift popup did not open");
			WaitReal(() => false, 2);
			Assert.Equal(new[] { "Marta", "Pablo" }, PlayerHost.Player.Find(Popup + "UsersScrollZone").GetComponentsInChildren<WidgetUserGiftCard>().Select(w => w.GetChildLabel("LabelName").text));
			PlayerHost.Player.Tap(Popup + "UsersScrollZone/WidgetUserGiftCard(Clone)[1]");
			PlayerHost.Player.Wait(0.5f);
			// The tabs are blanks made on demand, with no sprite for a tap to find.
			var friendsTab = PlayerHost.Player.Find(Popup + "ButtonFriends").GetComponent<Button>();
			friendsTab.OnTouched(friendsTab);
			PlayerHost.Player.Wait(0.5f);
			PlayerHost.Player.Tap(Popup + "CheckBoxSelectAll");
			PlayerHost.Player.Wait(0.5f);
			Assert.Equal("200", Text(Popup + "LabelTotalPrice"));
			Assert.Equal(new long[] { 2003, 2002 }, PlayerHost.Player.Find("PopupBingoGiftCards(Clone)").GetComponent<PopupBingoGiftCards>().selectedPlayers.Select(w => w.userId));
			PlayerHost.Player.Tap(Popup + "ButtonGift");
			Assert.True(WaitReal(() => sent != null, 5), "the cards were not sent");
			Assert.Equal(1, sent.GetInt("gc"));
			Assert.True(PlayerHost.Player.WaitFor(() => PlayerHost.Player.Find("PopupBingoGiftCards(Clone)") == null, 3), "the gift popup stayed open");
		}

		// A card gift in the player's gifts (fetched when the keep-alive counts one) opens the received popup with its sender,
		// room and cards; Accept takes it (store.actionGift) and asks again for the gifted cards.
		[Fact]
		public void ReceivedGiftCardsAreAccepted()
		{
			File.WriteAllText(Path.Combine(dir, "sfs/store.gifts.json"), "{ \"params\": { \"gifts\": [{ \"id\": 8001, \"r\": \"bingo.card.gift\", \"ag\": 2, \"f\": [[\"Marta\", 3, 0, 0, 1, 0, 2002]],"
				+ " \"b\": { \"item\": { \"equipmentTypes\": [\"giftcardbingo1\"] } } }] } }");
			var gifts = GameController.Instance.GiftController;
			GameController.GetCurrentScene().OnReceivedLobbyPong(1, 1, 1);
			const string Popup = "PopupBingoGiftCardsReceived(Clone)/";
			Assert.True(WaitReal(() => PlayerHost.Player.Find(Popup + "ButtonAccept") != null, 5), "the received gift popup did not open");
			Assert.Equal(new[] { "Marta", "Bingo.Room.bingo1", "2" }, new[] { "LabelUserName", "LabelRoomName", "LabelAmount" }.Select(l => Text(Popup + l)));
			PlayerHost.Player.Tap(Popup + "ButtonAccept");
			Assert.True(WaitReal(() => gifts.PendingGifts.Count == 0 && PlayerHost.Player.Find("PopupBingoGiftCardsReceived(Clone)") == null, 5), "the gift was not accepted");
		}

		// After a bingo the next store time asks for double or nothing (doubleOrNothing.status, asked here as the scene does);
		// the wheel opens on the prize, Play spins it (doubleOrNothing.execute) and, the server's win under the flipper as the wheel
		// stops, it offers the doubled prize.
		[Fact]
		public void DoubleOrNothingWinsTheDouble()
		{
			GameClient.Instance.RequestDoubleOrNothingStatus();
			const string Popup = "PopupDoubleOrNothing(Clone)/";
			Assert.True(WaitReal(() => PlayerHost.Player.Find(Popup + "ButtonPlay") != null, 5), "the double or nothing popup did not open");
			PlayerHost.Player.Wait(1);
			Assert.Equal("+2000", Text(Popup + "LabelDouble"));
			PlayerHost.Player.Tap(Popup + "ButtonPlay");
			WaitReal(() => false, 1);
			Assert.True(PlayerHost.Player.WaitFor(() => Text(Popup + "LabelDouble") == "+4000", 90), "the double was not won");
			Assert.Equal("Win", UnityEngine.Object.FindObjectOfType<FlipperWidget>().prize.name);
			Assert.Equal("2000", Text(Popup + "LabelPrize"));
			PlayerHost.Player.Tap(Popup + "ButtonClose");
			Assert.True(WaitReal(() => PlayerHost.Player.Find("PopupDoubleOrNothing(Clone)") == null, 5), "the popup did not close");
		}

		// The screenshot button saves the screen to the data folder and opens the share popup, whose share button hands the
		// file to the device's share sheet (a stand-in that does nothing) and which closes.
		[Fact]
		public void ScreenshotIsSavedAndOffered()
		{
			string file = Path.Combine(Application.persistentDataPath, "screenshot.png");
			File.Delete(file);
			Assert.True(PlayerHost.Player.Tap("GameScene/ButtonScreenshot"));
			Assert.True(PlayerHost.Player.WaitFor(() => PlayerHost.Player.Find("PopupShareScreenshot(Clone)/ButtonShare") != null && File.Exists(file), 3), "no share popup with the saved screenshot");
			PlayerHost.Player.Tap("PopupShareScreenshot(Clone)/ButtonShare");
			PlayerHost.Player.Wait(1);
			PlayerHost.Player.Tap("PopupShareScreenshot(Clone)/ButtonClose");
			Assert.True(PlayerHost.Player.WaitFor(() => PlayerHost.Player.Find("PopupShareScreenshot(Clone)") == null, 3), "the share popup did not close");
			PlayerHost.Player.Wait(1);
		}
	}
}
