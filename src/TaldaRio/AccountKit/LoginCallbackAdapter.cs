using System;

namespace TaldaRio.AccountKit
{
    /// <summary>
    /// A LoginCallback made of three delegates.
    /// </summary>
    public class LoginCallbackAdapter : LoginCallback
    {
        private readonly Action<string> onLoginAction;
        private readonly Action<string> onLoginErrorAction;
        private readonly Action onLoginCancelledAction;

        public LoginCallbackAdapter(Action<string> onLogin, Action<string> onLoginError, Action onLoginCancelled)
        {
            onLoginAction = onLogin;
            onLoginErrorAction = onLoginError;
            onLoginCancelledAction = onLoginCancelled;
        }

        public void onLogin(string authCode)
        {
            onLoginAction(authCode);
        }

        public void onLoginError(string error)
        {
            onLoginErrorAction(error);
        }

        public void onLoginCancelled()
        {
            onLoginCancelledAction();
        }
    }
}
