using System;
using System.Collections;
using System.IO;
using System.Linq;
using TaldaRio;
using UnityEngine;
using Xunit;
using Host = PlayerHost.Player;

namespace Game.Tests
{
	// The tombola room from the lobby's mode selector, a round played to its last prize, a round whose
	// cells carry ball prizes (chests), then the other rooms listed in the room. One game for all, in name order (each goes on from the last).
	[TestCaseOrderer("Game.Tests.ByName", "Game.Tests")]
	public class TombolaTests : IClassFixture<TombolaTests.Lobby>
	{
		public class Lobby
		{
			public Lobby()
			{
				string list = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/room.list.json"));
				// The rooms show in mini lobbies; the first of each mode has its game room to buy cards for.
				list = list.Replace("\"active\": true,", "\"active\": true, \"miniLobbyVisible\": true,").Replace("\"or\": 1,", "\"or\": 1, \"dynRoomToJoin\": [11, \"${mode}1\", \"${mode}\", true, false, false, 12, 30, []],");
				RoomsTests.GuestTapsToLobby(RoomsTests.DataWith(RoomsTests.ReturningGuest, RoomsTests.ReturningPrefs, ("sfs/room.list.json", list), ("sfs/room.list/mode=bingo.json", list),
					("sfs/room.buyCards.json", "{\"params\": {\"roomName\": \"${roomName}\", \"boughtCards\": ${amountOfCards}}, \"push\": [{\"delay\": 1, \"cmd\": \"bingo.winners\", \"params\": " +
						"{\"p\": 0, \"roomProperties\": {\"roomName\": \"${roomName}\", \"type\": \"bingo\"}, \"wn\": [{\"prize\": 0, \"playersIds\": [1001], \"prizeAmountPerPlayerCard\": 500, \"playersNumCardsAwarded\": [1]}]}}]}")), "bingo-tombola-test-");
			}
		}

		static T Open<T>(float seconds = 30) where T : UnityEngine.Object
		{
			T p = null;
			Assert.True(Host.WaitFor(() => (p = UnityEngine.Object.FindObjectOfType<T>()) != null, seconds), typeof(T).Name + " not shown\n" + Host.Look());
			return p;
		}

		static string Text(Component c, string child) => c.transform.Find(child)?.GetComponent<tk2dTextMesh>()?.text;

		// A guest picks the tombola mode, taps the tombola room's cover and buys two cards with the buy button; the server's
		// calls mark card 1 and its six prizes (duplo to tombola, then tombolino on card 2) are won in turn; the game's end shows each.
		[Fact]
		public void A_ChooseTombolaEnterARoomAndPlayToTheTombolino()
		{
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonTombola"));
			Assert.True(Host.WaitFor(() => Host.Find("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/tombola1") != null, 20), "no tombola rooms listed");
			Host.Wait(2);
			Assert.True(Host.Tap("LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/tombola1"));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is BingoGameScene s && s.IsSceneReady && s.RoomName == "tombola1", 30), "the tombola room was not reached");
			Assert.Equal(BingoGameClient.BingoGameMode.TOMBOLA, ((BingoGameClient)GameClient.Instance).GetBingoRoomType());
			Assert.True(Host.WaitFor(() => Host.Find("GameScene/LabelGameId").GetComponent<tk2dTextMesh>().text == "id: 2001", 20), "the room's status did not arrive");
			Host.Wait(1);
			Assert.True(Host.Tap("GameScene/BuyWidget/ButtonCards2"));

