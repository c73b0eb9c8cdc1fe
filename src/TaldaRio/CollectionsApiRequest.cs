/*
 * Calls the collections endpoints for the configured game and platform: one reads collection
 * status, and the other posts a prize collection. Both pass the reply to onSuccess as a hashtable,
 * or pass the result message to onError when the response reports an error.
 */
using TaldaRio.REST;
using System;
using System.Collections;

namespace TaldaRio
{
    public static class CollectionsApiRequest
    {
        public static void GetCollectionsStatus(Action<Hashtable> onSuccess, Action<string> onError, string collectionUID = null)
        {
            // A null collectionUID leaves the last path segment empty, so the path ends in
            // "/status/" and names no single collection.
            string baseURL = string.Format("/collections/{0}/{1}/status/{2}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), collectionUID ?? string.Empty);

            RESTClient.Get(baseURL, null, null, delegate (RESTClientResponse response) {
                if (StringUtils.IsValid(response.GetError()))
                {
                    onError(response.Result.Message);
                }
                else
                {
                    onSuccess(response.GetResultHash());
                }
            });
        }

        public static void PostCollectionCollectPrize(Action<Hashtable> onSuccess, Action<string> onError, string collectionUID, string type = null)
        {
            // A null type likewise ends the path with an empty segment after the collection UID.
            string baseURL = string.Format("/collections/{0}/{1}/collect/{2}/{3}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), collectionUID, type ?? string.Empty);

            RESTClient.Post(baseURL, null, null, null, delegate (RESTClientResponse response) {
                if (StringUtils.IsValid(response.GetError()))
                {
                    onError(response.Result.Message);
                }
                else
                {
                    onSuccess(response.GetResultHash());
                }
            });
        }
    }
}
