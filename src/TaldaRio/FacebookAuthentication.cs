/*
 * Static helpers that bring the Facebook SDK to a usable state and talk to the game server about
 * the Facebook account. WithInitializedSDK and WithLoggedInAccount chain SDK initialization, login
 * and token checks through callbacks. ValidateTokenResult and TryRefreshToken allow one refresh
 * for a token near expiry. The private RequestCredentials overload sends the token to the server
 * and retries once after an HTTP error, and the public credential and merge methods all go through
 * it. CheckInstalled asks the server how the Facebook account relates to existing users and maps
 * the answer onto MergeAction.
 */
using System;
using System.Collections.Generic;

using Facebook.Unity ;

using TaldaRio.FacebookSDK ;
using TaldaRio.Extensions ;

namespace TaldaRio
{
	public static class FacebookAuthentication
	{
        public static bool IsFacebookReady()
        {
            return FacebookController.IsInitialized && FacebookController.IsLoggedIn;
        }

		/// <summary>
		/// Logs out only when the SDK is both initialized and logged in; otherwise nothing happens.
		/// </summary>
		public static void DestroyToken()
		{
            if (IsFacebookReady())
            {
                PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.Instance.FBController.Logout();
            }
		}

        /// <summary>
        /// Reports true at once when the SDK is already initialized; otherwise the result is known
        /// only in Init's callback, which logs and reports false if the SDK is still not
        /// initialized.
        /// </summary>
        public static void WithInitializedSDK(System.Action<bool> callback)
        {
            if (FacebookController.IsInitialized)
            {
                callback(true);
            }
            else
            {
                PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Initializing facebook"));
                PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.Instance.FBController.Init( () => {
                    if (FacebookController.IsInitialized)
                    {
                        callback(true);
                    }
                    else
                    {
                        PSLog.E(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Error initializing the facebook SDK"));
                        callback(false);
                    }
                },
                PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.Instance.FacebookAppId,
                null);
            }
        }


		/// <summary>
		/// Cancellation wins over everything else, and a token with more than five minutes left
		/// succeeds. A near-expiry token from a login result gets one refresh, whose result is
		/// validated here again. Because that result is an IAccessTokenRefreshResult, a token still
		/// near expiry then ends in a platform error instead of another refresh. No token at all is
		/// also a platform error.
		/// </summary>
		private static void ValidateTokenResult(AccessToken newToken, IResult fbresult, System.Action<AccessToken> onSuccess, System.Action<TalsavikCredentials.Error> onError)
		{
			PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Validating facebook token result."));

			if (fbresult.Cancelled)
			{
				onError (TalsavikCredentials.Error.Cancelled ("Login cancelled"));
			}
			else if (newToken != null)
			{
                PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Token expiration time: {0}", newToken.ExpirationTime));

                if ( newToken.ExpirationTime > DateTime.UtcNow + 5.Minutes() )
                {
                    onSuccess .Invoke(newToken);
                }
                else if ( ! ( fbresult is IAccessTokenRefreshResult ) )
                {
                    TryRefreshToken(onSuccess, onError);
                }
                else
                {
                    onError(TalsavikCredentials.Error.PlatformError(fbresult.Error));
                }
			}
			else
			{
				onError (TalsavikCredentials.Error.PlatformError(fbresult.Error));
			}
		}


        private static void TryRefreshToken(System.Action<AccessToken> onSuccess, System.Action<TalsavikCredentials.Error> onError)
        {
            PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Refreshing the facebook token"));

			FBWrapper.RefreshCurrentAccessToken((IAccessTokenRefreshResult fbresult) => {
				// The refresh result's token and the result itself go back to ValidateTokenResult,
				// which is what limits the loop to one refresh.
				ValidateTokenResult( fbresult.AccessToken, fbresult, onSuccess, onError);
            } );
        }

        private static void RefreshFacebookToken(AccessToken token)
        {
            PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.Instance.Connection.RefreshFacebookToken(token);
        }


		/// <summary>
		/// Every logged-in path calls onSuccess with the SDK's current token, even when no valid
		/// token or app info could be got; those failures are only logged. onError is reached only
		/// on failed initialization or through login validation.
		/// </summary>
		public static void WithLoggedInAccount(System.Action<AccessToken> onSuccess, System.Action<TalsavikCredentials.Error> onError)
		{
            WithInitializedSDK(delegate(bool ok){
                if (!ok)
                {
                    onError(TalsavikCredentials.Error.PlatformError("Error initializing the facebook SDK"));
                }
                else if (FacebookController.IsLoggedIn)
                {
                    WithValidAccessToken(delegate(bool tokenOk){
                        if (tokenOk)
                        {
                            PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.Instance.FBController.RequestFacebookAppInfo((bool infoOk)=>{
                                if (!infoOk)
                                {
                                    PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Couldn't get app info. Some functionality won't be working as expected."));
                                }
                                else
                                {
                                    // The connection's token is refreshed only when app info
                                    // arrived; onSuccess below runs either way.
                                    RefreshFacebookToken(AccessToken.CurrentAccessToken);
                                }
                                onSuccess(AccessToken.CurrentAccessToken);
                            });
                        }
                        else
                        {
                            PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Couldn't get a valid access token."));
                            PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Couldn't get app info. Some functionality won't be working as expected."));
                            onSuccess(AccessToken.CurrentAccessToken);
                        }
                    });
                }
                else
                {
                    PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Logging into facebook"));
                    // Login uses the permissions from project settings, and a validated token is
                    // pushed to the connection before onSuccess.
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.Login( BaseSettings<ProjectSettings>.GetInstance().FacebookSettings.LoginPermissions, true, delegate(ILoginResult fbresult) {
                        ValidateTokenResult( fbresult.AccessToken, fbresult,
                            (AccessToken token)=>{
                                RefreshFacebookToken(token);
                                onSuccess.SafeInvoke(token);
                            },
                            onError
                        );
                    } );
                }
            });
		}

        /// <summary>
        /// Only the token string's presence is checked here. An empty string triggers a refresh
        /// whose validation decides the result, while a non-empty one counts as valid without any
        /// look at its expiry.
        /// </summary>
        private static void WithValidAccessToken(System.Action<bool> Callback)
        {
            if (string.IsNullOrEmpty(FacebookController.TokenString))
            {
                TryRefreshToken(
                    (AccessToken token)=>{ Callback(true); },
                    (TalsavikCredentials.Error error)=>{ Callback(false); }
                );
            }
            else
            {
                Callback(true);
            }
        }


        /// <summary>
        /// Without a talsavikToken the server request carries no talsavikToken parameter;
        /// MatchFacebookAccount below differs only by sending one.
        /// </summary>
        public static void RequestCredentials(AccessToken token, System.Action<TalsavikCredentials> onSuccess, System.Action<TalsavikCredentials.Error> onError)
        {
            RequestCredentials(token, null, onSuccess, onError);
        }

        public static void MatchFacebookAccount(AccessToken token, string talsavikToken, System.Action<TalsavikCredentials> onSuccess, System.Action<TalsavikCredentials.Error> onError)
        {
            RequestCredentials(token, talsavikToken, onSuccess, onError);
        }


        /// <summary>
        /// The URL carries appId directly, and the other values are appended by BuildURL. Unlike
        /// FacebookServerAuthentication, any guest id that has a value is sent, including zero or
        /// negative ones.
        /// </summary>
        [Obsolete("Use FacebookServerAuthentication class instead")]
        private static void RequestCredentials(AccessToken token, string talsavikToken,
                                System.Action<TalsavikCredentials> onSuccess,
                                System.Action<TalsavikCredentials.Error> onError,
                                long? idUserGuest = null, bool isRetry = false)
		{
			string gamehost = PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.Instance.GameHost;
			// Uses this class's GetExpirationDate, which adds a year, so the value in the path
			// differs from what FaceebookAccessTokenWrapper computes for the same token.
			long expiration = GetExpirationDate(token);

			PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Token expiration date: {0}", expiration));

			string url = string.Format ("{0}/facebook/game/token/{1}/{2}/?appId={3}", gamehost, token.TokenString, expiration, FacebookController.AppId);
            url = BaseAuthentication.ExtraParams.AddToUrl(url);


            var parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(talsavikToken))
            {
                parameters.Add("talsavikToken", talsavikToken);
            }

            if (idUserGuest.HasValue)
            {
                parameters.Add("idUserGuest", idUserGuest.Value.ToString());
            }

            if ( DeviceIdentification.TalsaVikDeviceId.IsValid() )
            {
                parameters.Add("idDevice", DeviceIdentification.TalsaVikDeviceId);
            }

            url = url.BuildURL(parameters, false);

            BaseAuthentication.LogSecret(CommonLogCategories.FacebookAuth, "Credentials", url);

            PersistentSingleton<HTTPClient,ReuseGameObject>.GetInstance()
                .Get(url, delegate(HTTPClient.ResponseData response)
                {
                    // An HTTP error leads to a token refresh and one full retry with the same
                    // parameters. An HTTP error on the retry is reported through onError.
                    if (response.HasError && isRetry)
                    {
                        onError(TalsavikCredentials.Error.HTTPError(response.Error));
                    }
                    else if (response.HasError)
                    {
                        TryRefreshToken(delegate(AccessToken newToken){
                            RequestCredentials(newToken, talsavikToken, onSuccess, onError, idUserGuest, true);
                        },
                        delegate(TalsavikCredentials.Error credentialsError){
                            // A failed refresh ends the attempt with its own error and no further
                            // request.
                            onError(credentialsError);
                        }
                        );
                    }
                    else
                    {
                        TalsavikCredentials.Parse(response.GetResultHash()).Match (onError,onSuccess);
                    }
                } ,
                30.0f
            );
		}