			var end = Open<PopupBingoGameEnd>();
			var cards = UnityEngine.Object.FindObjectsOfType<CardBoardWidget>().Where(c => c.IsBought).OrderBy(c => c.CardId).ToArray();
			Assert.Equal(new[] { 15, 15 }, cards.Select(c => c.CellPool.Count(x => x.IsMarked)).ToArray());
			Assert.Equal(new[] { "500", "1,000", "2,000", "3,000", "10,000", "1" },
				new[] { "duplo", "terna", "cuarta", "quinta", "tombola", "tombolino" }.Select(m => Text(end, m + "PrizeMedal/amountLabel")));
			Assert.Equal("PopupBingoGameEnd.prizes x6", Text(end, "gameplayOrigin/label"));
			Assert.True(Host.WaitFor(() => Text(end, "labelTotalCoins") == "16,500", 10), "the prizes' coins were not added");
		}

		// The next round's status gives ball 12 a coin chest on both cards (ball 62's credit chest wants 5 cards, so none);
		// ball 12 called in this competitive round opens the chest popup with its coins, and the game's end counts the chest's
		// 250 coins when its animation reaches the chests.
		[Fact]
		public void B_ABallPrizeOpensItsChest()
		{
			Assert.True(Host.WaitFor(() => Host.Find("GameScene/LabelGameId").GetComponent<tk2dTextMesh>().text == "id: 2002", 30), "no store time after the round");
			GameController.GetCurrentScene().ClosePopup<PopupBingoGameEnd>();
			Host.Wait(1);
			Assert.True(Host.Tap("GameScene/BuyWidget/ButtonCards2"));
			CardCellWidget[] cells = null;
			Assert.True(Host.WaitFor(() => (cells = UnityEngine.Object.FindObjectsOfType<CardCellWidget>().Where(c => c.Line.CardBoard.IsBought && c.CellGift != Benefit.BenefitDesc.Unkown).ToArray()).Length > 0, 10), "no cell carries a prize");
			Assert.Equal(new byte[] { 12, 12 }, cells.Select(c => c.Value).ToArray());
			Assert.All(cells, c => Assert.Equal(Benefit.BenefitDesc.LobbyCoins, c.CellGift));

			var chest = Open<PopupBingoOpenChest>(10);
			Assert.True(Host.WaitFor(() => chest.coins.gameObject.activeSelf, 5), "the chest did not open");
			Assert.False(chest.credits.gameObject.activeSelf);

			var end = Open<PopupBingoGameEnd>();
			Assert.True(Host.WaitFor(() => Text(end, "chestOrigin/label") == "PopupBingoGameEnd.chests x1", 15), "the chests were not reached");
			Assert.True(Host.WaitFor(() => Text(end, "labelTotalCoins") == "16,750", 10), "the chest's coins were not added");
		}

		// Mini lobby: the campaign's bingo.minilobby command marks this room as one that shows the mini lobby; it asks for the
		// bingo and tombola lists and covers the other rooms shown in mini lobbies (tombola1 is this room); its button slides it open.
		// A card bought there for bingo1 (room.buyCards) shows on its cover, and that room's line won by the player is announced here.
		[Fact]
		public void C_TheMiniLobbyListsTheOtherRooms()
		{
			var room = new Hashtable { { "name", "tombola1" }, { "isMinilobbyVisible", true } };
			CampaignCommandProcessor.ProcessCommand("bingo.minilobby", new Hashtable { { "rooms", new ArrayList { room } } }, new Hashtable());
			Assert.True(Host.WaitFor(() => Host.Find("GameScene/MiniLobby/ShowButton") != null, 10), "the mini lobby is not shown");
			Host.Wait(1);
			// The buttons are touched as the prefab's touch would.
			var show = Host.Find("GameScene/MiniLobby/ShowButton").GetComponent<Button>();
			show.OnTouched(show);
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectsOfType<MiniCoverWidget>().Length == 3, 10), "no mini covers\n" + Host.Look());
			var covers = UnityEngine.Object.FindObjectsOfType<MiniCoverWidget>().OrderBy(c => c.Room.PrettyName).ToArray();
			Assert.Equal(new[] { "bingo 1", "bingo 2", "tombola 2" }, covers.Select(c => c.Room.PrettyName));
			var buy = covers[0].transform.Find("ButtonBuyCard").GetComponent<Button>();
			buy.OnTouched(buy);
			Assert.True(Host.WaitFor(() => Text(covers[0], "LabelCardsBought") == "1 BingoGameScene.Cards", 10), "the card was not bought");
			var won = Open<PopupBingoWinOtherRoom>(10);
			Assert.Equal("500", Text(won, "LabelCoins"));
			Assert.Equal("PopupBingoGameEnd.Line", Text(won, "LabelInfo"));
		}
	}
}
