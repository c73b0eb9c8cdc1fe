/*
 * Passes each call straight through to the Facebook Unity SDK's static FB class, so the rest of
 * the game reaches the SDK only through this one type. The token properties read
 * AccessToken.CurrentAccessToken again on every access and give null when no token exists instead
 * of dereferencing it. Init also subscribes to Unity's deep-link event, and GetAppLink turns the
 * SDK's app-link result into a Uri. As the SDK requires, Init has to run before the login, sharing
 * and Graph calls.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

namespace TaldaRio
{
    /// <summary>
    /// The one place the game talks to the Facebook SDK (FB); the current token's fields read as
    /// null/empty when nobody is logged in.
    /// </summary>
    public static class FBWrapper
    {
        public static bool IsInitialized { get { return FB.IsInitialized; } }

        public static bool IsLoggedIn { get { return FB.IsLoggedIn; } }

        public static string GraphApiVersion
        {
            get { return FB.GraphApiVersion; }
            set { FB.GraphApiVersion = value; }
        }

        public static AccessToken AccessToken { get { return AccessToken.CurrentAccessToken; } }

        /// <summary>
        /// Null, not an exception, when nobody is logged in; TokenString and Permissions below
        /// follow the same pattern.
        /// </summary>
        public static string UserId { get { return AccessToken != null ? AccessToken.UserId : null; } }

        public static string TokenString { get { return AccessToken != null ? AccessToken.TokenString : null; } }

        public static IEnumerable<string> Permissions { get { return AccessToken != null ? AccessToken.Permissions : null; } }

        /// <summary>
        /// FB.Init; onDeepLinkActivated is called whenever the app is opened again through a
        /// link.
        /// </summary>
        public static void Init(string appId, string clientToken, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests,
            string authResponse, string javascriptSDKLocale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete, Action onDeepLinkActivated)
        {
            FB.Init(appId, clientToken, cookie, logging, status, xfbml, frictionlessRequests, authResponse, javascriptSDKLocale, onHideUnity, onInitComplete);
            // The link's URL is dropped, so the handler gets no argument and GetAppLink is how to
            // read the link. Each Init call adds one more handler.
            UnityEngine.Application.deepLinkActivated += url => onDeepLinkActivated();
        }

        public static void ActivateApp()
        {
            FB.ActivateApp();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            FB.LogInWithReadPermissions(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            FB.LogInWithPublishPermissions(permissions, callback);
        }

        public static void LogOut()
        {
            FB.LogOut();
        }

        public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback)
        {
            // Goes through FB.Mobile, the SDK's mobile-only API.
            FB.Mobile.RefreshCurrentAccessToken(callback);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // callback and formData are optional and are forwarded as given, null included.
            FB.API(query, method, callback, formData);
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients,
            string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            FB.AppRequest(message, to, filters, excludeIds, maxRecipients, data, title, callback);
        }

        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
        {
            FB.ShareLink(contentURL, contentTitle, contentDescription, photoURL, callback);
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource,
            FacebookDelegate<IShareResult> callback)
        {
            FB.FeedShare(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, callback);
        }

        /// <summary>
        /// The link the app was opened with, or null when there is none (or it is not a URI).
        /// </summary>
        public static void GetAppLink(Action<Uri> callback)
        {
            FB.GetAppLink(result =>
            {
                Uri uri = null;
                // A result with an error, an empty Url, or a string that is not an absolute URI (a
                // bare path such as "/invite") leaves uri null, since TryCreate sets it to null on
                // failure.
                if (result != null && string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.Url))
                    Uri.TryCreate(result.Url, UriKind.Absolute, out uri);
                // Runs for every SDK result, whether or not a link was found, so callers hear back
                // either way.
                callback(uri);
            });
        }
    }
}
