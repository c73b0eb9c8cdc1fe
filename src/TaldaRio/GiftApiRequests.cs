/*
 * Fetches the gift list and collects a gift for the game and platform named in ProjectSettings,
 * both built into the path. Each callback checks the response error first and, if there is one,
 * passes response.Result.Message to onError. Otherwise it converts the result: a result array
 * becomes GiftModel objects for GetGifts, and the result hash is returned for PostCollectGift.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.REST;

namespace TaldaRio
{
    public static class GiftApiRequests
    {
        public static void GetGifts(Action<List<GiftModel>> onSuccess, Action<string> onError)
        {
            var url = string.Format("/game/gift/{0}/{1}/list/", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            RESTClient.Get(url, null, null, (response) =>
            {
                if (StringUtils.IsValid(response.GetError()))
                {
                    onError(response.Result.Message);
                    return;
                }

                ArrayList resultArray = response.GetResultArray();
                onSuccess(GiftModel.CreateFromArray(resultArray));
            });
        }

        /// <summary>
        /// idGift goes in the POST body as a string under "idGift".
        /// </summary>
        public static void PostCollectGift(int idGift, Action<Hashtable> onSuccess, Action<string> onError)
        {
            var url = string.Format("/game/gift/{0}/{1}/collect/", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            var data = new Dictionary<string, object> { { "idGift", idGift.ToString() } };

            RESTClient.Post(url, data, null, null, (response) =>
            {
                if (StringUtils.IsValid(response.GetError()))
                {
                    onError(response.Result.Message);
                    return;
                }

                onSuccess(response.GetResultHash());
            });
        }
    }
}
