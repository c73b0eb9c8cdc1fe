namespace TaldaRio.AccountKit {
    /**
     * This is the callback interface for Facebook AccountKit login. All callback methods
     * will happen on the main (Unity) thread.
     */
    public interface LoginCallback {

        /// <summary>
        /// Receives the auth code when login succeeds.
        /// </summary>
        void onLogin(string authCode);

        void onLoginError(string error);

        void onLoginCancelled();
    }
}
