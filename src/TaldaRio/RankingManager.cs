using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Ranking;
using TaldaRio.REST;
using TaldaRio.Settings;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Ranking manager, responsible to do the all the logic to request and show ranking data
	/// </summary>
	public class RankingManager : PersistentSingleton<RankingManager, ShowInHierarchy>
	{
		/// <summary>
		/// Variable used to check if new ranking is active
		/// </summary>
		public static bool IsNewRankingActive => TaldaRio.Settings.DefaultGameServerSettings.NewRankingActive;


		List<UserRank> lastWeekRankingResult;
		TrophiesLeaguePagination leagueResult;
		List<UserRank> rankingResult;
		long rankingResultTimestamp = 0;

		/// <summary>
		/// Uses the legacy server-message flow when the new ranking is off; otherwise a loaded
		/// league list and last week's ranking decide whether the cached path can be used.
		/// </summary>
		public static void RequestRanking()
		{
			if (!IsNewRankingActive)
				GameClient.Instance.RequestRankingStatus();
			else {
				bool cachedResult = Instance.leagueResult != null && Instance.lastWeekRankingResult != null;
				if (cachedResult)
					RequestRankingCached();
				else
					RequestRankingWithoutCache();
			}
		}

		public static void RequestRankingCached()
		{
			// Milliseconds since the current-week ranking was last fetched; a timestamp of 0
			// forces a refresh.
			var timeToRemoveCache = TimeUtils.CurrentTimeMillis() - Instance.rankingResultTimestamp;
			// Only the current-week ranking expires after two minutes; leagues and last week's
			// ranking stay cached for the life of the singleton.
			if (timeToRemoveCache >= 2.Minutes().TotalMilliseconds) {
				// Always refreshes the first league returned, so an empty Values list fails here.
				// No error callback is passed, so a failed refresh never opens the popup.
				RankingApiRequests.GetRanking(Instance.leagueResult.Values[0].League, false, (ranking) => {
					Instance.rankingResult = ranking;
					Instance.rankingResultTimestamp = TimeUtils.CurrentTimeMillis();
					OpenPopupRankingCached();
				});
			} else
				OpenPopupRankingCached();
		}

		/// <summary>
		/// Fetches leagues, then this week's ranking, then last week's ranking, one after another,
		/// because each ranking call needs the league from the first call.
		/// </summary>
		public static void RequestRankingWithoutCache()
		{
			RankingApiRequests.GetLeagues(0, 50, leaguesPagination => {

				// Leagues are stored before the rankings arrive; the cached path also needs last
				// week's ranking, so a chain that stopped partway is fetched again next time.
				Instance.leagueResult = leaguesPagination;

				var league = Instance.leagueResult.Values[0];

				RankingApiRequests.GetRanking(league.League, false, ranking => {

					Instance.rankingResult = ranking;
					Instance.rankingResultTimestamp = TimeUtils.CurrentTimeMillis();

					// Last week's ranking is fetched only here, so the cached path depends on this
					// having finished once.
					RankingApiRequests.GetRanking(league.League, true, rankingLastWeek => {
						Instance.lastWeekRankingResult = rankingLastWeek;
						OpenPopupRankingCached();
					});
				});
			});
		}

		static void OpenPopupRankingCached()
		{
			Scene scene = GameController.GetCurrentScene();

			// Silently skips the popup until all three results are present and a scene exists.
			if (Instance.leagueResult == null || Instance.rankingResult == null || Instance.lastWeekRankingResult == null || scene == null)
				return;

			// Uses the first benefit of the first league; empty league or benefit lists fail here.
			PopupRankingCrowns.PopupRankingCrownsData popupData = new PopupRankingCrowns.PopupRankingCrownsData(Instance.rankingResult, Instance.lastWeekRankingResult, Instance.leagueResult.Values[0].BenefitsByPos[0], Instance.leagueResult.EndOfLeagues);

			scene.OpenPopupUnique<PopupRankingCrowns>(p => {
				p.Init(popupData);
			});
		}

		#region SFS Events
		public override void RegisterServerCommands()
		{
			base.RegisterServerCommands();


			// The legacy status message is subscribed to only when the new ranking is off, so both
			// flows never run together.
			if (!IsNewRankingActive)
				SubscribeToServerEvent("ranking.rankingstatus", OnReceivedRankingStatus);
		}

		private void OnReceivedRankingStatus(ServerCommand command)
		{
			BaseEvent sfsEvent = command.SmartFoxEvent;
			var objResult = (SFSObject)sfsEvent.Params["params"];

			Scene scene = GameController.GetCurrentScene();
			var rankingResult = objResult.GetSFSArray("rt");

			// A missing "rt" array means there is no ranking data, so an error is shown instead of
			// the popup.
			if (rankingResult == null) {
				scene.ShowErrorMessage("There is not enough data to show the ranking", PopupError.FeedbackType.Neutral);
				return;
			}
			long nextRanking = objResult.GetLong("nr");

			// next benefit
			var nextBenefitObj = objResult.GetObject("rw");

			// The popup accepts a null benefit when "rw" is absent.
			Benefit nextBenefit = nextBenefitObj == null ? null : new Benefit(nextBenefitObj);
			scene.OpenPopupUnique<PopupRanking>(p => p.Init(nextRanking, nextBenefit));
		}
		#endregion

		//used to get data to show in the ranging without requesting the data from sfs server
		public static List<UserRank> GetAMockedRank()
		{
			var listMock = new List<UserRank>();

			// 51 entries give positions 1 to 51 with trophies falling from 499 to 449.
			for (int i = 0; i < 51; i++) {
				Hashtable userRank = new Hashtable {
				{ "idUser", i+1 },
				{ "nickname", MiscExt.Fmt("User{0}", i+1)},
				{ "weekTrophies", 500 - (i+1) },
				{ "position", i+1}
			};
				listMock.Add(SFSObjectWrapper<UserRank>.CreateOrNull(userRank));
			}
			return listMock;
		}


		// do not remove it, usefull for testing
		public static void OpenMockedRank()
		{
			// Real leagues and benefits are combined with mocked rankings for both weeks.
			RankingApiRequests.GetLeagues(0, 50, leaguesPagination => {

				PopupRankingCrowns.PopupRankingCrownsData popupData = new PopupRankingCrowns.PopupRankingCrownsData(GetAMockedRank(), GetAMockedRank(), leaguesPagination.Values[0].BenefitsByPos[0], leaguesPagination.EndOfLeagues);

				GameController.GetCurrentScene().OpenPopupUnique<PopupRankingCrowns>(p => {
					p.Init(popupData);
				});
			});


		}


	}
}
