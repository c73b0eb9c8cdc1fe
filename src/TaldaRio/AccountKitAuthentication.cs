/*
 * Runs a login through a native bridge and exchanges the resulting auth code with the game server
 * for credentials. Login initializes the bridge the first time it is called, records the outcome
 * in initOk, and then calls itself again. After a failed init, every later Login reports a
 * platform error at once. RequestCredentials posts the code together with the shared ExtraParams
 * fields and, on success, stores the returned token in PlayerPrefs. Status reads that stored token
 * back to check it, so it depends on an earlier successful RequestCredentials, and ClearToken
 * empties it.
 */
using System;
using UnityEngine;
using TaldaRio.Connection;
using TaldaRio.Extensions;
using TaldaRio.AccountKit;

namespace TaldaRio
{
    public static class AccountKitAuthentication
    {
        private static readonly CommonLogCategories LOG_CATEGORY
            = CommonLogCategories.AccountKitAuth;

        private static readonly NativeBridge bridge
            = NativeBridgeUtil.Create();

        private const string CACHED_TOKEN_KEY = "com.talsavik.accountkit.cachedTalsavikToken";
        private const string COULD_NOT_INITIALIZE_SDK = "Could not initialize the account kit bridge";
        private const string LOADING_POPUP_TAG = "AccountKitLogin";

        /// <summary>
        /// Three states: null means Init has not reported yet, while true or false is the result of
        /// the first Init. Nothing in this class resets it.
        /// </summary>
        private static bool? initOk = null;

        /// <summary>
        /// Backed by PlayerPrefs, so the token survives restarts; a missing key reads as an empty
        /// string.
        /// </summary>
        private static string cachedTalsavikToken {
            get { return PlayerPrefs.GetString(CACHED_TOKEN_KEY, string.Empty); }
            set { PlayerPrefs.SetString(CACHED_TOKEN_KEY, value); }
        }

        /// <summary>
        /// Calls Init only when no result is recorded yet, and otherwise runs the callback at once.
        /// The callback runs after initOk is set, which Login relies on when it calls itself again.
        /// </summary>
        private static void InitBridge(Action callback) {
            if (!initOk.HasValue) {
                bridge.Init(ok => {
                    initOk = ok;
                    callback();
                });
            } else {
                callback();
            }
        }

        public static void ClearToken() {
            cachedTalsavikToken = string.Empty;
        }

        public static void Login(
            LoginType loginType,
            string initialValue,
            System.Action<string> onLogin,
            System.Action<TalsavikCredentials.Error> onLoginError
        ) {
            if (!initOk.HasValue) {
                // On this second pass initOk has a value, so the call falls through to one of the
                // checks below.
                InitBridge(() => Login(loginType, initialValue, onLogin, onLoginError));
                return;
            }

            if (!initOk.Value) {
                onLoginError(TalsavikCredentials.Error.PlatformError(COULD_NOT_INITIALIZE_SDK));
                return;
            }

            var scene = GameController.GetCurrentScene();
            scene.Map(it => it.ShowLoading("PopupLoading.connecting", LOADING_POPUP_TAG, null, null, null, true)); // Show a loading popup while the user logs in.

            bridge.Login(loginType, initialValue, new LoginCallbackAdapter(
                authCode => {
                	// On success the caller's callback runs before the popup closes; the error and
                	// cancel branches close the popup first.
                	BaseAuthentication.LogSecret(LOG_CATEGORY, "LoginSuccessful", authCode);
                    onLogin(authCode);
                    scene.Map(it => it.CloseLoading(LOADING_POPUP_TAG));
                },
                error => {
                    PSLog.E(LOG_CATEGORY, true).Invoke(PSLog.Format("Login error: {0}", error));
                    scene.Map(it => it.CloseLoading(LOADING_POPUP_TAG));
                    onLoginError(TalsavikCredentials.Error.PlatformError(error));
                },
                () => {
                    PSLog.W(LOG_CATEGORY, true).Invoke(PSLog.Format("Login cancelled by the user"));
                    scene.Map(it => it.CloseLoading(LOADING_POPUP_TAG));
                    // Cancellation goes through the same error callback and is told apart by the
                    // Cancelled error kind.
                    onLoginError(TalsavikCredentials.Error.Cancelled("Login cancelled"));
                }
            ));
        }

        public static void Status(System.Action<TalsavikCredentials> onSuccess, System.Action<TalsavikCredentials.Error> onError) {
	        var token = cachedTalsavikToken;

	        // Without a saved token no request is made, and the caller gets a platform error
	        // instead.
	        if (string.IsNullOrEmpty(token)) {
	            onError(TalsavikCredentials.Error.PlatformError("No talsavikToken available"));
	            return;
	        }

            new TalsavikTokenStatusChecker()
                .TokenStatus(token, onSuccess, onError);
        }

        public static void RequestCredentials(string authCode, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            // Passing null for username and gender keeps both fields out of the form.
            RequestCredentials(authCode, null, null, onSuccess, onError);
        }
        
        public static void RequestCredentials(string authCode, string username, String gender, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
        	var gameHost = GameController.Instance.GameHost;

            // For example, host H, game name g and environment e give
            // H/api/accountkit/login/code/g/e.
            var url = string.Format(
                "{0}/api/accountkit/login/code/{1}/{2}",
                gameHost, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Environment
            );

            var formData = new System.Collections.Generic.Dictionary<string, object>()
            {
                { "code", authCode },
                { "appId", ProjectSettings.GetFacebookAppId() },
                { "locale", Locales.Instance.LocaleCode }
            };

            // ExtraParams entries overwrite keys that are already present, so the locale taken
            // from LocaleCode above is replaced by LocaleCultureCode from ExtraParams.Locale.
            formData = BaseAuthentication.ExtraParams.AddToFormData(formData);

            // Dictionary.Add throws on a duplicate key, but neither of these keys is among the
            // ExtraParams fields, so the adds don't collide.
            if (username != null) formData.Add("username", username);
            if (gender != null) formData.Add("gender", gender);

            HTTPClient.Instance.SendForm(url, formData, null, response =>
            {
                if ( response.HasError )
                {
                    PSLog.E( LOG_CATEGORY, true ).Invoke( PSLog.Format( "TalsaVik credentials error response: {0}", response.DisplayError ) );
                    onError( TalsavikCredentials.Error.HTTPError( response.Error ) );
                }
                else
                {
                    BaseAuthentication.LogSecret( LOG_CATEGORY, "Talsavik credentials", response.GetResultString() );
                    TalsavikCredentials.Parse( response.GetResultHash() ).Match( onError, credentials =>
                    {
                        // The token is cached before onSuccess runs, so a Status call made from
                        // the callback already sees it. Parse failures go straight to onError and
                        // leave the cache unchanged.
                        cachedTalsavikToken = credentials.TalsavikToken;
                        onSuccess( credentials );
                    } );
                }
            }, 60f);
        }
    }
}
