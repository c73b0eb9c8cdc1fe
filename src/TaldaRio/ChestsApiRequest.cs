/*
 * Wraps two chest endpoints of the REST service: listing the player's chest-type equipment and
 * opening a list of chests. Each method builds a path from the configured game name and platform
 * label, sends the request, and calls exactly one callback. When the response carries an error,
 * onError gets the result message; otherwise onSuccess gets the result as an array.
 */
using TaldaRio.REST;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio
{
    public static class ChestsApiRequest
    {
        public static void GetChests(System.Action<ArrayList> onSuccess, System.Action<string> onError)
        {
            // The path is scoped to game and platform, and the equipmentTypes parameter narrows
            // the listing to chests.
            string baseURL = string.Format("/game/{0}/{1}/equipmentType", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());

            Dictionary<string, object> parameters = new Dictionary<string, object> {
                { "equipmentTypes", "chest"}
            };

            RESTClient.Get(baseURL, parameters, null, delegate (RESTClientResponse response) {
                if (StringUtils.IsValid(response.GetError()))
                {
                    onError(response.Result.Message);
                }
                else
                {
                    onSuccess(response.GetResultArray());
                }
            });
        }

        public static void PostOpenChest(List<string> chestsToOpen, System.Action<ArrayList> onSuccess, System.Action<string> onError)
        {
            // All chest IDs go in one list under "chests", so a single request can open several
            // chests.
            string baseURL = string.Format("/game/chest/{0}/{1}/open", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());

            Dictionary<string, object> parameters = new Dictionary<string, object> {
                { "chests", chestsToOpen}
            };

            RESTClient.Post(baseURL, parameters, null, null, delegate (RESTClientResponse response) {
                if (StringUtils.IsValid(response.GetError()))
                {
                    onError(response.Result.Message);
                }
                else
                {
                    onSuccess(response.GetResultArray());
                }
            });
        }
    }
}