        public static long GetExpirationDate(AccessToken token)
		{
			DateTime expirationTime = token.ExpirationTime;

            // A year-9999 expiration becomes long.MaxValue; any other is moved one year later
            // before conversion, so a token expiring in 60 days is sent as expiring in a year and
            // 60 days.
            return expirationTime.Year != 9999 ? expirationTime.AddYears(1).GetStraightOuttaComptom() : long.MaxValue;
		}

        public static void CheckInstalled(System.Action<MergeAction> OnSuccess, System.Action<string> OnError)
        {
            string url = string.Format("{0}/api/platform/check/installed/{1}/facebook", ProjectSettings.GetGameHost(), ProjectSettings.GetGameName());

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Uses the Facebook token currently stored in TalsavikConnection, not the SDK
            // controller's token.
            parameters.Add("token", TalsavikConnection.CurrentFacebookToken.Token);

            url = url.BuildURL(parameters, false);

            HTTPClient.GetStatic(url,
                (HTTPClient.ResponseData response) =>
                {
                    if (response.HasError)
                    {
                        OnError(response.Error);
                        return;
                    }
                    try
                    {
                        // Both parsing and the caller's OnSuccess run inside the try, so an
                        // exception thrown by OnSuccess also reaches OnError as its message.
                        var action = ParseMergeAction(response);
                        OnSuccess(action);
                    }
                    catch (Exception exception)
                    {
                        OnError(exception.Message);
                    }
                },
                30.0f
            );
        }

