/*
 * Requests the current user's game list from "/user/game" with optional paging arguments, and
 * passes the response to the legacy success and error callbacks.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio
{
    public class MatchApiRequests
    {
        public MatchApiRequests()
        {
        }

        public static void GetListOfMatches(Action<string> onSuccess, Action<string> onError, int start = 0, int max = -1)
        {
            Dictionary<string, object> nvpArgs = new Dictionary<string, object>();
            // start is sent under the name "page", and only when positive, so the default 0 sends
            // no paging; max is likewise sent only when positive.
            if (start > 0)
            {
                nvpArgs.Add("page", start.ToString());
            }

            if (max > 0)
            {
                nvpArgs.Add("max", max.ToString());
            }

            REST.RESTClient.Get("/user/game", nvpArgs, null, delegate(REST.RESTClientResponse response)
            {
                REST.RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }
    }
}
