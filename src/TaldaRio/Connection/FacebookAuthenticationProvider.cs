/*
 * Authenticates through the Facebook SDK and hands the resulting token to an
 * IAuthenticationListener. Login walks a fixed chain: reuse the cached token if it is still valid,
 * otherwise make sure the SDK controller is initialized, then logged in, then holding an access
 * token, refreshing it when absent. Each missing step is started asynchronously, and its callback
 * resumes the chain at the next step. Each path reports through OnSuccessfulAuthentication or
 * OnAuthenticationError on the listener stored by the latest Login. The cached token is static, so
 * all instances share it, and Logout clears it.
 */
using Facebook.Unity;
using TaldaRio.FacebookSDK;

namespace TaldaRio.Connection
{
    public class FacebookAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// Static, so a token cached by one provider is reused by every other instance until Logout
        /// sets it back to null.
        /// </summary>
        private static IFacebookAccessToken currentToken;
        private IAuthenticationListener listener;

        public void Login(IAuthenticationListener listener)
        {
            // Stored first because every asynchronous callback below reads this field; calling
            // Login again before earlier callbacks arrive sends their results to the new listener.
            this.listener = listener;

            if (currentToken != null)
            {
                ValidateCurrentToken();
            }
            else
            {
                GetNewToken();
            }
        }

        private void ValidateCurrentToken()
        {
            // IsValid rejects tokens with five minutes or less left, so a cached token about to
            // expire is replaced rather than handed out.
            if (currentToken.IsValid())
            {
                listener.OnSuccessfulAuthentication(this, currentToken);
            }
            else
            {
                GetNewToken();
            }
        }

        private void GetNewToken()
        {
            if (FacebookController.IsInitialized)
            {
                GetNewTokenFromInitializedController();
            }
            else
            {
                InitializeController();
            }
        }

        private void GetNewTokenFromInitializedController()
        {
            if (FacebookController.IsLoggedIn)
            {
                GetNewTokenFromLoggedInController();
            }
            else
            {
                LoginController();
            }
        }

        private void GetNewTokenFromLoggedInController()
        {
            if (FacebookController.AccessToken == null)
            {
                // The controller is logged in but holds no token, so the SDK is asked for a
                // refresh and OnTokenRefresh continues the flow.
                FBWrapper.RefreshCurrentAccessToken(OnTokenRefresh);
            }
            else
            {
                // The new wrapper is cached in the static field, so the next Login can skip the
                // controller entirely while the token stays valid.
                currentToken = new FaceebookAccessTokenWrapper(FacebookController.AccessToken);
                listener.OnSuccessfulAuthentication(this, currentToken);
            }
        }

        private void OnTokenRefresh(IAccessTokenRefreshResult result)
        {
            var validator = new FacebookTokenValidator();
            try
            {
                currentToken = validator.ValidateTokenRefreshResult(result);
                listener.OnSuccessfulAuthentication(this, currentToken);
            }
            catch
            {
                // Any exception from validation (cancel, missing token or near-expiry token) or
                // from the success call ends here, and the listener receives an InvalidTokenError
                // whatever the cause.
                listener.OnAuthenticationError(this, new InvalidTokenError());
            }
        }

        private void LoginController()
        {
            PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Logging into facebook"));
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.Login(BaseSettings<ProjectSettings>.GetInstance().FacebookSettings.LoginPermissions, true, OnLoginComplete);
        }

        private void OnLoginComplete(ILoginResult loginResult)
        {
            // Cancellation is checked before the error text; only a login with neither goes on to
            // read the token from the controller.
            if (loginResult.Cancelled)
                listener.OnAuthenticationError(this, new LoginError("Login canceled"));
            else if (loginResult.Error.IsValid())
                listener.OnAuthenticationError(this, new LoginError(loginResult.Error));
            else
                GetNewTokenFromLoggedInController();
        }

        private void InitializeController()
        {
            PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Initializing facebook"));
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.Init(OnInitializationComplete, PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FacebookAppId, null);
        }

        private void OnInitializationComplete()
        {
            // Init's callback also runs when initialization fails, so the state is checked again
            // here before continuing.
            if (FacebookController.IsInitialized)
            {
                GetNewTokenFromInitializedController();
            }
            else
            {
                PSLog.E(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Error initializing the facebook SDK"));
                listener.OnAuthenticationError(this, new InitializationError());
            }
        }

        public void Logout()
        {
            // Clearing the static cache forces the next Login on any instance back through the SDK
            // controller.
            currentToken = null;
            FBWrapper.LogOut();
        }

        private class InitializationError : IAuthenticationError
        {
            public InitializationError()
            {
                Message = string.Format("Error initializing the facebook SDK");
            }

            public string Message { get; private set; }
        }

        private class LoginError : IAuthenticationError
        {
            public LoginError(string error)
            {
                Message = error;
            }

            public string Message { get; private set; }
        }
    }
}
