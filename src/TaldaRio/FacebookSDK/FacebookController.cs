/*
 * Wraps the Facebook SDK, reached through FBWrapper, for the game: start-up, app-link (deep link)
 * handling, login with read or publish permissions, permission checks with optional confirmation
 * prompts, Graph API calls, friend invitations and feed sharing. Init activates the app and, once
 * the SDK reports it is initialized, parses any app link before calling the caller's completion.
 * The same parse runs again whenever the app resumes. Login always follows up with
 * RequestFacebookAppInfo, which fills the static Namespace that the sharing methods use to build
 * app links. The static posting helpers chain EnsureLoggedIn, then a publish_actions scope check,
 * then the share or Graph call, reaching the instance through
 * GameController.Instance.FBController.
 */
using Facebook.Unity;
using TaldaRio.Analytics;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK.MiniJSON;
using TaldaRio.Guest;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaldaRio.FacebookSDK
{
    /// <summary>
    /// Unity component holding the instance-side Facebook flow; deep-link results, Namespace and
    /// GameName are static, so they are shared across every instance and outlive it.
    /// </summary>
    public class FacebookController : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Default reminder path for EnsureLoggedIn and ShowLoginReminder; the share variant below
        /// is passed only by PostFeed and PostFeedWithoutCustomPopup.
        /// </summary>
        public const string LOGIN_REMINDER_PATH = "facebook.loginreminder";
        public const string LOGIN_REMINDER_SHARE_PATH = "facebook.loginreminder.share";
        /// <summary>
        /// Locale keys: the share reminder text used by the share helpers, and the error shown when
        /// a Facebook re-login yields no token or fails.
        /// </summary>
        public const string LOGIN_SHARE_REMINDER_LOCALE_KEY = "PopupSystem.FacebookShareReminder";
        public const string LOGIN_NEEDED_ERROR_KEY = "PopupSystem.FacebookLoginNeededToProceed";

        public delegate void PlayerLoggedInFacebookEventHandler();

        /// <summary>
        /// Raised by OnLoggedIn only, and only after the SDK reports a logged-in user.
        /// </summary>
        public event PlayerLoggedInFacebookEventHandler PlayerHasLoggedInFacebook;

        public static string Namespace { get; private set; }
        /// <summary>
        /// Assigned in Init on the first, not-yet-initialized call only; it feeds the share name
        /// and the logo picture URL.
        /// </summary>
        public static string GameName { get; private set; }
        /// <summary>
        /// True from SendInvitation's start until the request fails or, on success, until the
        /// confirmation popup is destroyed.
        /// </summary>
        public bool isSendingInvitation = false;

        private string graphAPIVersion;

        public static bool IsInitialized
        {
            get { return FBWrapper.IsInitialized; }
        }

        public static bool IsLoggedIn
        {
            get { return FBWrapper.IsLoggedIn; }
        }

        public static string AppId
        {
            get { return ProjectSettings.GetFacebookAppId(); }
        }

        public static string UserId
        {
            get { return FBWrapper.UserId; }
        }

        public static string TokenString
        {
            get { return FBWrapper.TokenString; }
        }

        public static AccessToken AccessToken
        {
            get { return FBWrapper.AccessToken; }
        }

        /// <summary>
        /// DeepLink is the redirect-resolved URL; rawDeepLink is the unresolved app link last
        /// processed, kept so that the same link is not handled twice.
        /// </summary>
        public static System.Uri DeepLink { get; private set; }
        public static Dictionary<string, string> DeepLinkArgs { get; private set; }
        private static System.Uri rawDeepLink;

        #region Permission

        /// <summary>
        /// Chooses the read or publish scope string from the game server settings;
        /// ArePermissionsEnabled below makes the same choice for the enabled flag.
        /// </summary>
        public static string GetPermissionsScope(bool read)
        {
            if (read)
                return TaldaRio.Settings.DefaultGameServerSettings.Configuration.Facebook.Permissions.Read.Scope;
            else
                return TaldaRio.Settings.DefaultGameServerSettings.Configuration.Facebook.Permissions.Publish.Scope;
        }

        public static bool ArePermissionsEnabled(bool read)
        {
            if (read)
                return TaldaRio.Settings.DefaultGameServerSettings.Configuration.Facebook.Permissions.Read.Enabled;
            else
                return TaldaRio.Settings.DefaultGameServerSettings.Configuration.Facebook.Permissions.Publish.Enabled;
        }

        #endregion

        /// <summary>
        /// When the SDK is already initialized this only re-activates the app and returns without
        /// invoking onComplete, so callers must not depend on the completion for repeat calls.
        /// </summary>
        public void Init(System.Action onComplete, string appId, string authResponse = null)
        {
            if (IsInitialized)
            {
                FBWrapper.ActivateApp();
                return;
            }

            GameName = ProjectSettings.GetGameName();
            FBWrapper.GraphApiVersion = ProjectSettings.GetFacebookGraphAPIVersion();
            // The hide callback is a no-op; the init callback parses the deep link before
            // completing, and the last callback parses with no completion, so a new link found
            // there leads to a reconnect.
            FBWrapper.Init(
                appId,
                null,
                FBSettingsWrapper.Cookie,
                FBSettingsWrapper.Logging,
                FBSettingsWrapper.Status,
                FBSettingsWrapper.Xfbml,
                FBSettingsWrapper.FrictionlessRequests,
                authResponse,
                Locales.Instance.LocaleCultureCode,
                hide => { },
                () =>
                {
                    // If initialization failed, onComplete still runs so that start-up is not left
                    // waiting; deep-link parsing is skipped in that case.
                    if (IsInitialized)
                    {
                        FBWrapper.ActivateApp();
                        ParseDeepLink(onComplete);
                    }
                    else
                        onComplete();
                },
                () => { ParseDeepLink(null); }
            );
        }

        /// <summary>
        /// Fires with pauseStatus false on resume; a new app link found then goes through
        /// ParseDeepLink(null), which reconnects the game client.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (IsInitialized && !pauseStatus)
                ParseDeepLink(null);
        }

        /// <summary>
        /// Reads the app's Graph node (queried by AppId) to learn its namespace; reports false on
        /// an empty token, an HTTP error, or a missing or non-string "namespace" value.
        /// </summary>
        public void RequestFacebookAppInfo(System.Action<bool> Callback = null)
        {
            // A null callback becomes a no-op, so the failure paths below can call it
            // unconditionally.
            Callback = Callback ?? (_ => { });

            // Empty dictionary passed as the form data of the GET request.
            var query = new Dictionary<string, string>();

            if (string.IsNullOrEmpty(TokenString))
            {
                PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("RequestFacebookAppInfo failed because access token is empty"));
                Callback(false);
                return;
            }

            FBWrapper.API(AppId, HttpMethod.GET, result =>
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("RequestFacebookAppInfo failed with HTTP Error {0}", result.Error));
                    Callback(false);
                    return;
                }

                object value;
                // The value must be present and a string; any other type counts as missing and
                // leaves Namespace unchanged.
                if (!result.ResultDictionary.TryGetValue("namespace", out value) || !(value is string))
                {
                    PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("RequestFacebookAppInfo missing namespace, RawResult:{0}", result.RawResult));
                    Callback(false);
                    return;
                }

                Namespace = value as string;
                Callback(true);

            }, query);
        }

        /// <summary>
        /// Only the arguments are cleared; DeepLink and rawDeepLink stay, so the same link is still
        /// treated as already handled.
        /// </summary>
        public static void ClearDeepLinkData()
        {
            DeepLinkArgs = null;
        }

        /// <summary>
        /// Processes an app link only when it is non-null and differs from rawDeepLink; the
        /// redirect is resolved with a 30 second limit before parsing. With no new link only
        /// onParsed runs, and no reconnect happens.
        /// </summary>
        private void ParseDeepLink(System.Action onParsed)
        {
            FBWrapper.GetAppLink(deepLink =>
            {
                if (deepLink != null && !deepLink.Equals(rawDeepLink))
                {
                    HTTPClient.ResolveUrl(deepLink.AbsoluteUri, redirectLocation =>
                    {
                        // Recorded inside the resolve callback, together with the parse that
                        // follows.
                        rawDeepLink = deepLink;
                        try
                        {
                            DeepLink = new System.Uri(redirectLocation);
                            // Arguments are taken first from the "al_applink_data" query value,
                            // parsed as JSON into a string dictionary; for example "?ref=x" has no
                            // such value, so the fallback below gives {"ref":"x"}.
                            var stringDictArgs = DeepLink
                                .NullChain(link => UriUtils.TryParseQueryArgs(link, true))
                                .NullChain(args => args.GetOrDefault("al_applink_data"));

                            DeepLinkArgs = stringDictArgs
                                .NullChain(str => str.FromJSONString())
                                .NullChain(jsonObj => jsonObj.ToDictionary<string, string>());

                            // Fallback to the resolved URL's plain query arguments, then to an
                            // empty dictionary, so DeepLinkArgs is non-null after this block.
                            DeepLinkArgs = DeepLinkArgs ?? DeepLink.NullChain(link =>
                                UriUtils.TryParseQueryArgs(link, true));

                            DeepLinkArgs = DeepLinkArgs ?? new Dictionary<string, string>();

                            TalsavikAnalytics.Instance.RegisterDeepLinkEvent(deepLink.AbsoluteUri, redirectLocation);
                        }
                        catch (Exception e)
                        {
                            // Any parse or URI failure still leaves an empty, non-null argument
                            // set for the connection update below.
                            DeepLinkArgs = new Dictionary<string, string>();
                            PSLog.F(CommonLogCategories.FacebookDeepLink, true, e).Invoke(PSLog.Format("Failed to parse deep link!"));
                        }

                        PSLog.L(CommonLogCategories.FacebookDeepLink).Invoke(PSLog.Format(CommonLogCategories.FacebookDeepLink, "Processing deep link: {0},  args: {1}", DeepLink, Json.Serialize(DeepLinkArgs)));

                        // The connection is told about the new link first; after that a call with
                        // no completion (resume or the late init callback) reconnects, while the
                        // Init path continues through onParsed.
                        GameController.Instance.Connection.UpdateDeepLink();

                        if (onParsed == null)
                            GameClient.Instance.Reconnect();
                        else
                            onParsed();
                    }, 30f);
                }
                else if (onParsed != null)
                    onParsed();
            });
        }

        /// <summary>
        /// Logs in with the comma-separated scope; the SDK result always reaches the callback after
        /// the app-info request, and an app-info failure is only logged, not passed on.
        /// </summary>
        public void Login(string scope, bool read, FacebookDelegate<ILoginResult> callback = null)
        {
            System.Action<ILoginResult> onLoginComplete = result =>
            {
                RequestFacebookAppInfo(ok =>
                {
                    if (!ok)
                        PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Couldn't get app info, aborting login"));

                    if (callback != null)
                        callback(result);
                });
            };

            // read selects read-permission login; otherwise the publish-permission login is used
            // with the same split scope.
            if (read)
                FBWrapper.LogInWithReadPermissions(SplitScope(scope), result =>
                {
                    onLoginComplete(result);
                });
            else
                FBWrapper.LogInWithPublishPermissions(SplitScope(scope), result =>
                {
                    onLoginComplete(result);
                });
        }

        public void Logout()
        {
            FBWrapper.LogOut();
        }

        /// <summary>
        /// If a user is already logged in, the login event is raised; otherwise it logs in with the
        /// configured read permissions, and LoginCallback raises the event only if that login took
        /// effect.
        /// </summary>
        void OnInitComplete()
        {
            PSLog.L(CommonLogCategories.Facebook).Invoke(PSLog.Format("Facebook init complete."));

            if (IsLoggedIn)
            {
                OnLoggedIn();
            }
            else
            {
                var settings = BaseSettings<ProjectSettings>.GetInstance();
                Login(settings.FacebookSettings.LoginPermissions, true, LoginCallback);
            }
        }

        void LoginCallback(ILoginResult result)
        {
            if (IsLoggedIn)
            {
                OnLoggedIn();
            }
        }

        void OnLoggedIn()
        {
            PSLog.L(CommonLogCategories.Facebook).Invoke(PSLog.Format("Logged in. ID:{0}", UserId));

            if (PlayerHasLoggedInFacebook != null)
                PlayerHasLoggedInFacebook();
        }

        /// <summary>
        /// Errors are logged, but the callback still receives every result, so callers must check
        /// result.Error themselves.
        /// </summary>
        public void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, Dictionary<string, string> formData = null)
        {
            FBWrapper.API(query, method, result =>
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("API request ({0}) '{1}' failed with error '{2}'",
                        method, query, result.Error));
                }

                if (callback != null)
                    callback(result);

            }, formData);
        }

        /// <summary>
        /// Prefixes the current user's node: for example "scores" becomes "me/scores"; API_User
        /// does the same with an explicit user id.
        /// </summary>
        public void API_Me(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, Dictionary<string, string> formData = null)
        {
            API(string.Format("me/{0}", query), method, callback, formData);
        }

        public void API_User(string userId, string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, Dictionary<string, string> formData = null)
        {
            API(string.Format("{0}/{1}", userId, query), method, callback, formData);
        }

        /// <summary>
        /// Clean a permission scope string
        /// </summary>
        /// <param name="scope">Passed a permission scope</param>
        /// <returns>Formated object</returns>
        public List<string> SplitScope(string scope)
        {
            var scopes = new List<string>();
            // Splits on commas and drops empty entries: "email,,user_friends" gives
            // ["email","user_friends"]. Whitespace is not trimmed, so " email" stays distinct, and
            // a null scope throws.
            scopes.AddRange(scope.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            return scopes;
        }

        /// <summary>
        /// Check if permmission message should be displayed
        /// </summary>
        /// <param name="scope">Permissions ask by function</param>
        /// <returns>True if permission message should be displayed</returns>
        public bool ShouldAskForPermission(string scope)
        {
            var permissions = SplitScope(scope);
            bool show = false;
            // Returns true as soon as one permission lacks its "facebook.permissions.<perm>"
            // PlayerPrefs key; an empty scope gives false.
            foreach (var perm in permissions)
            {
                if (!UnityEngine.PlayerPrefs.HasKey(string.Format("facebook.permissions.{0}", perm)))
                {
                    show = true;
                    break;
                }
            }
            return show;
        }

        /// <summary>
        /// Remember that permission message should not be displayed
        /// </summary>
        /// <param name="scope">Permissions ask by function</param>
        public void RememberScopePermission(string scope)
        {
            var permissions = SplitScope(scope);
            foreach (var perm in permissions)
            {
                // Only the presence of the key matters to ShouldAskForPermission; the stored value
                // 1 is never read there.
                UnityEngine.PlayerPrefs.SetInt(string.Format("facebook.permissions.{0}", perm), 1);
            }
        }

        /// <summary>
        /// Merge a new scope with the default facebookSettings login permissions
        /// </summary>
        /// <param name="scope">Scope to merge with defaults login permissions</param>
        /// <returns>Merged scope</returns>
        public string MergeScope(string scope)
        {
            var settings = BaseSettings<ProjectSettings>.GetInstance();

            // Get all permissions from settings
            var permissions = SplitScope(settings.FacebookSettings.LoginPermissions);

            // Get all new permissions
            var newPermissions = SplitScope(scope);

            // Merge settings with new permissions
            foreach (string perm in newPermissions)
            {
                // Keeps the configured order and appends only unseen entries: defaults
                // "email,public_profile" plus "public_profile,user_friends" gives
                // "email,public_profile,user_friends".
                if (!permissions.Contains(perm))
                {
                    permissions.Add(perm);
                }
            }

            return string.Join(",", permissions.ToArray());
        }

        /// <summary>
        /// Synchronous check: success needs every requested permission to be in the SDK's granted
        /// list. A null list fails; an empty scope with a non-null list succeeds. The split list is
        /// passed on with the verdict.
        /// </summary>
        public void CheckScope(string scope, bool read, Action<bool, List<string>> result)
        {
            bool success = true;
            var permissionsAsked = SplitScope(scope);
            if (FBWrapper.Permissions != null)
                foreach (var perm in permissionsAsked)
                {
                    if (!FBWrapper.Permissions.Contains(perm))
                    {
                        success = false;
                        break;
                    }
                }
            else
                success = false;

            result.SafeInvoke(success, permissionsAsked);
        }

        /// <summary>
        /// Defers to the current scene's reminder under the "facebook.postpermission" key; with no
        /// current scene the action never runs.
        /// </summary>
        public void CheckAndRunPostPermission(System.Action action, string verifyMessage = null)
        {
            var currentScene = GameController.GetCurrentScene();
            if (currentScene != null)
                currentScene.CheckReminderAndRun(
                    !string.IsNullOrEmpty(verifyMessage) ? verifyMessage : Locales.GetInstance().Get("Facebook.AskForPostPermission"),
                    "facebook.postpermission",
                    action);
        }

        /// <summary>
        /// If every permission in the scope was remembered, runs the action at once; otherwise asks
        /// the user. Accept runs the action and then stores the flags only if "remember" was
        /// ticked; decline runs onFail. With no current scene, neither runs.
        /// </summary>
        void CheckAndRunRemember(string scope, string verifyMessage, Action action, Action onFail)
        {
            if (ShouldAskForPermission(scope))
            {
                var currentScene = GameController.GetCurrentScene();
                if (currentScene != null)
                    currentScene.ShowMessageRemember(
                        !string.IsNullOrEmpty(verifyMessage) ? verifyMessage : Locales.GetInstance().Get("Facebook.PermissionError"),
                        null,
                        (bool accept, bool remember) =>
                        {
                            if (accept)
                            {
                                action();
                                if (remember)
                                    RememberScopePermission(scope);
                            }
                            else if (onFail != null)
                                onFail();
                        },
                        null,
                        true);
            }
            else
                action();
        }

        /// <summary>
        /// Runs the action right away when the scope is already granted; otherwise it logs in again
        /// for that scope (after an optional confirmation when verify is set) and re-checks. Login
        /// errors and still-missing permissions both show the scope error (if showError) and call
        /// onFail.
        /// </summary>
        public void CheckScopeAndRun(string scope, bool read, System.Action action, System.Action onFail = null, bool showError = true, bool verify = false, string verifyMessage = null)
        {
            CheckScope(scope, read, (result, permissions) =>
            {
                if (result)
                {
                    action();
                }
                else
                {
                    var proccess = new System.Action(() =>
                    {
                        Login(scope, read, fbResult =>
                        {
                            if (string.IsNullOrEmpty(fbResult.Error))
                            {
                                // The SDK can report a successful login while the user declined
                                // some permissions, so the granted list is checked again.
                                CheckScope(scope, read, (result2, permissions2) =>
                                {
                                    if (result2)
                                    {
                                        action();
                                    }
                                    else
                                    {
                                        if (showError) ShowScopeError(scope);
                                        if (onFail != null)
                                            onFail();
                                    }
                                });
                            }
                            else
                            {
                                if (showError) ShowScopeError(scope);
                                if (onFail != null)
                                    onFail();
                            }
                        });
                    });

                    if (verify)
                        CheckAndRunRemember(scope, verifyMessage, proccess, onFail);
                    else
                        proccess();
                }
            });
        }

        /// <summary>
        /// Builds one localized name per permission from "Facebook.PermissionError.&lt;perm&gt;",
        /// joined with ", ", and puts them into the "Facebook.PermissionError" message on the
        /// current scene.
        /// </summary>
        public void ShowScopeError(string scope)
        {
            var permissionsAsked = SplitScope(scope);
            var permissionsLocale = new List<string>();
            foreach (var perm in permissionsAsked)
            {
                permissionsLocale.Add(Locales.GetInstance().Get(string.Format("Facebook.PermissionError.{0}", perm)));
            }

            GameController.GetCurrentScene().Map(currentScene =>
                currentScene.ShowMessage(Locales.GetInstance().Get("Facebook.PermissionError", string.Join(", ", permissionsLocale.ToArray()))));
        }

        #region FriendsChallenger
        /// <summary>
        /// Needs user_friends. showError is false, so a missing permission only calls onFail; the
        /// request asks for up to 1000 friends with 100-pixel pictures.
        /// </summary>
        public void ListInvitableFriends(FacebookDelegate<IGraphResult> callback, System.Action onFail)
        {
            CheckScopeAndRun("user_friends", true,
                () => { API_Me("invitable_friends?fields=name,id,picture.width(100)&limit=1000", HttpMethod.GET, callback); }, onFail, false);
        }

        /// <summary>
        /// Success means the raw JSON result has none of the error or cancel keys. On success the
        /// callback gets true right after the popup opens, while the flag stays set until that
        /// popup is destroyed.
        /// </summary>
        public void SendInvitation(string message, string[] to, System.Action<bool> callback)
        {
            isSendingInvitation = true;
            FBWrapper.AppRequest(message, to, null, null, null, "", "", fbresult =>
            {
                var dictionary = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(fbresult.RawResult);
                bool success = !dictionary.Contains("error_code")
                    && !dictionary.Contains("cancelled")
                    && !dictionary.Contains("error")
                    && !dictionary.Contains("error_message");

                if (success)
                {
                    var currentScene = GameController.GetCurrentScene();
                    // Without a scene no confirmation can be shown, so the invitation is reported
                    // as failed even though the request itself went through.
                    if (currentScene == null)
                    {
                        callback(false);
                        isSendingInvitation = false;
                        return;
                    }

                    currentScene.OpenPopup<PopupError>(p =>
                    {
                        p.SetText(Locales.GetInstance().Get("PopupError.InviteFriendsSuccess", to.Length));
                        p.SetFeedback(PopupError.FeedbackType.Ok);
                        p.OnPreDestroy = _ => { isSendingInvitation = false; };
                    });
                    callback(true);
                    return;
                }

                callback(false);
                isSendingInvitation = false;
            });
        }

        public void OpenAppRequest(string message)
        {
            // Opens the request dialog with no recipients and no callback, so its outcome is not
            // observed.
            FBWrapper.AppRequest(message, null, null, null, null, "", "", null);
        }
        #endregion

        #region Feedpost

        /// <summary>
        /// Only a Facebook-type login can pass. A live SDK session with a valid token runs the
        /// callback at once; otherwise, unless silent, it re-authenticates and runs the callback
        /// only if a token comes back. Other login types get the reminder popup, again unless
        /// silent.
        /// </summary>
        public static void EnsureLoggedIn(System.Action Callback, string path = LOGIN_REMINDER_PATH, string localKey = "PopupSystem.FacebookLoginReminder", bool silent = false)
        {
            var connection = GameController.Instance.Connection;
            if (connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
            {
                if (IsLoggedIn && StringUtils.IsValid(TokenString))
                {
                    Callback.SafeInvoke();
                    return;
                }

                // Silent callers (score, achievement and story posts) drop the action without any
                // prompt when the session is not live.
                if (silent == false)
                {
                    FacebookAuthentication.WithLoggedInAccount(token =>
                    {
                        if (token.IsNull() == false)
                            Callback.SafeInvoke();
                        else if (silent == false)
                            ConnectionUI.ShowErrorMessage(LOGIN_NEEDED_ERROR_KEY, PopupError.FeedbackType.Error);
                    },
                    error =>
                    {
                        if (silent == false)
                            ConnectionUI.ShowErrorMessage(LOGIN_NEEDED_ERROR_KEY, PopupError.FeedbackType.Error);
                    });
                }
            }
            else
            {
                if (silent == false)
                    ShowLoginReminder(path, localKey);
            }
        }

        /// <summary>
        /// The guest UI gets the first chance with the path; only if it shows nothing is the legacy
        /// popup used, and the localKey is used only there. Accepting that popup starts matching a
        /// Facebook account.
        /// </summary>
        static void ShowLoginReminder(string path = FacebookController.LOGIN_REMINDER_PATH, string localKey = "PopupSystem.FacebookLoginReminder")
        {
            if (GuestUIControler.ShowLoginReminder(path, GuestUIControler.GuestUIMessages.LoginReminder))
                return;

            // Otherwise, show the default legacy popup
            GameController.Instance.WithAnyScene(scene =>
                scene.OpenPopup<PopupSystem>(p =>
                    p.Init(Locales.Instance.Get(localKey), PopupSystem.CustomType.FacebookLoginReminer, null, false,
                    (accept, remember) =>
                    {
                        if (accept)
                            GameController.Instance.Connection.MatchFacebookAccount();
                    },
                    true,
                    null,
                    false,
                    true,
                    PopupSystem.AdviceType.Warning)));
        }

        /// <summary>
        /// Same chain as PostFeedWithoutCustomPopup, plus the post-permission reminder before the
        /// share dialog opens.
        /// </summary>
        public static void PostFeed(string title, string description, FacebookDelegate<IShareResult> fDelegate = null)
        {
            EnsureLoggedIn(() =>
            {
                var fbController = GameController.Instance.FBController;
                fbController.CheckScopeAndRun("publish_actions", false, () =>
                {
                    fbController.CheckAndRunPostPermission(() =>
                    {
                        var link = "https://apps.facebook.com/" + Namespace;
                        var picture = GetGamePictureUrl();

                        FBWrapper.ShareLink(UriUtils.TryParseUri(link), title, description, UriUtils.TryParseUri(picture), fDelegate);
                    });
                });
            }, LOGIN_REMINDER_SHARE_PATH, LOGIN_SHARE_REMINDER_LOCALE_KEY, false);
        }

        public static void PostFeedWithoutCustomPopup(string title, string description, FacebookDelegate<IShareResult> fDelegate = null)
        {
            EnsureLoggedIn(() =>
            {
                var fbController = GameController.Instance.FBController;
                fbController.CheckScopeAndRun("publish_actions", false, () =>
                {
                    var link = "https://apps.facebook.com/" + Namespace;
                    var picture = GetGamePictureUrl();

                    FBWrapper.ShareLink(UriUtils.TryParseUri(link), title, description, UriUtils.TryParseUri(picture), fDelegate);
                });
            }, LOGIN_REMINDER_SHARE_PATH, LOGIN_SHARE_REMINDER_LOCALE_KEY, false);
        }

        /// <summary>
        /// Uses CheckScope rather than CheckScopeAndRun, so it never prompts a login or permission
        /// request: without publish_actions nothing is sent. The score is posted as its decimal
        /// string.
        /// </summary>
        public static void PostScore(long score)
        {
            EnsureLoggedIn(() =>
            {
                var fbController = GameController.Instance.FBController;
                fbController.CheckScope("publish_actions", false, (success, permissions) =>
                {
                    if (success)
                        fbController.API_Me("scores", HttpMethod.POST, r =>
                        {
                            PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format("Result[SCR] - RawResult:{0} Error:{1}", r.RawResult, r.Error));
                        }, new Dictionary<string, string>() { { "score", score.ToString() } });
                });
            }, LOGIN_REMINDER_PATH, "PopupSystem.FacebookLoginReminder", true);
        }

        /// <summary>
        /// Same silent pattern as PostScore, posting the achievement identifier as form data to
        /// me/achievements.
        /// </summary>
        public static void PostAchievement(string achievement)
        {
            EnsureLoggedIn(() =>
            {
                var fbController = GameController.Instance.FBController;
                fbController.CheckScope("publish_actions", false, (success, permissions) =>
                {
                    if (success)
                        fbController.API_Me("achievements", HttpMethod.POST, r =>
                        {
                            PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format("Result[ACH] - RawResult:{0} Error:{1}", r.RawResult, r.Error));
                        }, new Dictionary<string, string>() { { "achievement", achievement } });
                });
            }, LOGIN_REMINDER_PATH, "PopupSystem.FacebookLoginReminder", true);
        }

        /// <summary>
        /// The action becomes the path under "me/" and ogDict is sent as the form data; the result
        /// is only logged.
        /// </summary>
        public static void PostOpenGraphStory(string action, Dictionary<string, string> ogDict, float graphApiVersion)
        {
            EnsureLoggedIn(() =>
            {
                var fbController = GameController.Instance.FBController;
                fbController.CheckScope("publish_actions", false, (success, permissions) =>
                {
                    if (success)
                        fbController.API_Me(action, HttpMethod.POST, (r) =>
                        {
                            PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format("Result[OG] - RawResult:{0} Error:{1}", r.RawResult, r.Error));
                        }, ogDict);
                });
            }, LOGIN_REMINDER_PATH, "PopupSystem.FacebookLoginReminder", true);
        }

        /// <summary>
        /// The share name is GameName (with one name substituted) capitalized. A given fDelegate
        /// receives the result unchanged; otherwise a share that succeeded and was not cancelled,
        /// detected by a substring match on the raw result, triggers the "social.share" lobby
        /// action.
        /// </summary>
        public static void ShareStandard(FacebookDelegate<IShareResult> fDelegate = null)
        {
            var shareName = StringUtils.Capitalize((GameName == "chupate") ? "luno" : GameName);

            var feedTitle = Locales.Instance.Get("FacebookFeed.placeholder1-title", shareName);
            var feedDesc = Locales.Instance.Get("FacebookFeed.placeholder1-body", shareName);

            PostFeed(feedTitle, feedDesc, result =>
            {
                if (fDelegate != null)
                    fDelegate(result);
                else if (!result.RawResult.Contains("\"cancelled\":true") && string.IsNullOrEmpty(result.Error))
                    GameClient.Instance.RequestLobbyAction("social.share", 1, -1);
            });
        }

        /// <summary>
        /// Posts through the Graph API feed endpoint instead of a share dialog. Callback runs only
        /// with the Graph result, so if the scope check fails it is never called. The title goes
        /// into "description" and the description into "caption".
        /// </summary>
        public static void PostFeedWithPermission(string title, string description, Action<bool> Callback = null)
        {
            EnsureLoggedIn(() =>
            {
                var fbController = GameController.Instance.FBController;
                fbController.CheckScopeAndRun("publish_actions", false, () =>
                {
                    var link = "https://apps.facebook.com/" + Namespace;
                    var picture = GetGamePictureUrl();
                    fbController.API_Me("feed", HttpMethod.POST, result =>
                    {
                        if (string.IsNullOrEmpty(result.Error))
                        {
                            PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format("Successfully posted feed. Result: {0}", result.RawResult));
                            if (Callback != null)
                                Callback(true);
                        }
                        else
                        {
                            PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format("Error posting feed. Error: {0}", result.Error));
                            if (Callback != null)
                                Callback(false);
                        }
                    }, new Dictionary<string, string>
                    {
                        { "link", link },
                        { "caption", description },
                        { "description", title },
                        { "picture", picture },
                    });
                });
            }, LOGIN_REMINDER_PATH, "PopupSystem.FacebookLoginReminder", false);
        }

        /// <summary>
        /// For example, with content server S and GameName "g" this gives "S/images/logos/g.png".
        /// </summary>
        static string GetGamePictureUrl()
        {
            return string.Format("{0}/images/logos/{1}.png",
                TaldaRio.Settings.DefaultGameServerSettings.Configuration.StaticContentServerUrl, GameName);
        }

        /// <summary>
        /// Defaults are filled inside the callback, only once login is confirmed: the current user
        /// id, the app link built from Namespace, and the game logo.
        /// </summary>
        public static void FeedShare(string toId = null, string link = null, string linkName = "", string linkCaption = "", string linkDescription = "", string pictureUrl = null)
        {
            EnsureLoggedIn(() =>
            {
                toId = toId ?? GetUserId();
                link = link ?? "https://apps.facebook.com/" + Namespace;
                pictureUrl = pictureUrl ?? GetGamePictureUrl();
                FBWrapper.FeedShare(toId, UriUtils.TryParseUri(link), linkName, linkCaption, linkDescription,
                    UriUtils.TryParseUri(pictureUrl), string.Empty, null);
            }, LOGIN_REMINDER_PATH, "PopupSystem.FacebookLoginReminder", false);
        }

        static string GetUserId()
        {
            return FBWrapper.UserId;
        }

        /// <summary>
        /// Reports true when a GET of the "me" node with the given token returns no error within 30
        /// seconds, and false otherwise.
        /// </summary>
        public static void VerifyAccessToken(string token, System.Action<bool> onResult)
        {
            var url = "https://graph.facebook.com/me?access_token={0}".Fmt(token);
            HTTPClient.Instance.Get(url, response =>
            {
                onResult(!response.HasError);
            }, 30f);
        }

        #endregion
    }
}
