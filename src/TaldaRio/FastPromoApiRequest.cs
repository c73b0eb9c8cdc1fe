/*
 * Opens a promo by its uid through a POST to a path built from the game settings Id; unlike the
 * daily bonus calls, it keys on Id rather than the game name. When the error string is valid, the
 * result message goes to onError. Otherwise the result hash is wrapped as a FastPromoResponse for
 * onSuccess.
 */
using TaldaRio.REST;
using TaldaRio.Settings;
using System;

namespace TaldaRio
{
    public static class FastPromoApiRequest
    {
        public static void OpenPromo(string promoUid, Action<FastPromoResponse> onSuccess, Action<string> onError)
        {
            var uri = String.Format("/game/{0}/promo/{1}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.Id, promoUid);
            REST.RESTClient.Post(uri, null, null, null, response =>
            {
                if (StringUtils.IsValid(response.GetError()))
                {
                    onError(response.Result.Message);
                }
                else
                {
                    onSuccess(FastPromoResponse.CreateOrNull(response.GetResultHash()));
                }
            });
        }
    }
}
