/*
 * Declares the login flow contracts. A provider's Login reports a credential or an error to an
 * IAuthenticationListener. A Facebook token or a previous guest token can then be exchanged with
 * the server for TalsavikCredentials through an IServerAuthenticationListener. ITokenStatusChecker
 * checks an existing token using delegates instead of a listener.
 */
using System;

namespace TaldaRio.Connection
{
    public interface IAuthenticationCredential
    {
        string Token { get; }
    }

    public interface IAuthenticationError
    {
        string Message { get; }
    }

    public interface IAuthenticationListener
    {
        /// <summary>
        /// The provider is passed back, so one listener can tell which of several providers
        /// finished.
        /// </summary>
        void OnSuccessfulAuthentication(IAuthenticationProvider provider, IAuthenticationCredential credential);

        void OnAuthenticationError(IAuthenticationProvider provider, IAuthenticationError error);
    }

    public interface IAuthenticationProvider
    {
        void Login(IAuthenticationListener listener);

        void Logout();
    }

    /// <summary>
    /// A Facebook token is a credential, so its Token comes from IAuthenticationCredential; it adds
    /// an expiration and a validity check.
    /// </summary>
    public interface IFacebookAccessToken : IAuthenticationCredential
    {
        long ExpirationDate { get; }

        bool IsValid();
    }

    public interface IFacebookServerAuthentication
    {
        void RequestCredentials(IFacebookAccessToken facebookToken, string talsavikToken, IServerAuthenticationListener listener);

        /// <summary>
        /// This overload also carries idUserGuest; otherwise it matches the previous one.
        /// </summary>
        void RequestCredentials(IFacebookAccessToken facebookToken, string talsavikToken, long idUserGuest, IServerAuthenticationListener listener);
    }

    public interface IGuestServerAuthentication
    {
        void RequestCredentials(string previousToken, IServerAuthenticationListener listener);
    }

    /// <summary>
    /// A request ends with one of two calls: OnSuccessfulAuthentication with credentials, or
    /// OnAuthenticationError with a TalsavikCredentials.Error.
    /// </summary>
    public interface IServerAuthenticationListener
    {
        void OnSuccessfulAuthentication(TalsavikCredentials credentials);

        void OnAuthenticationError(TalsavikCredentials.Error error);
    }

    public interface ITokenStatusChecker
    {
        /// <summary>
        /// Success and failure arrive through two separate delegates, with the same payload types
        /// as IServerAuthenticationListener.
        /// </summary>
        void TokenStatus(string token, Action<TalsavikCredentials> OnSuccess, Action<TalsavikCredentials.Error> OnError);
    }
}
