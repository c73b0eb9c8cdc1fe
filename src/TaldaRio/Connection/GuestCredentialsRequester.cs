/*
 * Sends a guest login request to the guest authenticator and passes the answer back to the
 * caller's callbacks. RequestGuestCredentials stores both callbacks, then registers this object as
 * the listener. When the HTTP reply arrives, the authenticator calls OnSuccessfulAuthentication or
 * OnAuthenticationError. Each logs the outcome, records the guest id on the connection if one was
 * given, and forwards to the stored callback.
 */
using TaldaRio.Extensions;
using System;

namespace TaldaRio.Connection
{
    using System;
    using PriroVio;

    public class GuestCredentialsRequester : IServerAuthenticationListener
    {
        const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Connection;

        readonly TalsavikConnection connection;
        readonly GuestServerAuthentication authenticator;

        /// <summary>
        /// Only the callbacks from the latest request are kept; a second request before a reply
        /// replaces them, so any later reply goes to the newer pair.
        /// </summary>
        private Action<TalsavikCredentials> OnSuccess;
        private Action<TalsavikCredentials.Error?> OnError;

        public GuestCredentialsRequester()
        {
            authenticator = new GuestServerAuthentication();
        }


        public GuestCredentialsRequester(TalsavikConnection connection) : this()
        {
            this.connection = connection;
        }


        /// <summary>
        /// Calling a guest credentials request.
        /// </summary>
        /// <param name="previousToken">The previous token.</param>
        /// <param name="onSuccess">The on success token.</param>
        /// <param name="onError">The onerror.</param>
        public void RequestGuestCredentials(string previousToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error?> onError)
        {
            OnSuccess = onSuccess;
            OnError = onError;
            // The callbacks must be stored before this call, because the reply comes back through
            // this object's listener methods, which read them.
            authenticator.RequestCredentials(previousToken, this);
        }

        /// <summary>
        /// Raises the successful authentication event.
        /// </summary>
        /// <param name="credentials">Credentials.</param>
        public void OnSuccessfulAuthentication(TalsavikCredentials credentials)
        {
            PSLog.L(CommonLogCategories.Connection)(PSLog.Format("Guest login: ok"));

            // connection stays null when the parameterless constructor is used, so the guest id is
            // not recorded then.
            if (connection != null)
            {
                connection.SetCurrentGuestId(credentials.IdUser);
            }

            OnSuccess.SafeInvoke(credentials);
        }

        /// <summary>
        /// Raises the authentication error event.
        /// </summary>
        /// <param name="error">Error.</param>
        public void OnAuthenticationError(TalsavikCredentials.Error error)
        {
            PSLog.E(CommonLogCategories.Connection)(PSLog.Format("Guest credentials error: {0} - Device ID: {1}", error.DebugText(), DeviceIdentification.TalsaVikDeviceId));
            OnError.SafeInvoke(error);
        }
    }
}
