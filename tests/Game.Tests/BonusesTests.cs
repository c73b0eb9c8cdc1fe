using System;
using System.IO;
using System.Linq;
using Bingo;
using Host = PlayerHost.Player;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Daily bonus, extra-bonus wheel, daily gift, gift inbox, missions, collections, achievements, chests and tickets.
	public class BonusesTests
	{
		static readonly string Data = RoomsTests.DataWith(RoomsTests.ReturningGuest);

		// The shipped server data with the given files replaced (path relative to the data folder, JSON text).
		static string DataWith(params string[] fileAndJson)
		{
			string dir = Path.Combine(Path.GetTempPath(), "bingo-bonuses-" + Path.GetRandomFileName());
			foreach (string f in Directory.GetFiles(Data, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(dir, Path.GetRelativePath(Data, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			for (int i = 0; i < fileAndJson.Length; i += 2)
			{
				string to = Path.Combine(dir, fileAndJson[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.WriteAllText(to, fileAndJson[i + 1]);
			}
			return dir;
		}

		// The lobby with the daily bonus and extra bonus buttons of the server's layout.
		const string LobbyButtons = "{ \"preferences\": { \"id\": 1, \"uid\": \"BINGO-LOBBY\", \"components\": 3, \"testEnvironment\": false }, \"components\": ["
			+ "{ \"id\": 3, \"uid\": \"CORNER\", \"visible\": true, \"content\": \"{}\", \"gameUIComponentType\": { \"uid\": \"UNKNOWN\" } },"
			+ "{ \"id\": 1, \"uid\": \"DAILY\", \"visible\": true, \"content\": \"{}\", \"gameUIComponentType\": { \"uid\": \"BINGO_BUTTON_DAILY_BONUS\" } },"
			+ "{ \"id\": 2, \"uid\": \"EXTRA\", \"visible\": true, \"content\": \"{}\", \"gameUIComponentType\": { \"uid\": \"BINGO_BUTTON_EXTRA_BONUS\" } } ] }";

		static string lobbyData;
		static GameController game;

		// One game, started as the player starts it and signed in as a guest, serves these tests from the lobby (again if another
		// test started its own since); each test's own server data is switched in.
		static void Lobby(params string[] fileAndJson)
		{
			Host.Paced = true;
			if (game == null || GameController.Instance != game || !(GameController.GetCurrentScene() is BingoLobbyScene) || !GameClient.Instance.IsLoggedIn)
			{
				lobbyData = DataWith("rest/GET/api/gameui/{}/{}/preferences.json", LobbyButtons, RoomsTests.ReturningPrefs.Item1, RoomsTests.ReturningPrefs.Item2);
				Server.GameServer.Start(lobbyData);
				Host.Start(Path.Combine(Path.GetTempPath(), "bingo-bonuses-player-" + Path.GetRandomFileName()));
				Assert.True(Until(() => GameController.GetCurrentScene() is LoginScene, 60), "LoginScene was not reached");
				GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
				Assert.True(Until(() => GameController.GetCurrentScene() is BingoLobbyScene, 60), "the lobby was not reached");
				Assert.True(Until(() => !Traveler.IsTraveling && UnityEngine.Object.FindObjectOfType<PopupLoading>() == null, 30), "still loading");
				Host.Wait(2);
				game = GameController.Instance;
			}
			Server.GameServer.Start(fileAndJson.Length > 0 ? DataWith(fileAndJson) : lobbyData);
		}

		// Taps the named child of a shown T, as a touch on its place on the screen.
		static void Tap<T>(string child) where T : Component
		{
			Transform b = null;
			Assert.True(Until(() => (b = UnityEngine.Object.FindObjectsOfType<T>().Select(t => t.transform.Find(child)).FirstOrDefault(x => x != null && x.gameObject.activeInHierarchy)) != null, 30), typeof(T).Name + "/" + child + " not shown");
			Host.Wait(1);
			string path = b.name;
			for (Transform t = b.parent; t != null; t = t.parent) path = t.name + "/" + path;
			Assert.True(Host.Tap(path), "no object " + path);
		}

		// Frames until the condition holds, for up to that many seconds of real time.
		static bool Until(Func<bool> condition, double seconds)
		{
			for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end;)
			{
				if (condition()) return true;
				Host.Frame();
			}
			return condition();
		}

		static T Shown<T>(float seconds = 10) where T : Component
		{
			T found = null;
			Until(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null, seconds);
			return found;
		}

		static long Coins => GameClient.Instance.Player.UserVariables.Coins;

		// SmartFox form: the bonus state arrives (as the game asks for it on the 5th ball) with the next bonus two seconds
		// away; the lobby's countdown to it ends and asks again, and the answer offers it. The lobby's bonus button opens the five
		// days with today's friend bonus, and Accept collects: the coins rise and the button counts down to the next one.
		[Fact]
		public void DailyBonusOverSmartFoxShowsTheDaysAndCollects()
		{
			Lobby("sfs/lobby.dailybonus.json", "{ \"params\": { \"ncc\": ${now+2000}, \"lcc\": 0, \"tcc\": 1440, \"db\": [] } }");
			GameClient.Instance.RequestDailyBonus();
			var collected = UnityEngine.Object.FindObjectOfType<BingoLobbyWidget>().transform.Find("DailyBonusCollectedLabel").gameObject;
			Assert.True(Until(() => collected.activeSelf && UnityEngine.Object.FindObjectOfType<BingoLobbyWidget>().dailyBonusLabel?.text.StartsWith("00:00:0") == true, 10), "no countdown to the next bonus");
			Server.GameServer.Start(lobbyData);
			Assert.True(Until(() => !collected.activeSelf, 10), "the countdown's end did not offer the bonus");
			Tap<BingoLobbyWidget>("ButtonDailyBonus");
			var popup = Shown<PopupDailyBonus>();
			Assert.NotNull(popup);
			var today = popup.transform.Find("LabelTodaysPrice").GetComponent<tk2dTextMesh>();
			Assert.True(Until(() => today.text == "1,000", 5), "today's bonus is not shown: " + today.text);
			Assert.Equal("300", popup.transform.Find("LabelFriendsTotal").GetComponent<tk2dTextMesh>().text);
			Tap<PopupDailyBonus>("ButtonAccept");
			Assert.True(Until(() => Coins == 6300, 10), "the bonus was not paid");
			var button = UnityEngine.Object.FindObjectOfType<BingoLobbyWidget>().transform.Find("ButtonDailyBonus").GetComponent<TaldaRio.Button>();
			Assert.True(Until(() => button.Disabled, 10), "the button did not turn to the countdown");
			Assert.True(GameClient.Instance.dailyBonusShowed);
		}

		// Collecting a bonus already collected gets the server's error, which the scene shows as an error message.
		[Fact]
		public void CollectingACollectedBonusShowsTheServersError()
		{
			Lobby("sfs/lobby.collectbonus.json", "{ \"params\": { \"error\": true, \"idMessage\": 1 } }");
			long coins = Coins;
			GameClient.Instance.CollectDailyBonus();
			var error = Shown<PopupError>();
			Assert.NotNull(error);
			Assert.Equal(coins, Coins);
			error.Close();
		}

		// REST form: the lobby's daily bonus button asks for the status, opens the day's box and collects it.
		[Fact]
		public void DailyBonusOverRestCollectsAndCountsDown()
		{
			Lobby();
			var button = Shown<BingoDailyBonusButton>();
			Assert.NotNull(button);
			Assert.True(Until(() => !button.Timer.enabled, 10), "the bonus is not offered");
			Tap<BingoLobbyButtonsConfiguration>("Slot1/BingoDailyBonusButton(Clone)");
			var popup = Shown<PopupBingoDailyBonus>();
			Assert.True(popup != null, Host.Look());
			Assert.Equal("2", popup.LabelDay.text);
			Assert.Equal("1,000", popup.DayWidgets[1].LabelToday.text);
			Tap<PopupBingoDailyBonus>("ButtonCollect");
			Assert.True(Until(() => button.Disabled && button.Timer.enabled, 10), "the button did not turn to the countdown");
		}

		// An extra-bonus ticket in the inventory, bought with the pack "extrabonus_premium".
		const string Ticket = "{ \"inventory\": [ { \"id\": 501, \"remainingUses\": 1, \"item\": { \"id\": 9001, \"maxUses\": 1, "
			+ "\"currencyPack\": { \"id\": 77, \"uid\": \"extrabonus_premium\" }, \"equipmentTypes\": [ { \"id\": \"bingo.ticket.extrabonus\" } ] } } ], \"items\": [] }";

		// Spins the shown roulette and waits for it to stop; gives the slice it stopped on.
		static DailyBonusRouletteSlice Spin(PopupDailyBonusRoulette popup)
		{
			var ui = popup.GetComponentInChildren<ExtraBonusMinigameUi>();
			Assert.True(Until(() => popup.RoulettePrefab.Minigame.transform.localScale.x == 1, 10), "the wheel is not shown");
			Tap<ExtraBonusMinigameUi>("Roulette/SpinButton");
			Assert.True(Until(() => ui.RewardObject.activeSelf, 60), "the wheel did not stop");
			return (DailyBonusRouletteSlice)ui.Roulette.CurrentSlice;
		}

		// The lobby's extra-bonus button opens the free wheel (the list's EXTRA_BONUS uid, its config's prizes); Spin plays
		// it and the wheel stops on the server's prize. Collected, with a ticket held, the premium wheel opens with the ticket's
		// pack (best prize moved to the first slice), and its spin plays the ticket. The button then counts down to the next free spin.
		[Fact]
		public void ExtraBonusWheelStopsOnTheServersPrizeThenSpinsTheTicket()
		{
			Lobby("rest/GET/api/game/{}/{}/equipmentTypeSummary.json", Ticket,
				"rest/GET/api/game/minigame/{}/{}/extrabonus.json", "{ \"lastCollect\": 0, \"nextCollect\": ${now+3600000}, \"canCollect\": false }");
			Tap<BingoLobbyButtonsConfiguration>("Slot2/BingoExtraBonusButton(Clone)");
			var free = Shown<PopupDailyBonusRoulette>();
			Assert.NotNull(free);
			var slice = Spin(free);
			Assert.Equal((6, 7, "1,000"), (slice.SliceId, slice.Prize.Id, free.transform.Find("ExtrabonusMinigame/Ui/RewardObject/LabelPrizeValor").GetComponent<tk2dTextMesh>().text));
			Tap<PopupDailyBonusRoulette>("ExtrabonusMinigame/Ui/RewardObject/ButtonCollect");
			PopupDailyBonusRoulette premium = null;
			Assert.True(Until(() => !free && (premium = UnityEngine.Object.FindObjectOfType<PopupDailyBonusRoulette>()) != null, 20), "no premium wheel");
			Assert.True(premium.RoulettePrefab.Minigame.IsPaymentRoulette && premium.RoulettePrefab.Minigame.HasTicket());
			slice = Spin(premium);
			Assert.Equal((0, 32), (slice.SliceId, slice.Prize.Id));
			Tap<PopupDailyBonusRoulette>("ExtrabonusMinigame/Ui/RewardObject/ButtonCollect");
			Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<PopupDailyBonusRoulette>() == null, 10), "the wheel did not close");
			var button = UnityEngine.Object.FindObjectOfType<BingoExtraBonusButton>();
			Assert.True(Until(() => button.Disabled && button.Timer.enabled && button.TimerLabel.text.StartsWith("59:"), 5), "the button does not count down to the next spin");
		}

		// The keep-alive's answer tells of gifts; the inbox is fetched, the level-up gift is taken at once and the friend's
		// request is offered in a dialog, whose Accept takes it.
		[Fact]
		public void GiftInboxTakesAutomaticGiftsAndAsksForTheRest()
		{
			Lobby();
			GameController.GetCurrentScene().OnReceivedLobbyPong(1, 1, 3);
			var gifts = GameController.Instance.GiftController;
			var dialog = Shown<PopupSystem>(30);
			Assert.NotNull(dialog);
			Assert.Equal(new long[] { 12 }, gifts.PendingGifts.Select(g => g.GetId()));
			Tap<PopupSystem>("ButtonBuy");
			Assert.True(Until(() => gifts.PendingGifts.Count == 0, 5), "the gift was not accepted");
			Lobby();
		}

		// Closing the gift dialog leaves the gift pending, unused.
		[Fact]
		public void ClosingTheGiftDialogKeepsTheGift()
		{
			Lobby();
			GameController.GetCurrentScene().OnReceivedLobbyPong(1, 1, 3);
			var gifts = GameController.Instance.GiftController;
			Assert.NotNull(Shown<PopupSystem>(30));
			Tap<PopupSystem>("ButtonClose");
			Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<PopupSystem>() == null, 5), "the dialog stayed open");
			Lobby();
			Assert.False(gifts.PendingGifts.Single().IsUsed);
		}

		// A reward action (as a daily gift widget reports a done action) is paid by the server, whose reward-action
		// notice makes the lobby widget confirm it.
		[Fact]
		public void DailyGiftActionIsRewarded()
		{
			Lobby();
			long coins = Coins;
			GameClient.Instance.RequestLobbyAction("social.dailyGift", 10, 1);
			Assert.True(Until(() => Coins == coins + 500, 10), "the reward action was not paid");
		}

		// The daily gift popup shows its benefits; choosing the Facebook login gift with the login cancelled gives nothing.
		[Fact]
		public void DailyGiftNeedsTheFacebookLogin()
		{
			Lobby();
			var benefits = Sfs2X.Entities.Data.SFSObject.NewFromJsonData("{ \"b\": [{ \"id\": 3, \"t\": 2, \"de\": \"lobby.coins\", \"int\": 700 }, { \"id\": 4, \"t\": 2, \"de\": \"lobby.credits\", \"int\": 3 }] }").GetSFSArray("b");
			GameController.GetCurrentScene().OpenPopup<PopupDailyGift>(p => p.Init(benefits, DailyGiftWidget.RewardType.FBLogin));
			var popup = Shown<PopupDailyGift>();
			Assert.NotNull(popup);
			Assert.EndsWith("\n700", popup.transform.Find("Gift1/LabelDescription").GetComponent<tk2dTextMesh>().text);
			Tap<PopupDailyGift>("Gift1/ButtonChoose");
			Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<PopupDailyGift>() == null, 10), "the popup stayed open");
			Assert.Null(UnityEngine.Object.FindObjectOfType<PopupDailyGiftReceived>());
			Assert.Equal(3, PlayerPrefs.GetInt("dailyGift.facebook"));
		}

		// The player's achievements come from the server: only valid "A" achievements count, grouped by their
		// category's localized name, and the achieved ones are counted.
		[Fact]
		public void AchievementListCountsAndGroupsTheAchievements()
		{
			Lobby();
			AchievementList list = null;
			GameClient.Instance.SubscribeToServerExtension(this, "lobby.achievedAchievements", p => list = new AchievementList(p));
			GameClient.Instance.RequestAchievementList(GameClient.Instance.GetPlayerTalsavikId());
			Assert.True(Until(() => list != null, 10), "no achievement list");
			Assert.Equal(3, list.Total);
			Assert.Equal(1, list.Achieved);
			Assert.Equal(new[] { "Bingo", "Friends" }, list.Categories.Keys.Select(c => c.LocalizedName));
		}

		static TaldaRio.Quests.UserMission Mission(int id) => TaldaRio.Settings.UserMissionsSettings.UserMissions.FirstOrDefault(m => m.Id == id);

		// The decision point's mission is tracked from the atoms any server reply carries; at three games played
		// it is reported complete, and once its reward is collected it leaves the list.
		[Fact]
		public void MissionProgressesFromAtomsAndIsCollected()
		{
			Lobby("sfs/lobby.achievedAchievements.json", "{ \"params\": { \"ctrans\": [], \"a\": [], \"$atoms$\": ["
				+ "{ \"uuid\": \"a1\", \"uid\": \"bingo.game.played\" }, { \"uuid\": \"a2\", \"uid\": \"bingo.game.played\" }, { \"uuid\": \"a3\", \"uid\": \"bingo.game.played\" } ] } }");
			bool loaded = false;
			MissionsManager.RequestMissions("DEFAULT", new System.Collections.Hashtable(), ok => loaded = ok);
			Assert.True(Until(() => loaded, 10), "no missions");
			Assert.Equal(TaldaRio.Quests.UserMission.MissionStatus.Active, Mission(1).Status);
			GameClient.Instance.RequestAchievementList(GameClient.Instance.GetPlayerTalsavikId());
			Assert.True(Until(() => Mission(1).Status == TaldaRio.Quests.UserMission.MissionStatus.Completed, 30), "the mission did not complete");
			bool collected = false;
			MissionsManager.CollectMissionRewards(Mission(1), _ => collected = true);
			Assert.True(Until(() => collected, 10), "not collected");
			Assert.Null(Mission(1));
		}

		// A cancelled mission leaves the list the server sends back.
		[Fact]
		public void CancelledMissionLeavesTheList()
		{
			Lobby();
			bool loaded = false;
			MissionsManager.RequestMissions("DEFAULT", new System.Collections.Hashtable(), ok => loaded = ok);
			Assert.True(Until(() => loaded, 10), "no missions");
			bool cancelled = false;
			MissionsManager.CancelMission(Mission(1), new System.Collections.Hashtable(), ok => cancelled = ok);
			Assert.True(Until(() => cancelled, 10), "not cancelled");
			Assert.Null(Mission(1));
		}

		// The collections come in their groups with each collection's summary; a full collection's prize is pending
		// until it is collected.
		[Fact]
		public void CollectionPrizeIsPendingUntilCollected()
		{
			Lobby();
			TaldaRio.Model.Collection.CollectionGroupsStatus all = null;
			CollectionsManager.RequestAllCollections(r => all = r);
			Assert.True(Until(() => all != null, 10), "no collections");
			var collection = all.Groups.Single().Collections.Single();
			Assert.Equal("LUCKY_BALLS", collection.Uid);
			Assert.True(collection.HasPrizeAvailable());
			TaldaRio.Model.Collection.CollectionStatus after = null;
			CollectionsManager.CollectCollectionReward(collection.Uid, "FULL", r => after = r);
			Assert.True(Until(() => after != null, 10), "not collected");
			Assert.False(after.Collection.HasPrizeAvailable());
		}

		// The player's chests are split by kind, a chest of several uses counts once per use, level chests open from
		// the lowest level, and an opened chest gives its benefits.
		[Fact]
		public void ChestsOpenLowestLevelFirst()
		{
			Lobby();
			var chests = ChestsManager.Instance;
			System.Collections.Generic.List<TaldaRio.Model.Store.EquipmentInventoryItem> all = null;
			chests.GetChests(r => all = r, null);
			Assert.True(Until(() => all != null, 10), "no chests");
			Assert.Equal(4, all.Count);
			Assert.Equal(2, chests.AllChestsToOpen.Count);
			Assert.Equal(new long[] { 32, 31 }, chests.LevelUpChestsToOpen.Select(c => c.Id));
			System.Collections.Generic.List<TaldaRio.REST.Minigames.BenefitWrapper> benefits = null;
			chests.OpenChests(ChestsManager.EquipmentType.Level, false, r => benefits = r, null);
			Assert.True(Until(() => benefits != null, 10), "the chest did not open");
			Assert.Equal(250, benefits.Single().Value);
			Assert.Equal(31, chests.LevelUpChestsToOpen.Single().Id);
		}

		// The tickets of a kind are the player's inventory items of that equipment type.
		[Fact]
		public void TicketsAreTheItemsOfTheirType()
		{
			Lobby();
			System.Collections.Generic.List<TaldaRio.Model.Store.EquipmentInventoryItem> tickets = null;
			TicketManager.Instance.GetTickets("bingo.ticket.extrabonus", r => tickets = r, null);
			Assert.True(Until(() => tickets != null, 10), "no tickets");
			Assert.All(tickets, t => Assert.Contains(t.Item.EquipmentTypesApiRest, e => e.Id == "bingo.ticket.extrabonus"));
		}
	}
}
