/*
 * Fetches the button preferences over REST and reports either the result hash or an error message
 * through the two callbacks. The path is built from the game name in project settings and the
 * current platform label.
 */
using System;
using TaldaRio.REST;
using System.Collections;

namespace TaldaRio
{
    public static class ButtonsPreferencesApiRequests
    {
        public static void GetPreferences(Action<Hashtable> onSuccess, Action<string> onError)
        {
            // Gives a path of the form "/gameui/{game}/{platform}/preferences", with both segments
            // read at call time.
            var url = string.Format("/gameui/{0}/{1}/preferences", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());

            RESTClient.Get(url, null, null, (response) =>
            {
                // The error is checked first; on failure only onError runs, with the result
                // message, and onSuccess is skipped.
                if (response.GetError().IsValid())
                {
                    onError(response.Result.Message);
                    return;
                }
                onSuccess(response.GetResultHash());
            });
        }
    }
}
