using System.Linq;
using TaldaRio;
using TaldaRio.Popups;
using TaldaRio.Popups.Guest;
using Xunit;
using Host = PlayerHost.Player;

namespace Game.Tests
{
	// With the server's new ranking off (the shipped settings): the weekly ranking over SmartFox, run from the program's start to the lobby.
	public class RankingTests : IClassFixture<RankingTests.Lobby>
	{
		// The game is started once for these tests (a guest in the lobby) on the shipped server data.
		public class Lobby
		{
			public Lobby()
			{
				Host.Paced = true;
				Server.GameServer.Start(RoomsTests.DataWith(RoomsTests.ReturningGuest));
				Host.Start(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bingo-ranking-test-" + System.IO.Path.GetRandomFileName()));
				Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupLoginSelector>() != null, 60), "no login selector");
				Tap("PopupLoginSelector(Clone)/ButtonGuestLogin");
				Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupLoginGuestAdvice>() != null, 10), "no guest advice");
				Tap("PopupLoginGuestAdvice(Clone)/ButtonGuestLogin");
				Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && !Traveler.IsTraveling, 60), "the lobby was not reached");
				Host.Wait(3);
			}
		}

		public RankingTests(Lobby fixture) { }

		static void Tap(string path) { Host.Wait(0.5f); Assert.True(Host.Tap(path), "no object " + path); Host.Wait(0.5f); }

		static string[] Nicks(string week) => Host.Find("PopupRanking(Clone)/" + week + "/WidgetRankingContent(Clone)").GetComponentsInChildren<tk2dTextMesh>()
			.Where(l => l.name == "LabelUserNick").Select(l => l.text).ToArray();

		static string Profile() => Host.Find("PopupUserProfile(Clone)/LabelUserName")?.GetComponent<tk2dTextMesh>().text;

		// The options menu's ranking tile asks ranking.rankingstatus; its answer opens the ranking popup with the next prize, which asks
		// ranking.ranking for this week (prev 0, the answer with the player's own row "rtp") and last week (prev 1), each into its page.
		// A tap on a row's avatar (the third first) asks lobby.profile for that row's player, whose profile opens (the answer names them Player<id>).
		[Fact]
		public void TheMenuOpensTheWeeklyRankingOfBothWeeks()
		{
			Tap("LobbyScene/LobbyButtons/Slot0/BingoMenuMetroButton(Clone)");
			Assert.True(Host.WaitFor(() => Host.Find("PopupMenuOptions(Clone)/ItemsVirtualPosition/Content/ranking") != null, 5), "no ranking tile");
			Tap("PopupMenuOptions(Clone)/ItemsVirtualPosition/Content/ranking");
			Assert.True(Host.WaitFor(() => Host.Find("PopupRanking(Clone)/LastWeekContentPosition/WidgetRankingContent(Clone)") != null
				&& Host.Find("PopupRanking(Clone)/ThisWeekContentPosition/WidgetRankingContent(Clone)") != null, 10), "the ranking was not shown");
			Assert.Equal("20000", Host.Find("PopupRanking(Clone)/LabelPrize").GetComponent<tk2dTextMesh>().text);
			Assert.Equal(new[] { "Marta", "Pablo", "Ana", "Luis" }, Nicks("ThisWeekContentPosition"));
			Assert.Equal(new[] { "Ana", "Marta" }, Nicks("LastWeekContentPosition"));
			Host.Wait(1); // the popup's intro (a 0.4 s scale-in)
			foreach (var (row, id) in new[] { (3, 9), (1, 7), (2, 8) })
			{
				Tap("PopupRanking(Clone)/ThisWeekContentPosition/WidgetRankingContent(Clone)/VirtualPlayerPos" + row + "/WidgetRankingUserTop(Clone)/UserAvatar");
				Assert.True(Host.WaitFor(() => Profile() == "Player" + id, 5), "row " + row + " opened the profile of " + Profile());
				Tap("PopupUserProfile(Clone)/ButtonClose");
				Assert.True(Host.WaitFor(() => Host.Find("PopupUserProfile(Clone)") == null, 5), "the profile did not close");
			}
			Tap("PopupRanking(Clone)/ButtonClose");
			Assert.True(Host.WaitFor(() => Host.Find("PopupRanking(Clone)") == null, 5), "the ranking popup did not close");
		}
	}
}
