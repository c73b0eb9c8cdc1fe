/*
 * Sends the daily bonus GET and POST calls to one shared path built from the game name and the
 * platform label. Both calls treat a response whose error string StringUtils.IsValid accepts as a
 * failure. In that case they pass the result message, not the error string itself, to onError.
 * Otherwise the result hash goes to onSuccess.
 */
using TaldaRio.Settings;
using TaldaRio.REST;

using System;
using System.Collections;

namespace TaldaRio
{
    public static class DailyBonusApiRequests
    {
        public static void GetDailyBonusStatus(Action<Hashtable> onSuccess, Action<string> onError)
        {
            string uri = String.Format("/game/dailybonus/{0}/{1}/", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            REST.RESTClient.Get(uri, null, null, response =>
            {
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

        public static void PostDailyBonusCollect(Action<Hashtable> onSuccess, Action<string> onError)
        {
            // Uses the same URI as GetDailyBonusStatus, sent as a POST with every optional
            // argument left null.
            string uri = String.Format("/game/dailybonus/{0}/{1}/", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            REST.RESTClient.Post(uri, null, null, null, response =>
            {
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
