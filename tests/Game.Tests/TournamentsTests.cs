using System;
using System.IO;
using System.Linq;
using Bingo;
using TaldaRio;
using UnityEngine;
using Xunit;
using static Game.Tests.RoomsTests;

namespace Game.Tests
{
	// Bingo tournaments, the weekly ranking and the framework's knockout tournaments, run from the program's start in the
	// 90-ball room, which holds a running tournament.
	public class TournamentsTests : IClassFixture<TournamentsTests.Room>
	{
		// The game is started once for these tests (a second start in one process does not reach the login scene).
		public class Room { public Room() => StartInRoom(); }

		const string Widget = "GameScene/TournamentsWidget/";
		const string Tournament = "{\"name\": \"Weekend Cup\", \"room\": \"bingo1\", \"pot\": 25000, \"lastUpdate\": LU, \"startTime\": ${now}, \"duration\": 3600000, "
			+ "\"pointsConfig\": \"{\\\"BUY_CARD\\\": 5, \\\"PRIZE_BINGO\\\": 100}\", \"pointsRankingConfig\": \"{\\\"2\\\": 30, \\\"10\\\": 5, \\\"1\\\": 50}\"}";
		const string Knockout = "{\"id\": 4, \"title\": \"Knockout Cup\", \"description\": \"Eight players, three rounds\", \"maxPlayers\": 8, \"countPlayers\": 5, \"coinsl\": 30000, \"active\": true, "
			+ "\"rounds\": [{\"id\": 1, \"start\": 1765000000000, \"end\": 1765000600000}, {\"id\": 2, \"start\": ${now+600000}, \"end\": ${now+1200000}}]}";
		static string Player(int id, string nick, int points, int position) => $"{{\"id\": {id}, \"nickName\": \"{nick}\", \"wonPoints\": {points}, \"position\": {position}, \"isRanking\": true, \"pointsRanking\": 30, \"prize\": 5000}}";

		static void StartInRoom()
		{
			string join = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo1/room.join.json"))
				.Replace("\"r\":", "\"tournamentData\": {\"tournament\": " + Tournament.Replace("LU", "1") + ", \"ranking\": [" + Player(7, "Marta", 120, 1)
				+ "], \"prizes\": [{\"prize\": 10000, \"minPosition\": 1, \"maxPosition\": 1}, {\"prize\": 5000, \"minPosition\": 2, \"maxPosition\": 3}]}, \"r\":");
			string ranking = "[" + Player(7, "Marta", 120, 1) + ", " + Player(1001, "Guest1001", 10, 2) + "]";
			string list = "{\"params\": {\"zone\": \"${zone}\", \"mode\": \"${mode}\", \"rooms\": [{\"roomName\": \"${mode}1\", \"type\": \"${mode}\", \"active\": true, \"canJoin\": true, "
				+ "\"dynRoomToJoin\": [11, \"${mode}1\", \"${mode}\", true, false, false, 3, 30, [[\"tournamentData\", 18, {\"tournament\": " + Tournament.Replace("LU", "1") + "}]]]}]}}";
			Start(DataWith(ReturningGuest, ReturningPrefs, ("sfs/lobby.clientready.json", join),
				("sfs/rooms/bingo1/store.buy.json", "{\"params\": {\"nCards\": 2}}"),
				("sfs/rooms/bingo1/bingoTournament.playerInfo.json", "{\"params\": {\"tournament\": " + Tournament.Replace("LU", "2") + ", \"ranking\": " + ranking
					+ "}, \"push\": [{\"delay\": 8, \"cmd\": \"bingoTournament.finish\", \"room\": \"bingo1\", \"params\": {\"tournament\": " + Tournament.Replace("LU", "3")
					+ ", \"winners\": [" + Player(7, "Marta", 120, 1) + ", " + Player(1001, "Guest1001", 10, 2) + "], \"ranking\": " + ranking + "}}]}"),
				("rest/GET/api/game/gift/{}/{}/list.json", "[{\"id\": 31, \"value\": 5000, \"description\": \"lobby.coins\", \"reason\": \"give.bingoTournament.winner\", \"date\": ${now}}]"),
				("rest/POST/api/game/gift/{}/{}/collect.json", "{}"),
				("sfs/room.tournamentPlayerHistory.json", "{\"params\": {\"playerHistory\": [{\"tournamentName\": \"Friday Cup\", \"tournamentRoom\": \"bingo1\", \"nickNameWinner\": \"Marta\", "
					+ "\"idWinner\": 7, \"position\": 5, \"prize\": 5000, \"idTournament\": \"T-77\", \"date\": ${now}, \"rankingPoints\": 30, \"tournamentStart\": 1765000000000}]}}"),
				("sfs/room.list.json", list), ("sfs/room.list/mode=bingo.json", list),
				("rest/GET/api/globalProperties.json", Settings()),
				("sfs/tournament.info.json", "{\"params\": {\"tournament\": " + Knockout + "}}"),
				("sfs/tournament.next.json", "{\"params\": {\"tournament\": " + Knockout + ", \"joined\": false, \"playing\": false}}"),
				("sfs/tournament.join.json", "{\"params\": {\"tournament\": " + Knockout.Replace("\"countPlayers\": 5", "\"countPlayers\": 6") + ", \"joined\": true, \"playing\": false}}"),
				("rest/GET/api/game/{}/leagues.json", "{\"endOfLeagues\": ${now+86400000}, \"values\": [{\"league\": 3, \"benefitsByPos\": {\"2\": {\"description\": \"lobby.coins\", \"value\": 900}, \"1\": {\"description\": \"lobby.coins\", \"value\": 20000}}}]}"),
				("rest/GET/api/game/{}/ranking.json", "{\"values\": [" + string.Join(", ", new[] { "Marta", "Pablo", "Ana", "Luis" }.Select((n, i) => $"{{\"idUser\": {7 + i}, \"nickname\": \"{n}\", \"weekTrophies\": {40 - i}, \"position\": {i + 1}}}")) + "]}"),
				("rest/GET/api/game/{}/ranking/position.json", "{\"values\": [{\"idUser\": 1001, \"nickname\": \"Guest1001\", \"weekTrophies\": 12, \"position\": 12}]}")));
			GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
			Assert.True(Until(() => GameController.GetCurrentScene() is BingoGameScene s && s.IsSceneReady, 60), "the room was not reached");
			Until(() => false, 2);
		}

