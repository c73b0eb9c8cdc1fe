// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): a sign-in that answers from a data file, draws no dialog, calls no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET, POST, DELETE }

    public static class FB
    {
        // The data file: FB_STANDIN_DATA names it, else stubs/Facebook/data/login.json; absent means every login is cancelled.
        public const string DataFileVariable = "FB_STANDIN_DATA";

        public static string AppId { get; private set; }
        public static string GraphApiVersion { get; set; } = "v2.12";
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        static JObject ReadData()
        {
            string path = Environment.GetEnvironmentVariable(DataFileVariable);
            if (string.IsNullOrEmpty(path)) path = Path.Combine("stubs", "Facebook", "data", "login.json");
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
        }

        static void Answer<T>(FacebookDelegate<T> callback, StandInResult result) where T : IResult
        {
            // Calls back before the calling method returns; the SDK answers later, from its dialog
            // or request.
            if (callback != null) callback((T)(IResult)result);
        }

        public static void Init(string appId, string clientToken = null, bool cookie = true, bool logging = true, bool status = true, bool xfbml = false,
            bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US", HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            AppId = appId;
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        /// <summary>
        /// Does nothing; the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            JObject data = ReadData();
            string user = (string)data?["userId"], token = (string)data?["token"];
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(token))
            {
                Answer(callback, StandInResult.Cancel());
                return;
            }
            // Expiry is the file's "expires" as UTC, else 60 days on; the SDK takes it from
            // Facebook's login answer.
            DateTime expires = data["expires"] != null ? ((DateTime)data["expires"]).ToUniversalTime() : DateTime.UtcNow.AddDays(60);
            // Granted permissions are the file's list, else exactly those asked for, where the SDK
            // gets what the player approved.
            var granted = data["permissions"] != null ? data["permissions"].ToObject<List<string>>() : (permissions ?? new string[0]).ToList();
            AccessToken.CurrentAccessToken = new AccessToken(token, user, expires, granted, DateTime.UtcNow, "facebook");
            Answer(callback, StandInResult.Token(AccessToken.CurrentAccessToken));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        // Graph queries are answered from the data file's "graph" object (query -> JSON answer); any other query gets an error.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // A leading slash is dropped, so "/me" and "me" find the same entry; the SDK sends the
            // query to the Graph API.
            JToken answer = IsLoggedIn ? ReadData()?["graph"]?[query.TrimStart('/')] : null;
            Answer(callback, answer != null ? new StandInResult(answer.ToString(Newtonsoft.Json.Formatting.None), null)
                : new StandInResult(null, IsLoggedIn ? "No answer for graph query " + query : "No access token"));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // The dialog is sent when the data file's "appRequestTo" lists the friends the player picks (to the game's own list where it
            // gives one), and cancelled where it lists none.
            var picked = ReadData()?["appRequestTo"]?.ToObject<List<string>>();
            Answer(callback, picked == null || picked.Count == 0 ? StandInResult.Cancel()
                : new StandInResult(new JObject { ["request"] = "1", ["to"] = new JArray((to ?? picked).ToArray()) }.ToString(), null));
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            // Always cancelled; the SDK opens a share dialog.
            Answer(callback, StandInResult.Cancel());
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null,
            string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Answer(callback, StandInResult.Cancel());
        }

        // The link the app was opened from: "appLink" in the data file, else none.
        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            var link = ReadData()?["appLink"];
            Answer(callback, new StandInResult(link != null ? new JObject { ["url"] = link }.ToString() : "{}", null));
        }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                Answer(callback, AccessToken.CurrentAccessToken != null ? StandInResult.Token(AccessToken.CurrentAccessToken) : new StandInResult(null, "No current access token"));
            }
        }
    }
}
