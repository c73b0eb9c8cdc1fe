using System;
using System.IO;
using System.Linq;
using Host = PlayerHost.Player;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// From the lobby's 90-ball covers: a full room (queue, then paid entry), a too-poor buy in it, the dealer's tip and the
	// way out; a locked room unlocked with coins, credits and the VIP item; cards bought from the lobby. One game for all, in name order (each goes on from the last).
	[TestCaseOrderer("Game.Tests.ByName", "Game.Tests")]
	public class LobbyRoomsTests : IClassFixture<LobbyRoomsTests.Lobby>
	{
		const string Covers = "LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/";
		static string data;

		public class Lobby
		{
			public Lobby()
			{
				data = RoomsTests.DataWith(RoomsTests.ReturningGuest, RoomsTests.ReturningPrefs,
					("sfs/room.list/mode=bingo.json", "{\"params\": {\"mode\": \"bingo\", \"rooms\": [" +
						"{\"roomName\": \"bingo1\", \"prettyName\": \"bingo 1\", \"type\": \"bingo\", \"active\": true, \"canJoin\": true, \"or\": 1, \"maxUsers\": 30, \"level\": 1, \"prizeCards\": 100, \"maxCards\": 4, \"dynRoomToJoin\": [11, \"bingo1\", \"bingo\", true, false, false, 12, 30, []]}," +
						"{\"roomName\": \"bingo2\", \"prettyName\": \"bingo 2\", \"type\": \"bingo\", \"active\": true, \"canJoin\": false, \"or\": 2, \"maxUsers\": 30, \"level\": 1, \"prizeCards\": 500, \"maxCards\": 6, \"unlocktypedef\": \"COINS\", \"unlockamount\": 1000}," +
						"{\"roomName\": \"bingo3\", \"prettyName\": \"bingo 3\", \"type\": \"bingo\", \"active\": true, \"canJoin\": true, \"isFull\": true, \"or\": 3, \"numUsers\": 30, \"maxUsers\": 30, \"level\": 1, \"prizeCards\": 100, \"maxCards\": 4, \"unlockGlobalUsersCredits\": 5}," +
						// Locked as "canJoin":false (no space), which the coins test's rewrite leaves as it is.
						"{\"roomName\": \"bingo4\", \"canJoin\":false, \"prettyName\": \"bingo 4\", \"type\": \"bingo\", \"active\": true, \"or\": 4, \"maxUsers\": 30, \"level\": 1, \"unlocktypedef\": \"CREDITS\", \"unlockamount\": 10}," +
						"{\"roomName\": \"bingo5\", \"canJoin\":false, \"prettyName\": \"bingo 5\", \"type\": \"bingo\", \"active\": true, \"or\": 5, \"maxUsers\": 30, \"level\": 1, \"unlocktypedef\": \"ITEM\"}]}}"),
					("sfs/rooms/bingo3/room.join.json", "{\"push\": [{\"delay\": 0.5, \"cmd\": \"room.queueStatus\", \"params\": {\"pos\": 2}}]}"),
					("sfs/rooms/bingo3/store.buy.json", "{\"params\": {\"purchased\": false, \"c\": []}}"),
					("sfs/room.buyCards.json", "{\"params\": {\"roomName\": \"${roomName}\", \"boughtCards\": ${amountOfCards}}}"),
					("sfs/lobby.deleteCurrency.json", "{\"params\": {\"valid\": true, \"reason\": \"${reason}\", \"amount\": ${amount}}}"),
					("rest/POST/api/bingo/{}/unlockroom/{}.json", "{\"roomName\": \"bingo2\", \"unlockType\": \"COINS\", \"result\": \"UNLOCKED\"}"),
					("rest/GET/api/user/filter/check/{}/{}.json", "[{\"uid\": \"lobbyBuyers\", \"valid\": true}]"));
				string props = Path.Combine(data, "rest/GET/api/globalProperties.json");
				File.WriteAllText(props, File.ReadAllText(props).Replace("\"bingo_game\": { \"rooms_list_request_time\": 15", "\"bingo_game\": { \"rooms_list_request_time\": 600, \"buycards_from_lobby\": true, \"filter_buy_cards_from_lobby\": [\"lobbyBuyers\"]").Replace("{ \"name\": \"bingo2\" },", "{ \"name\": \"bingo2\" }, { \"name\": \"bingo3\" }, { \"name\": \"bingo4\" }, { \"name\": \"bingo5\" },"));
				Host.Paced = true;
				Server.GameServer.Start(data);
				Host.Start(Path.Combine(Path.GetTempPath(), "bingo-lobbyrooms-test-" + Path.GetRandomFileName()));
				Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is LoginScene, 60), "LoginScene was not reached");
				GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
				Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene, 60), "the lobby was not reached");
				ToCovers();
			}
		}

		static void ToCovers()
		{
			Host.Wait(8);
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonBingo90"), "no mode button\n" + Host.Look());
			Assert.True(Host.WaitFor(() => Host.Find(Covers + "bingo3") != null, 20), "the covers were not listed\n" + Host.Look());
		}

		static T Open<T>() where T : UnityEngine.Object
		{
			T p = null;
			Assert.True(Host.WaitFor(() => (p = UnityEngine.Object.FindObjectOfType<T>()) != null, 20), typeof(T).Name + " not shown\n" + Host.Look());
			return p;
		}

		static string Text(Component c, string child) => c.transform.Find(child)?.GetComponent<tk2dTextMesh>()?.text;

		// The full room's cover queues the player (room.join with queue) and the popup shows the queue position the server pushes;
		// paying the room's credits asks to join it (room.join with unlockGlobalUsers, sent under roomName) and the game scene opens on it.
		[Fact]
		public void A_FullRoomQueuesThenCreditsJoinIt()
		{
			Assert.True(Host.Tap(Covers + "bingo3"));
			var popup = Open<PopupBingoRoomFull>();
			Assert.True(Host.WaitFor(() => Text(popup, "LabelMessage1") == "PopupBingoRoomFull.message1", 10), "no queue position shown");
			Assert.Equal("5", Text(popup, "LabelCredits"));
			File.WriteAllText(Path.Combine(data, "sfs/rooms/bingo3/room.join.json"), File.ReadAllText(Path.Combine(data, "sfs/rooms/bingo1/room.join.json")).Replace("bingo1", "bingo3"));
			popup.transform.Find("ButtonBuy").GetComponent<Button>().OnTouched(null);
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is BingoGameScene s && s.IsSceneReady && s.RoomName == "bingo3", 30), "the full room was not joined\n" + Host.Look());
		}

		// Buying cards with too few coins: the server refuses the buy and the coin store opens.
		[Fact]
		public void B_TooFewCoinsForCardsOpensTheCoinStore()
		{
			Assert.True(Host.WaitFor(() => Host.Find("GameScene/LabelGameId").GetComponent<tk2dTextMesh>().text == "id: 1001", 20), "the room's status did not arrive");
			UnityEngine.Object.FindObjectOfType<BingoBuyWidget>().BuyCards(2, false);
			Open<PopupStore>();
			GameController.GetCurrentScene().ClosePopup<PopupStore>();
			Host.Wait(2);
		}

		// The dealer's tip (900 coins) goes out as lobby.deleteCurrency and comes back to the scene; the exit button leaves the room
		// (room.lobby) for the lobby.
		[Fact]
		public void C_TipTheDealerThenLeaveTheRoom()
		{
			var scene = (BingoGameScene)GameController.GetCurrentScene();
			string tip = null;
			scene.OnReceivedDeleteCurrencyCallback += (reason, amount) => { tip = reason + " " + amount; return false; };
			Assert.True(Host.Tap("GameScene/ButtonTips"));
			Assert.True(Host.WaitFor(() => tip != null, 10), "the tip was not answered");
			Assert.Equal("tipsStewardess 900", tip);
			Host.Wait(2);
			Assert.True(Host.Tap("GameScene/ButtonExitGame"));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene, 30), "the lobby was not reached\n" + Host.Look());
			ToCovers();
		}

		// The locked room's cover, with coins enough, posts the unlock (REST) and the list is asked again.
		[Fact]
		public void D_LockedRoomIsUnlockedWithCoins()
		{
			File.WriteAllText(Path.Combine(data, "sfs/room.list/mode=bingo.json"), File.ReadAllText(Path.Combine(data, "sfs/room.list/mode=bingo.json")).Replace("\"canJoin\": false", "\"canJoin\": true"));
			Assert.Equal("BingoLoungeScene.RequiresCoins", Text(Host.Find(Covers + "bingo2").transform, "Bingo90Layout/LabelRequirements"));
			// The cover is touched as the prefab's touch would (its unlock button lies over it).
			var cover = Host.Find(Covers + "bingo2").GetComponent<RoomCoverWidget>();
			cover.OnTouched(cover);
			Assert.True(Host.WaitFor(() => Host.Find(Covers + "bingo2").GetComponent<RoomCoverWidget>().Room.IsJoinable, 10), "the room stayed locked\n" + Host.Look());
		}

		// The server's next list opens the room.
		static void ListedJoinable(string room) => File.WriteAllText(Path.Combine(data, "sfs/room.list/mode=bingo.json"), File.ReadAllText(Path.Combine(data, "sfs/room.list/mode=bingo.json")).Replace("\"" + room + "\", \"canJoin\":false", "\"" + room + "\", \"canJoin\":true"));

		static bool Unlocked(string room) => Host.WaitFor(() => Host.Find(Covers + room).GetComponent<RoomCoverWidget>().Room.IsJoinable, 10);

		// With credits (10 of the guest's 20): the CREDITS cover posts the unlock and the list asked again opens the room.
		[Fact]
		public void D_LockedRoomIsUnlockedWithCredits()
		{
			ListedJoinable("bingo4");
			var cover = Host.Find(Covers + "bingo4").GetComponent<RoomCoverWidget>();
			cover.OnTouched(cover);
			Assert.True(Unlocked("bingo4"), "the room stayed locked\n" + Host.Look());
		}

		// With the VIP item: the ITEM cover asks for the "vip" items and the cover holder offers item 3736; buying it with coins
		// (store.buy) is confirmed and the list asked again opens the room.
		[Fact]
		public void D_LockedRoomIsUnlockedWithVip()
		{
			var cover = Host.Find(Covers + "bingo5").GetComponent<RoomCoverWidget>();
			cover.OnTouched(cover);
			var popup = Open<PopupBingoBuyVIP>();
			Assert.Equal("25000", Text(popup, "LabelCoins"));
			ListedJoinable("bingo5");
			Host.Wait(1);
			Assert.True(Host.Tap("PopupBingoBuyVIP(Clone)/ButtonBuyCoins"), "no coins button\n" + Host.Look());
			Assert.True(Host.WaitFor(() => Host.Look().Contains("\"PopupBingoBuyVIP.confirm\""), 10), "the purchase was not confirmed\n" + Host.Look());
			Assert.True(Unlocked("bingo5"), "the room stayed locked\n" + Host.Look());
			GameController.GetCurrentScene().ClosePopup<PopupError>();
			Host.Wait(2);
		}

		// With the lobby buy on (server flag and the user filter check), a cover opens the buy popup; one card is bought there
		// (room.buyCards) and the popup shows it.
		[Fact]
		public void E_CardsAreBoughtFromTheLobby()
		{
			Assert.True(Prefs.Get("IsFeatureBuyCardsFromLobbyActive", false));
			Assert.True(Host.Tap(Covers + "bingo1"));
			var popup = Open<PopupBingoBuyCards>();
			Host.Wait(1);
			Assert.True(Host.Tap("PopupBingoBuyCards(Clone)/BuyOneCardButton"));
			Assert.True(Host.WaitFor(() => popup.LabelBoughtCards.text == "1", 10), "the card was not bought");
		}
	}
}