		// The shipped server settings with the new ranking on and the options menu's knockout tournament tile.
		static string Settings()
		{
			var settings = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/rest/GET/api/globalProperties.json")));
			settings["game"]["new_ranking_active"] = true;
			settings["menu_metro"] = Newtonsoft.Json.Linq.JObject.Parse("{ \"version\": 2, \"rows\": [ { \"elements\": [ { \"name\": \"tournament\", \"type\": \"widget\", \"title\": \"Tournament\" } ] } ] }");
			return settings.ToString();
		}

		static string Text(string path) => PlayerHost.Player.Find(path)?.GetComponent<tk2dTextMesh>()?.text;

		// The room's tournament shows in its panel; a card purchase asks the player's standing (bingoTournament.playerInfo), which
		// ranks the player; the paytable lists the points; at the end (bingoTournament.finish) the winner's popup hands out the prize gift
		// (/game/gift list and collect).
		[Fact]
		public void TournamentRanksThePlayerAndEndsWithAPrize()
		{
			Assert.Equal("Weekend Cup", Text(Widget + "TournamentNameLabel"));
			Assert.Equal("25,000", Text(Widget + "PrizePoolLabel"));
			Assert.True(PlayerHost.Player.Find(Widget + "EnterTournamentLayout").activeInHierarchy);
			Assert.True(PlayerHost.Player.Tap(Widget + "ShowButton"));
			Assert.True(Until(() => BingoTournamentWidget.shown, 3), "the panel did not slide in");

			UnityEngine.Object.FindObjectOfType<BingoBuyWidget>().BuyCards(2, false);
			Assert.True(Until(() => Text(Widget + "RankingLayout/Row1/labelUserName") == "Guest1001", 5), "the player was not ranked");
			Assert.Equal("#2", Text(Widget + "RankingLayout/Row1/labelPosition"));

			Assert.True(PlayerHost.Player.Tap(Widget + "PaytableButton"));
			Assert.True(Until(() => PlayerHost.Player.Find("PopupBingoTournamentPaytable(Clone)") != null, 3), "no paytable");
			Assert.Equal(new[] { "+100", "+5", "+50", "+30", "+5" }, UnityEngine.Object.FindObjectsOfType<BingoTournamentPaytableWidget>().Select(w => w.transform.Find("labelScore").GetComponent<tk2dTextMesh>().text));
			PlayerHost.Player.Tap("PopupBingoTournamentPaytable(Clone)/buttonClose");
			Assert.True(Until(() => PlayerHost.Player.Find("PopupBingoTournamentPaytable(Clone)") == null, 3), "the paytable did not close");

			const string End = "PopupBingoEndTournament(Clone)/";
			Assert.True(Until(() => PlayerHost.Player.Find(End + "winTopLayout") != null, 15), "no end of tournament popup");
			Assert.Equal("#2", Text(End + "winTopLayout/labelRank"));
			Assert.Equal("30", Text(End + "winTopLayout/labelWeeklyPoints"));
			PlayerHost.Player.Tap("PopupBingoEndTournament(Clone)");
			// the box's opening animation shows the first gift; its exit animation (after the collect) tells the popup, which then closes
			Assert.True(Until(() => PlayerHost.Player.Find(End + "WidgetBingoEndTournament(Clone)").activeSelf && Text(End + "WidgetBingoEndTournament(Clone)/itemDescription") == "5,000 Coins", 5), "the prize was not shown");
			Assert.True(PlayerHost.Player.Tap(End + "WidgetBingoEndTournament(Clone)/buttonCollect"));
			Assert.True(Until(() => PlayerHost.Player.Find("PopupBingoEndTournament(Clone)") == null, 5), "the popup did not close");
			Assert.True(PlayerHost.Player.Tap(Widget + "ShowButton"));
			Assert.True(Until(() => !BingoTournamentWidget.shown, 3), "the panel did not slide out");
		}

