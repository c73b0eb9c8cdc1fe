/*
 * Asks the game host for the status of a platform token: it builds a status URL for the game and
 * environment with the token (null becomes empty) and the device id as extra parameters, logs it
 * through LogSecret, and sends a GET. An HTTP failure goes to OnError as an HTTPError. Otherwise
 * the body is parsed by TalsavikCredentials.Parse, and a server error code or failed field
 * validation also ends in OnError, while valid credentials reach OnSuccess.
 */
using System;
using System.Collections.Generic;


using TaldaRio.Extensions;

using static TaldaRio.BaseAuthentication;

namespace TaldaRio.Connection
{
    public class TalsavikTokenStatusChecker : ITokenStatusChecker
    {
        public void TokenStatus(string token, Action<TalsavikCredentials> OnSuccess, Action<TalsavikCredentials.Error> OnError)
        {
            var dataUrl = $"{ProjectSettings.GetGameHost()}/api/platform/status/{ExtraParams.GameName}/{ExtraParams.Environment}";

            var extra = new Dictionary<string, System.Object> {
                { "talsavikToken", token??string.Empty },
                { "idDevice", DeviceIdentification.TalsaVikDeviceId },
            };

            dataUrl = ExtraParams.AddToUrl(dataUrl).BuildURL(extra);

            LogSecret(CommonLogCategories.Auth, "Talsavik token status credentials", dataUrl);

            HTTPClient.GetStatic(dataUrl, (response) =>
            {
                if (response.HasError)
                {
                    OnError.Invoke(TalsavikCredentials.Error.HTTPError(response.Error));
                }
                else
                {
                    TalsavikCredentials.Parse(response.GetResultHash())
                        .Match(OnError, OnSuccess);
                }
            });
        }
    }
}