        private static MergeAction ParseMergeAction(HTTPClient.ResponseData response)
        {
            var result = response.GetResultHash();
            var serverResult = result.GetString("result");
            // A missing or unknown result string matches no case and falls through to
            // UnrecognizedServerResponse, which CheckInstalled turns into an OnError call.
            switch (serverResult)
            {
                case "NOTHING_TO_MERGE":
                case "IS_MERGED":
                    return MergeAction.NOTHING_TO_DO;

                case "NEW_USER":
                case "EXIST_USER":
                    return MergeAction.SHOULD_MERGE;

                case "EXIST_USER_VIDEOGAME":
                    return MergeAction.SHOULD_ASK;

            }
            throw new UnrecognizedServerResponse(serverResult);
        }

        public static void MergeGuestAccount(string talsavikToken, long idGuestUser,
            System.Action<TalsavikCredentials> OnSuccess,
            System.Action<TalsavikCredentials.Error> OnError)
        {
            // Uses the SDK controller's current token; the guest id is always sent because the
            // long converts to a non-null idUserGuest.
            RequestCredentials(FacebookController.AccessToken, talsavikToken, OnSuccess, OnError, idGuestUser);
        }

        public enum MergeAction
        {
            SHOULD_MERGE,
            SHOULD_ASK,
            NOTHING_TO_DO
        }

        public class UnrecognizedServerResponse : Exception
        {
            /// <summary>
            /// A null response text appears as NULL in the message.
            /// </summary>
            public UnrecognizedServerResponse(string response) : base("Unrecognized server response: " + (response ?? "NULL"))
            {
            }
        }
    }
}