		// The tournaments popup (as a campaign opens it) lists the running tournaments of the 90-ball and tombola rooms (room.list of
		// the tournaments zone) and the player's past ones (room.tournamentPlayerHistory); a past prize still among the player's gifts of
		// that value and time is collected from its row, and the row's info box shows that tournament.
		[Fact]
		public void TournamentsPopupListsRunningAndPastTournaments()
		{
			CampaignCommandProcessor.ProcessCommand("bingo.openPopupTournaments", new System.Collections.Hashtable { { "tab", 0 } }, null);
			LastTournamentsRow[] rows = null;
			Assert.True(Until(() => (rows = UnityEngine.Object.FindObjectsOfType<LastTournamentsRow>()).Length == 3, 10), "the tournaments were not listed");
			Assert.Equal(new[] { "Weekend Cup", "Weekend Cup", "Friday Cup" }, rows.Select(r => r.TournamentNameLabel.text));
			LastTournamentsRow past = rows[2];
			Assert.Equal("#5", past.PositionLabel.text);
			Assert.True(past.CollectGiftGroup.activeSelf && !past.WinnerGroup.activeSelf, "the uncollected prize was not offered");
			past.CollectPrizeButton.OnTouched(past.CollectPrizeButton);
			Assert.True(Until(() => past.WinnerGroup.activeSelf && !past.CollectGiftGroup.activeSelf, 5), "the prize was not collected");
			past.ShowInfoBoxButton.OnTouched(past.ShowInfoBoxButton);
			Until(() => false, 1);
			var box = UnityEngine.Object.FindObjectOfType<LastTournamentsInfoBox>();
			Assert.Equal(new[] { "bingo1", "#5", "5,000", "T-77", "30" }, new[] { box.RoomNameLabel, box.PositionLabel, box.PrizeLabel, box.IDLabel, box.WeeklyPointsLabel }.Select(l => l.text));
			var close = PlayerHost.Player.Find("PopupBingoTournaments(Clone)/ButtonClose").GetComponent<TaldaRio.Button>();
			close.OnTouched(close);
			Assert.True(Until(() => PlayerHost.Player.Find("PopupBingoTournaments(Clone)") == null, 5), "the popup did not close");
		}

