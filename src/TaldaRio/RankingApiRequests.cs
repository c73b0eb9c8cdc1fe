/*
 * Issues GET calls for a game's leagues, its weekly ranking and the player's ranking position.
 * Each call sends query parameters only as needed, passes the server's error message to onError,
 * and on success wraps the reply in the ranking model types.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Ranking;
using TaldaRio.REST;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio
{
	public static class RankingApiRequests
	{
		public static void GetLeagues(int page = 0, int max = 50, Action<TrophiesLeaguePagination> onSuccess = null, Action<string> onError = null)
		{
			string url = string.Format("/game/{0}/leagues", GameClient.Instance.IdVideoGame);
			// Parameters are left out only when both values are defaults; page 1 sends {"page":
			// "1", "max": "50"}, with both values as strings.
			var param = ((page == 0 && max == 50) ? null : new Dictionary<string, object> {
				{ "page", MiscExt.Fmt("{0}", page) },
				{ "max", MiscExt.Fmt("{0}", max) }
			});

			RESTClient.Get(url, param, null, (response) => {
				// A failure is detected by a non-empty error text, and onError gets the same
				// message from Result.
				if (StringUtils.IsValid(response.GetError())) {
					if (onError != null)
						onError(response.Result.Message);

					return;
				}

				if (onSuccess != null) {
					var result = response.GetResultHash();
					// The whole result hash becomes the pagination wrapper.
					TrophiesLeaguePagination leaguePagination = SFSObjectWrapper<TrophiesLeaguePagination>.CreateOrNull(result);
					onSuccess.Invoke(leaguePagination);
				}
			});
		}

		public static void GetRanking(short league = -1, bool previousWeek = false, Action<List<UserRank>> onSuccess = null, Action<string> onError = null, int max = -1)
		{
			string url = string.Format("/game/{0}/ranking", GameClient.Instance.IdVideoGame);
			// Formatting true gives "True", which is lowercased to "true". With league -1 and
			// previousWeek true, the call still sends "league": "-1".
			var param = ((league == -1 && !previousWeek) ? null : new Dictionary<string, object> {
				{ "previousWeek", MiscExt.Fmt("{0}", previousWeek).ToLower() },
				{ "league", MiscExt.Fmt("{0}", league) }
			});

			// "max" is added only when it is not -1, and the dictionary is created if the defaults
			// left it null.
			if (max != -1) {
				if (param == null)
					param = new Dictionary<string, object>();
				param.Add("max", MiscExt.Fmt("{0}", max));
			}

			RESTClient.Get(url, param, null, (response) => {
				if (StringUtils.IsValid(response.GetError())) {
					if (onError != null)
						onError(response.Result.Message);

					return;
				}

				if (onSuccess != null) {
					// A reply without a "values" list yields an empty ranking.
					var result = response.GetResultHash().GetList("values", new ArrayList());
					onSuccess.Invoke(SFSObjectWrapper<UserRank>.CreateFromArray(result));
				}
			});
		}
		public static void GetRankingPosition(bool previousWeek = false, Action<List<UserRank>> onSuccess = null, Action<string> onError = null, int max = 1)
		{
			string url = string.Format("/game/{0}/ranking/position", GameClient.Instance.IdVideoGame);
			// Unlike the two calls above, this endpoint always sends both parameters, with max
			// defaulting to 1.
			var param = new Dictionary<string, object>{
				{ "previousWeek", MiscExt.Fmt("{0}", previousWeek).ToLower() },
				{ "max", MiscExt.Fmt("{0}", max) },
			};


			RESTClient.Get(url, param, null, (response) => {
				if (StringUtils.IsValid(response.GetError())) {
					if (onError != null)
						onError(response.Result.Message);

					return;
				}

				if (onSuccess != null) {
					var result = response.GetResultHash().GetList("values", new ArrayList());
					onSuccess.Invoke(SFSObjectWrapper<UserRank>.CreateFromArray(result));
				}
			});
		}
	}
}
