/*
 * Obtains server credentials for a Facebook account. It first gets a Facebook access token, either
 * one passed in or one fetched through FacebookAuthentication.WithLoggedInAccount. It then
 * exchanges that token through FacebookServerAuthentication, which reports back to this object as
 * its listener. The caller's two callbacks are stored on each request and invoked from those
 * listener methods. Only a requester built with a connection writes the token into that connection
 * on success.
 */
using System;
using Facebook.Unity;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Connection
{
    public class FacebookCredentialsRequester : IServerAuthenticationListener
    {
        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Connection;
        private readonly FacebookServerAuthentication authenticator;
        private TalsavikConnection connection;
        private IFacebookAccessToken token;

        private Action<TalsavikCredentials> OnSuccess;
        private Action<TalsavikCredentials.Error?> OnError;

        /// <summary>
        /// Chained by both public constructors so the authenticator exists whichever one is used;
        /// each of them leaves either connection or token null.
        /// </summary>
        private FacebookCredentialsRequester()
        {
            this.authenticator = new FacebookServerAuthentication();
        }

        public FacebookCredentialsRequester(TalsavikConnection connection) : this()
        {
            this.connection = connection;
        }

        public FacebookCredentialsRequester(IFacebookAccessToken token) : this()
        {
            this.token = token;
        }

        public void RequestFacebookCredentials(Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error?> onError)
        {
            OnSuccess = onSuccess;
            OnError = onError;

            // The connection constructor leaves token null, so the first request fetches one; once
            // fetched it is kept, and later requests go straight to the server.
            if (token == null)
            {
                GetFacebookToken(GetFacebookTokenSuccess, GetFacebookTokenError);
            }
            else
            {
                RequestFacebookCredentialsWithToken();
            }
        }

        private void GetFacebookToken(Action<AccessToken> OnSuccess, Action<TalsavikCredentials.Error> OnError)
        {
            FacebookAuthentication.WithLoggedInAccount(OnSuccess, OnError);
        }

        private void GetFacebookTokenSuccess(AccessToken token)
        {
            this.token = new FaceebookAccessTokenWrapper(token);
            RequestFacebookCredentialsWithToken();
        }

        private void GetFacebookTokenError(TalsavikCredentials.Error error)
        {
            PSLog.E(CommonLogCategories.Connection).Invoke(PSLog.Format(CommonLogCategories.Connection, "Facebook token error: {0}", TalsavikCredentialsErrorExt.DebugText(error)));
            OnError.SafeInvoke(error);
        }

        private void RequestFacebookCredentialsWithToken()
        {
            // A null talsavikToken means no talsavikToken parameter is sent; passing this routes
            // the server's answer to the two listener methods below.
            authenticator.RequestCredentials(token, null, this);
        }

        public void OnAuthenticationError(TalsavikCredentials.Error error)
        {
            PSLog.E(CommonLogCategories.Connection).Invoke(PSLog.Format(CommonLogCategories.Connection, "Facebook credentials error: {0}", TalsavikCredentialsErrorExt.DebugText(error)));
            OnError.SafeInvoke(error.Box());
        }

        public void OnSuccessfulAuthentication(TalsavikCredentials credentials)
        {
            PSLog.L(CommonLogCategories.Connection).Invoke(PSLog.Format(CommonLogCategories.Connection, "Facebook credentials ok"));

            // Null for requesters built from a token, so they report success without updating any
            // connection.
            if (connection != null)
            {
                connection.SetFacebookToken(new TalsavikConnection.FacebookToken(token.Token, token.ExpirationDate, true));
            }

            OnSuccess.SafeInvoke(credentials);
        }


    }
}
