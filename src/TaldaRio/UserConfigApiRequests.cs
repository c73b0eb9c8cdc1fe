/*
 * Reads and writes user preference buckets over REST. The path is built from the game id and name
 * and cached after its first use. The bucket name is sent as the "property" parameter, and posted
 * preferences travel as a JSON body.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using TaldaRio.Extensions;
using TaldaRio.REST;

namespace TaldaRio
{
	public class UserConfigApiRequests
	{
		public const string API_URL = "/user/config/{0}/{1}";

		private static string resolvedApiUrl;
		private static Dictionary<string, object> resolvedExtraParams;

		public UserConfigApiRequests()
		{

		}


		private static string GenerateApiUrl()
		{
			// Built once and reused afterwards, so later changes to the game id or name do not
			// alter the path.
			if (resolvedApiUrl == null)
			{
				resolvedApiUrl = string.Format (UserConfigApiRequests.API_URL, ProjectSettings.GetGameId (), ProjectSettings.GetGameName ());
			}

			return resolvedApiUrl;

		}

		private static Dictionary<string, object> GenerateExtraParams(string bucket)
		{
			// A new dictionary is made on every call, so requests never share parameter state.
			Dictionary<string, object> extraParams = new Dictionary <string, object> ();
			extraParams.Add ("property", bucket);

			return extraParams;
		}

		public static void GetUserPrefs(string bucket, Action<Hashtable> onSuccess, Action<string> onError)
		{
            RESTClient.Get(UserConfigApiRequests.GenerateApiUrl(), UserConfigApiRequests.GenerateExtraParams(bucket), null, delegate (RESTClientResponse response) { RESTClient.LegacyResponse(response, onSuccess, onError); });
		}

		public static void PostUserPrefs(string bucket, Action onSuccess, Action<string> onError, Hashtable userPrefs)
		{
            // The preferences Hashtable is serialized to JSON for the body, and the bucket still
            // goes in the parameters.
            RESTClient.Post(UserConfigApiRequests.GenerateApiUrl(), UserConfigApiRequests.GenerateExtraParams(bucket), userPrefs.ToJSONString(), null, delegate (RESTClientResponse response) { RESTClient.LegacyResponse(response, onSuccess, onError); });
		}
	}
}
