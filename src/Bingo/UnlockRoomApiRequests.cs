/*
 * Builds and sends the POST request that unlocks a bingo room. It then routes the REST response to
 * one of two callbacks: the error message when the response carries a valid error, otherwise the
 * result hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.REST;

namespace Bingo
{
    public class UnlockRoomApiRequests
    {
        public static void PostUnlockBingoRoom(string roomName, BingoRoom.UnlockTypeDefEnum unlockType, int amount, Action<Hashtable> onSuccess, Action<string> onError)
        {
            // The path holds the game settings Id and then the room name. For example, Id 7 and
            // room "gold" give "/bingo/7/unlockroom/gold/".
            var generatedPath = String.Format("/bingo/{0}/unlockroom/{1}/", BaseSettings<ProjectSettings>.GetInstance().GameSettings.Id, roomName);

            Dictionary<string, object> body = new Dictionary<string, object>
                {
                    { "unlockType", unlockType.ToSafeString() }
                };

            // Amount is sent only when it is positive; zero or a negative amount leaves the key
            // out of the body.
            if (amount > 0)
            {
                body.Add("amount", amount.ToSafeString());
            }

            RESTClient.Post(
                generatedPath,
                body, null, null,
                response =>
                {
                    // The branches are exclusive, so each response runs exactly one of the two
                    // callbacks.
                    if (response.GetError().IsValid())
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
