/*
 * Builds the guest login URL from project settings, locale and device id, fetches it over HTTP and
 * reports the result to a listener. RequestCredentials stores the listener and the optional
 * previous token in fields, then Authenticate reads them. Each reply leads to one listener call:
 * an HTTP failure or a parse error goes to OnAuthenticationError, and parsed credentials go to
 * OnSuccessfulAuthentication.
 */
namespace TaldaRio.Connection
{
    using System.Collections.Generic;
    using TaldaRio.Extensions;
    using PriroVio;
    using UnityEngine;

    public class GuestServerAuthentication : IGuestServerAuthentication
    {
        private IServerAuthenticationListener listener;
        /// <summary>
        /// Sent as the token query parameter only when StringUtils.IsValid accepts it; otherwise
        /// the query carries just locale and idDevice.
        /// </summary>
        private string previousToken;

        public void RequestCredentials(string previousToken, IServerAuthenticationListener listener)
        {
            this.listener = listener;
            this.previousToken = previousToken;
            Authenticate();
        }

        /// <summary>
        /// Calls the login web service.
        /// </summary>
        /// <remarks>
        /// The results are parsed and then calls different methods in the listener
        ///	according to the result
        /// </remarks>
        private void Authenticate()
        {
            var url = string.Format("{0}/api/platform/{1}/{2}", ProjectSettings.GetGameHost(), ProjectSettings.GetGameName(), ProjectSettings.GetPlatformLabel());

            var urlParams = new Dictionary<string, object>();
            urlParams.Add("locale", Locales.Instance.LocaleCultureCode);
            urlParams.Add("idDevice", DeviceIdentification.Instance.GetTalsaVikDeviceId());

            if (StringUtils.IsValid(previousToken))
            {
                urlParams.Add("token", previousToken);
            }

            // Query parameters are added before the extra parameters. For example,
            // host/api/platform/game/label gets locale, idDevice and possibly token, then whatever
            // ExtraParams.AddToUrl appends.
            url = MiscExt.BuildURL(url, urlParams);
            url = BaseAuthentication.ExtraParams.AddToUrl(url);

            BaseAuthentication.LogSecret(CommonLogCategories.TalsavikAuth, "Login credentials", url);

            HTTPClient.GetStatic(url, response =>
            {
                if (response.HasError)
                {
                    listener.OnAuthenticationError(
                        TalsavikCredentials.Error.HTTPError(response.Error));
                }
                else
                {
                    // Parse yields either an error or credentials. Match runs the first lambda for
                    // an error, so a well-formed HTTP reply can still end in
                    // OnAuthenticationError.
                    TalsavikCredentials.Parse(response.GetResultHash()).Match(
                        error =>
                        {
                            listener.OnAuthenticationError(error);
                        },
                        credentials =>
                        {
                            listener.OnSuccessfulAuthentication(credentials);
                        });
                }
            }, 30f);
        }
    }
}