		// The weekly ranking (as the campaign's open.ranking asks it, with the server's new ranking on) reads the leagues
		// (/game/{id}/leagues) and this and last week's ranking of the player's league (/game/{id}/ranking) into the crowns popup with the
		// first position's prize (a row's avatar opens that player's profile, lobby.profile); the tournaments popup's weekly tabs read the
		// tournament league's weeks, and a player outside the list gets a row of their own from /game/{id}/ranking/position.
		[Fact]
		public void WeeklyRankingShowsTheLeagueAndTheTournamentWeeks()
		{
			CampaignCommandProcessor.ProcessCommand("open.ranking", new System.Collections.Hashtable(), null);
			const string Crowns = "PopupRankingCrowns(Clone)/";
			Assert.True(Until(() => PlayerHost.Player.Find(Crowns + "LastWeekContentPosition/WidgetRankingContent(Clone)") != null, 10), "no ranking popup");
			Assert.Equal("20000", Text(Crowns + "LabelPrize"));
			Assert.Equal("Ana", Text(Crowns + "ThisWeekContentPosition/WidgetRankingContent(Clone)/VirtualPlayerPos3/WidgetRankingUserTop(Clone)/LabelUserNick"));
			Assert.Equal("Luis", Text(Crowns + "LastWeekContentPosition/WidgetRankingContent(Clone)/VirtualPlayerPos4/WidgetRankingUser(Clone)/LabelUserNick"));
			Until(() => false, 1);
			Assert.True(PlayerHost.Player.Tap(Crowns + "ThisWeekContentPosition/WidgetRankingContent(Clone)/VirtualPlayerPos3/WidgetRankingUserTop(Clone)/UserAvatar"));
			Assert.True(Until(() => Text("PopupUserProfile(Clone)/LabelUserName") == "Player9", 5), "the third row's avatar did not open Ana's profile");
			Assert.True(PlayerHost.Player.Tap("PopupUserProfile(Clone)/ButtonClose") && Until(() => PlayerHost.Player.Find("PopupUserProfile(Clone)") == null, 5), "the profile did not close");
			var close = PlayerHost.Player.Find(Crowns + "ButtonClose").GetComponent<TaldaRio.Button>();
			close.OnTouched(close);
			Assert.True(Until(() => PlayerHost.Player.Find("PopupRankingCrowns(Clone)") == null, 5), "the ranking popup did not close");

			CampaignCommandProcessor.ProcessCommand("bingo.openPopupTournaments", new System.Collections.Hashtable { { "tab", 1 } }, null);
			ThisWeekRankingRow[] week = null;
			Assert.True(Until(() => (week = UnityEngine.Object.FindObjectsOfType<ThisWeekRankingRow>()).Length == 5, 10), "this week's tournament ranking was not listed");
			Assert.Equal(new[] { "Marta", "Pablo", "Ana", "Luis", "Guest1001" }, week.Select(r => r.NameLabel.text));
			Assert.Equal("#12", week[4].PositionLabel.text);
			// the last week tab, tapped once the popup has slid in: the podium and the rows below it
			var popup = UnityEngine.Object.FindObjectOfType<PopupBingoTournaments>();
			Until(() => false, 2);
			Assert.True(PlayerHost.Player.Tap("PopupBingoTournaments(Clone)/Pop/LastWeekTab"));
			Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<LastWeekRankingRow>().Length == 2, 10), "last week's tournament ranking was not listed");
			Assert.Equal(new[] { "Marta", "Pablo", "Ana" }, UnityEngine.Object.FindObjectOfType<LastWeekPodium>().NameLabels.Select(l => l.text));
			popup.Close();
			Assert.True(Until(() => PlayerHost.Player.Find("PopupBingoTournaments(Clone)") == null, 5), "the popup did not close");
		}

		// A last week of only two players puts both on the podium, and the tab (as the campaign opens it) shows with the
		// player's own row below.
		[Fact]
		public void LastWeekOfTwoPlayersShowsThePodium()
		{
			string file = Path.Combine(Server.GameServer.Start().DataFolder, "rest/GET/api/game/{}/ranking.json"), kept = File.ReadAllText(file);
			try
			{
				File.WriteAllText(file, "{\"values\": [{\"idUser\": 7, \"nickname\": \"Marta\", \"weekTrophies\": 40, \"position\": 1}, {\"idUser\": 8, \"nickname\": \"Pablo\", \"weekTrophies\": 39, \"position\": 2}]}");
				CampaignCommandProcessor.ProcessCommand("bingo.openPopupTournaments", new System.Collections.Hashtable { { "tab", 2 } }, null);
				PopupBingoTournaments popup = null;
				Assert.True(Until(() => (popup = UnityEngine.Object.FindObjectOfType<PopupBingoTournaments>()) != null && !popup.Spinner.activeSelf
					&& UnityEngine.Object.FindObjectsOfType<LastWeekRankingRow>().Length == 1, 10), "last week's tournament ranking was not shown");
				Assert.Equal(new[] { "Marta", "Pablo" }, UnityEngine.Object.FindObjectOfType<LastWeekPodium>().NameLabels.Take(2).Select(l => l.text));
				popup.Close();
				Assert.True(Until(() => PlayerHost.Player.Find("PopupBingoTournaments(Clone)") == null, 5), "the popup did not close");
			}
			finally { File.WriteAllText(file, kept); }
		}

		// The options menu's tournament tile (a menu_metro widget) asks the framework's knockout tournament (tournament.next and
		// tournament.info); tapped, it shows the tournament with the round to come, and joining it (tournament.join) updates the popup.
		[Fact]
		public void KnockoutTournamentTileShowsAndJoinsTheTournament()
		{
			// opened as the menu button does (the room's tournament panel takes the first touch after a popup closes)
			GameController.GetCurrentScene().OpenPopupUnique<PopupMenuOptions>();
			Assert.True(Until(() => PlayerHost.Player.Find("PopupMenuOptions(Clone)") != null, 5), "no options menu");
			Until(() => false, 2);
			// the tile's touch, as the menu's scroll panel hands it on
			var tile = PlayerHost.Player.Find("PopupMenuOptions(Clone)/ItemsVirtualPosition/Content/tournament").GetComponent<MenuOptionWidget>();
			tile.OnTouched(tile);
			const string Info = "PopupTournamentInfo(Clone)/";
			Assert.True(Until(() => PlayerHost.Player.Find(Info + "labelTitle") != null, 5), "no tournament popup");
			Assert.Equal(new[] { "Knockout Cup", "30000", "5/8", "PopupTournamentInfo.NotJoined" }, new[] { "labelTitle", "labelCoins", "labelPlayers", "labelState" }.Select(l => Text(Info + l)));
			var join = PlayerHost.Player.Find(Info + "buttonJoin").GetComponent<TaldaRio.Button>();
			Assert.True(PlayerHost.Player.Tap(Info + "buttonJoin"));
			Assert.True(Until(() => Text(Info + "labelState") == "PopupTournamentInfo.Joined", 5), "the player did not join");
			Assert.Equal("6/8", Text(Info + "labelPlayers"));
			Assert.False(join.gameObject.activeSelf);
			UnityEngine.Object.FindObjectOfType<TaldaRio.Tournaments.PopupTournamentInfo>().Close();
			UnityEngine.Object.FindObjectOfType<PopupMenuOptions>().Close();
			Assert.True(Until(() => PlayerHost.Player.Find("PopupMenuOptions(Clone)") == null && PlayerHost.Player.Find("PopupTournamentInfo(Clone)") == null, 5), "the popups did not close");
		}

		// The campaign's open.tournament asks the next tournament (tournament.next) and shows it when none is open yet.
		[Fact]
		public void OpenTournamentCampaignShowsTheTournament()
		{
			CampaignCommandProcessor.ProcessCommand("open.tournament", new System.Collections.Hashtable(), null);
			Assert.True(Until(() => Text("PopupTournamentInfo(Clone)/labelTitle") == "Knockout Cup", 5), "no tournament popup");
			UnityEngine.Object.FindObjectOfType<TaldaRio.Tournaments.PopupTournamentInfo>().Close();
			Assert.True(Until(() => PlayerHost.Player.Find("PopupTournamentInfo(Clone)") == null, 5), "the popup did not close");
		}
	}
}
