/*
 * Builds the campaign REST calls for the current game and platform. It can fetch campaigns for a
 * decision point, report that a decision was shown, post the player's choice, and build a
 * tokenized URL for HTML actions. The three request methods follow one pattern: start a profiler
 * timer, build a path from the game name and platform label, and send through the REST client.
 * Their response callbacks pass the response to LegacyResponse, which routes it to onSuccess or
 * onError, and then stop the timer. GetHtmlActionUrl sends nothing and only returns a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalsaVik.Actors.Campaign;
using TaldaRio.Extensions;
using TaldaRio.Model.Campaign;
using TaldaRio.Profiling;

namespace TaldaRio
{
	public static class CampaignApiRequests
	{
		public static void GetCampaign(CampaignManager.DecisionPoint decisionPoint, Hashtable clientData, Action<string> onSuccess, Action<string> onError)
		{
			ScriptProfiler.Start<APIGetCampaign>();
			// The path holds the game name and then the platform label, so a game "bingo" on label
			// "web" gives "/campaign/bingo/web". The decision point goes in the query, not the
			// path.
			string url = string.Format("/campaign/{0}/{1}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
			Dictionary<string, object> args;
			Dictionary<string, object> query = new Dictionary<string, object>
			{
				{
					"decisionPoint",
					decisionPoint.ToString()
				}
			};
			args = query;
			// clientData is serialized to JSON and sent only when it has entries. A null or empty
			// table leaves decisionPoint as the only query argument.
			if (clientData != null && clientData.Count > 0)
			{
				args.Add("clientData", clientData.ToJSONString());
			}
			REST.RESTClient.Get(url, args, null, delegate(REST.RESTClientResponse response)
			{
				REST.RESTClient.LegacyResponse(response, onSuccess, onError);
				// Stop runs after LegacyResponse, so time spent in the caller's callbacks is
				// counted in the profiled request. The decision point string tags the sample.
				ScriptProfiler.Stop<APIGetCampaign>(decisionPoint.ToString());
			});
		}

		public static void PostShow(ActionDecision decision, Action<string> onSuccess = null, Action<string> onError = null)
		{
			ScriptProfiler.Start<APIPostShow>();
			// Uses the same base path as GetCampaign followed by /show/{Id}. No query or body
			// arguments are sent.
			string url = $"/campaign/{BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName}/{ProjectSettings.GetPlatformLabel()}/show/{decision.Id}";
			REST.RESTClient.Post(url, null, null, null, delegate(REST.RESTClientResponse response)
			{
				REST.RESTClient.LegacyResponse(response, onSuccess, onError);
				ScriptProfiler.Stop<APIPostShow>(decision.ToString());
			});
		}

		public static void PostDecision(ActionDecision decision, ActionDecisionType decisionMade, Action<string> onSuccess = null, Action<string> onError = null)
		{
			ScriptProfiler.Start<APIPostDecision>();
			string url = $"/campaign/{BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName}/{ProjectSettings.GetPlatformLabel()}/action/{decision.Id}";
			// The chosen decision type is sent as its integer value in string form, so an enum
			// member with value 2 is sent as "2".
			Dictionary<string, object> args = new Dictionary<string, object>
			{
				{
					"decision",
					$"{(int)decisionMade}"
				}
			};
			REST.RESTClient.Post(url, args, null, null, delegate(REST.RESTClientResponse response)
			{
				REST.RESTClient.LegacyResponse(response, onSuccess, onError);
				ScriptProfiler.Stop<APIPostDecision>(decision.ToString());
			});
		}

		public static string GetHtmlActionUrl(string htmlActionDestination, Hashtable clientData)
		{
			Dictionary<string, object> args;
			// The token is always included. clientData is added below only when it is non-empty.
			Dictionary<string, object> query = new Dictionary<string, object> { { "talsavikToken", REST.RESTClient.GetTalsavikToken() } };
			args = query;
			if (clientData != null && clientData.Count > 0)
			{
				args.Add("clientData", clientData.ToJSONString());
			}
			Dictionary<string, string> replaceMap = new Dictionary<string, string>
			{
				{
					"{gameName}",
					BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName
				},
				{
					"{environment}",
					ProjectSettings.GetPlatformLabel()
				}
			};
			// Each placeholder is replaced in turn across the whole destination, so
			// "/{gameName}/{environment}/offer" becomes "/bingo/web/offer". Placeholders not in
			// the map are left as they are.
			string url = replaceMap.Aggregate(htmlActionDestination, (string current, KeyValuePair<string, string> item) => current.Replace(item.Key, item.Value));
			// The host and the path are joined with no separator added, so any slash between them
			// must come from one of the two strings. BuildURL then appends the args.
			return string.Format("{0}{1}", ProjectSettings.GetGameHost(), url).BuildURL(args);
		}
	}
}
