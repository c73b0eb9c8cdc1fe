/*
 * Exchanges a Facebook access token for server credentials over HTTP, retrying with a refreshed
 * token after an HTTP error. RequestCredentials stores the token, the optional talsavikToken and
 * guest id, the listener and a try counter in fields, then Authenticate builds the request URL and
 * issues a GET. An HTTP error goes through TryRefreshToken, which asks the SDK for a new token
 * and, via OnTokenRefreshComplete, calls Authenticate again. A good response is parsed and matched
 * onto the listener. Because all of this lives in instance fields, a second RequestCredentials
 * before the first finishes replaces the state that the first one's callbacks read.
 */
using System.Collections.Generic;
using Facebook.Unity;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using UnityEngine;

namespace TaldaRio.Connection
{
    public class FacebookServerAuthentication : IFacebookServerAuthentication
    {
        private const int MAX_RETRIES = 2;
        private IServerAuthenticationListener listener;
        private IFacebookAccessToken facebookToken;
        private string talsavikToken;
        private long idUserGuest;
        private int currentTry;

        public void RequestCredentials(IFacebookAccessToken facebookToken, string talsavikToken, IServerAuthenticationListener listener)
        {
            // Passes -1 as the guest id, which Authenticate leaves out because only positive ids
            // are sent.
            RequestCredentials(facebookToken, talsavikToken, -1, listener);
        }

        public void RequestCredentials(IFacebookAccessToken facebookToken, string talsavikToken, long idUserGuest, IServerAuthenticationListener listener)
        {
            this.facebookToken = facebookToken;
            this.talsavikToken = talsavikToken;
            this.idUserGuest = idUserGuest;
            this.listener = listener;

            // Resetting the counter gives every request the full budget; the first attempt counts
            // as try 1.
            currentTry = 1;

            Authenticate();
        }

        private void Authenticate()
        {
            // The token and its expiration value go in the path; appId and the optional values go
            // in the query added below.
            string url = string.Format("{0}/facebook/game/token/{1}/{2}/", ProjectSettings.GetGameHost(), facebookToken.Token, facebookToken.ExpirationDate);
            url = BaseAuthentication.ExtraParams.AddToUrl(url);

            Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    {"appId", ProjectSettings.GetFacebookAppId()}
                };

            if (!string.IsNullOrEmpty(talsavikToken))
            {
                parameters.Add("talsavikToken", talsavikToken);
            }

            if (idUserGuest > 0)
            {
                parameters.Add("idUserGuest", idUserGuest.ToString());
            }

            if (DeviceIdentification.TalsaVikDeviceId.IsValid())
            {
                parameters.Add("idDevice", DeviceIdentification.TalsaVikDeviceId);
            }

            url = url.BuildURL(parameters, false);

            BaseAuthentication.LogSecret(CommonLogCategories.FacebookAuth, "Credentials", url);

            HTTPClient.GetStatic(url,
                (HTTPClient.ResponseData response) =>
                {
                    if (response.HasError)
                    {
                        try
                        {
                            TryRefreshToken();
                        }
                        catch (MaxAuthenticationTriesLimitError e)
                        {
                            listener.OnAuthenticationError(TalsavikCredentials.Error.PlatformError(string.Format("Maximum authentication retries limit exceeded: {0}",
                                                           e.Retries)));
                        }
                    }
                    else
                    {
                        // Parse yields either an error or credentials; Match sends the first to
                        // OnAuthenticationError and the second to OnSuccessfulAuthentication.
                        TalsavikCredentials.Parse(response.GetResultHash()).Match(listener.OnAuthenticationError,
                                                                                   listener.OnSuccessfulAuthentication);
                    }
                },
                30.0f
            );
        }

        private void TryRefreshToken()
        {
            // With MAX_RETRIES at 2, the first HTTP error moves the count from 1 to 2 and
            // refreshes; a second error moves it to 3, which throws. That caps each
            // RequestCredentials call at two HTTP requests, and the exception's Retries is 3.
            ++currentTry;
            if (currentTry > MAX_RETRIES)
                throw new MaxAuthenticationTriesLimitError(currentTry);

            FBWrapper.RefreshCurrentAccessToken(OnTokenRefreshComplete);
        }

        private void OnTokenRefreshComplete(IAccessTokenRefreshResult result)
        {
            try
            {
                var validator = new FacebookTokenValidator();
                // The refreshed token replaces the stored one so the repeated Authenticate sends
                // it; a validation failure reports its InnerError instead of retrying.
                facebookToken = validator.ValidateTokenRefreshResult(result);
                Authenticate();
            }
            catch (TokenResultValidationError e)
            {
                listener.OnAuthenticationError(e.InnerError);
            }
            catch (ResultIsNotTokenRefreshResult)
            {
                // Runs outside the try in Authenticate's callback, so a limit error raised here
                // is reported to the listener by this method.
                try
                {
                    TryRefreshToken();
                }
                catch (MaxAuthenticationTriesLimitError e)
                {
                    listener.OnAuthenticationError(TalsavikCredentials.Error.PlatformError(string.Format("Maximum authentication retries limit exceeded: {0}",
                                                   e.Retries)));
                }
            }
        }
    }
}
