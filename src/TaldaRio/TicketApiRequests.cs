/*
 * Requests equipment-type data filtered by the given ticket id and hands the result array to
 * onSuccess, or the error message to onError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.REST;


namespace TaldaRio
{
    public static class TicketApiRequests
    {
        public static void GetTickets(string ticketId, Action<ArrayList> onSuccess, Action<string> onError)
        {
            string api = string.Format("/game/{0}/{1}/equipmentType", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            var extraParams = new Dictionary<string, object>
            {
                {"equipmentTypes", ticketId}
            };
            RESTClient.Get(api, extraParams, null,
                delegate(RESTClientResponse response)
                {
                    if (response.GetError().IsValid())
                    {
                        onError(response.Result.Message);
                        return;
                    }
                    onSuccess(response.GetResultArray());
                });
        }
    }
}
