/*
 * Builds minigame endpoint paths from the game name and platform label and sends GET requests
 * through RESTClient. The list request passes the raw response to RESTClient.LegacyResponse, so
 * callers get strings. The ticket request checks the response error first, then turns the result
 * hash into a ConfigMinigameResponseWrapper, and reports any failure as a message string.
 */
using System;
using TaldaRio.Extensions;
using TaldaRio.REST;
using TaldaRio.REST.Minigames;

namespace TaldaRio
{
	public static class MinigameApiRequests
	{
		const string LIST_URL 					= "/game/minigame/{0}/{1}/list";

		public static void GetMinigamesList(Action<string> onSuccess = null, Action<string> onError = null)
		{
			var requestUrl = BuildUrl ();

			RESTClient.Get (requestUrl, null, null, (RESTClientResponse response) => {
				RESTClient.LegacyResponse(response, onSuccess, onError);
			});
		}

		public static void GetMinigameConfigWithTicket(int ticketId, Action<ConfigMinigameResponseWrapper> onSuccess = null, Action<string> onError = null)
		{
			// Here the game name comes from the GameSettings of the ProjectSettings instance,
			// while BuildUrl uses ProjectSettings.GetGameName.
			var uri = string.Format ("/game/minigame/{0}/{1}/ticket/{2}", BaseSettings<ProjectSettings>.GetInstance ().GameSettings.GameName, ProjectSettings.GetPlatformLabel (), ticketId.ToString ());
			RESTClient.Get (uri, null, null, (RESTClientResponse response) => {
				// The error check runs before any parsing, so a failed request never reaches
				// CreateOrNull.
				if (response.GetError ().IsValid ())
				{
					onError?.Invoke (response.Result.Message);
					return;
				}
				var responseWrapper = ConfigMinigameResponseWrapper.CreateOrNull (response.GetResultHash ());
				// A null wrapper becomes a fixed error message, so onSuccess only ever receives a
				// non-null wrapper.
				if (responseWrapper == null)
				{
					onError?.Invoke ("Error receiving minigame config");
					return;
				}
				onSuccess?.Invoke (responseWrapper);
			});
		}

		private static string BuildUrl()
		{
			// LIST_URL takes the game name as {0} and the platform label as {1}.
			return string.Format (LIST_URL, ProjectSettings.GetGameName (), ProjectSettings.GetPlatformLabel());
		}
	}
}
