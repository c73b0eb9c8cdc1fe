/*
 * Drives the client's connection to the game server as a series of jobs. Each job walks an ordered
 * ConnectionState ladder: platform login, credentials, server configuration, SFS socket, SFS
 * login, user variables and room join. GetConnectionState works out the current rung from held
 * fields and GameClient flags. NextStep hands the job to the connect, disconnect or
 * quick-reconnect step routine, which either moves on at once or waits for an SFS event handler to
 * call NextStep again. Only one job is current at a time, and starting another ends the running
 * one with a false result. Login, Facebook and guest data persist through Prefs, and account
 * matching and guest merging reuse the same jobs to reconnect under another login type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using TaldaRio.Connection.Account;
using TaldaRio.Connection.Match;
using TaldaRio.Extensions;
using TaldaRio.REST;
using TaldaRio.Jobs;
using Sfs2X.Requests;
using UnityEngine;
using Facebook;
using TaldaRio.Connection;
using TaldaRio;

namespace TaldaRio {

public class TalsavikConnection {

    public enum LoginType {
        None, Facebook, GooglePlus, AccountKit, TalsaVik, Guest
    }

    /// <summary>
    /// The rungs are ordered and the code compares them with &lt; and &gt;=, so Connected is the
    /// first rung with a live socket. Reordering the members would change what pause handling,
    /// Retry(LoginType) and the disconnect steps treat as connected.
    /// </summary>
    public enum ConnectionState {
        Disconnected, PlatformLoggedIn, Credentials, Configuration, Connected, LoggedIn, WaitingRoomJoin, Ready
    }

    private static readonly CommonLogCategories CONN_LOG_CATEGORY = CommonLogCategories.Connection;
    public const string LAST_HOST_KEY = "ps.connection.lasthost";

    /// <summary>
    /// Set when a pause disconnect begins and cleared only by the callback of the reconnect started
    /// for that pause. While it is true, a resume is handled even when the state is below
    /// Connected.
    /// </summary>
    public bool IsPausedInProgress { get; private set; }
    public LoginType CurrentLoginType { get; private set; }

    /// <summary>
    /// Holds the error from the latest failed token check in the connect job's PlatformLoggedIn
    /// step. A later successful check does not reset it.
    /// </summary>
    public TalsavikCredentials.Error? LastStatusError;

    private static ConnectionToken currentToken;
    /// <summary>
    /// Created and loaded from Prefs on first read. Every assignment persists the new token at
    /// once, so assigning a token that carries only a login type is also how a stored token is
    /// discarded on disk.
    /// </summary>
    public static ConnectionToken CurrentToken {
        get {
            if (currentToken == null) {
                currentToken = new ConnectionToken();
                currentToken.Load();
            }
            return currentToken;
        }
        set {
            currentToken = value;
            currentToken.Save();
        }
    }

    private static FacebookToken currentFacebookToken;
    /// <summary>
    /// Loaded lazily and persisted on each assignment, like CurrentToken. SentToServer travels with
    /// it, so replacing the token without carrying the flag over makes
    /// UpdateFacebookTokenIfNecessary send it again.
    /// </summary>
    public static FacebookToken CurrentFacebookToken {
        get {
            if (currentFacebookToken == null) {
                currentFacebookToken = new FacebookToken();
                currentFacebookToken.Load();
            }
            return currentFacebookToken;
        }
        set {
            currentFacebookToken = value;
            currentFacebookToken.Save();
        }
    }

    private static GuestInfo currentGuestInfo;
    /// <summary>
    /// Loaded lazily and persisted on assignment. Its Id starts at -1, which the merge logic in
    /// this class treats as "no guest account".
    /// </summary>
    public static GuestInfo CurrentGuestInfo {
        get {
            if (currentGuestInfo == null) {
                currentGuestInfo = new GuestInfo();
                currentGuestInfo.Load();
            }
            return currentGuestInfo;
        }
        set {
            currentGuestInfo = value;
            currentGuestInfo.Save();
        }
    }

    public DeepLink CurrentDeepLink { get; private set; }

    private TalsavikCredentials _currentCredentials;
    /// <summary>
    /// A non-null value is also handed to GameClient. Null clears only the local field, which drops
    /// GetConnectionState back to PlatformLoggedIn, so the next connect step fetches credentials
    /// again.
    /// </summary>
    private TalsavikCredentials currentCredentials {
        get {
            return _currentCredentials;
        }
        set {
            _currentCredentials = value;
            if (value != null) {
                GameClient.Instance.SetCredentials(value);
            }
        }
    }
    /// <summary>
    /// Reads through GameController.Instance.Connection rather than through this, so static callers
    /// see the credentials of the controller's connection object.
    /// </summary>
    public static TalsavikCredentials CurrentCredentials {
        get {
            return GameController.Instance.Connection.currentCredentials;
        }
    }

    private TalsavikConfiguration _currentConfiguration;
    /// <summary>
    /// A non-null value is pushed to GameClient. Null drops the state to Credentials, so the next
    /// connect step requests a configuration again; OnConnection clears it this way after a failed
    /// socket.
    /// </summary>
    private TalsavikConfiguration currentConfiguration {
        get {
            return _currentConfiguration;
        }
        set {
            _currentConfiguration = value;
            if (value != null) {
                GameClient.Instance.SetConfiguration(value);
            }
        }
    }
    public static TalsavikConfiguration CurrentConfiguration {
        get {
            return GameController.Instance.Connection.currentConfiguration;
        }
    }
    /// <summary>
    /// Job is a struct, so the nullable wrapper is what marks "no job". Every assignment, including
    /// NextStep's reassignment of the same job on each step, calls
    /// GameController.OnConnectionJobChanged.
    /// </summary>
    private Job? _currentJob;
    private Job? currentJob {
        get {
            return _currentJob;
        }
        set {
            _currentJob = value;
            GameController.Instance.OnConnectionJobChanged();
        }
    }

    public void SetupCallbacks() {
        // The Configuration and Connected connect steps, and the socket and logout disconnect
        // steps, send a request and return. LoggedIn and WaitingRoomJoin wait for the server. Jobs
        // move on only through these handlers, so they must be registered before the first job
        // starts.
        GameClient client = GameClient.Instance;
        client.RegisterServerListener(this, SFSEvent.SOCKET_ERROR, OnSocketError);
        client.RegisterServerListener(this, SFSEvent.CONNECTION, OnConnection);
        client.RegisterServerListener(this, SFSEvent.CONNECTION_LOST, OnConnectionLost);
        client.RegisterServerListener(this, SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
        client.RegisterServerListener(this, SFSEvent.CONNECTION_RESUME, OnConnectionResume);
        client.RegisterServerListener(this, SFSEvent.LOGIN, OnLogin);
        client.RegisterServerListener(this, SFSEvent.LOGOUT, OnLogout);
        client.RegisterServerListener(this, SFSEvent.LOGIN_ERROR, OnLoginError);
        client.RegisterServerListener(this, "UserVariablesInitialized", OnUserVariablesInitialized);
        client.RegisterServerListener(this, SFSEvent.ROOM_JOIN, OnRoomJoin);
        client.RegisterServerListener(this, SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
    }

    public bool IsConnectionReady() {
        return GetConnectionState() == ConnectionState.Ready;
    }

    public bool HasRunningJob() {
        // True from StartJob until EndJob clears the slot, including while a step waits for an SFS
        // event.
        return _currentJob != null;
    }

    public void HintConnectionLost() {
        PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Connection may be lost"));

        // The maintenance request reports true when the HTTP call fails. The socket is therefore
        // torn down when the server is unreachable or in maintenance, and a reply of no
        // maintenance leaves the connection alone.
        Req.RequestMaintenanceStatus((bool? maintenance) => {
            if (maintenance == null || maintenance.Value) {
                if (currentJob != null) {
                    PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Connection has been lost, but a connection job is already running"));
                }
                else if (GameClient.Instance.IsTheoreticallyConnected) {
                    PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Connection lost and the SFS didn't tell us, disconnecting"));
                    // OfflineDisconnect skips the SFS logout, which could not reach the server,
                    // and closes the socket directly before telling the UI.
                    StartJob(JobType.OfflineDisconnect, _ => ConnectionUI.NotifyConnectionLost());
                }
            }
        });
    }

    /// <summary>
    /// Below Connected there is no socket to protect, so pauses change nothing, except that a resume
    /// still finishes a pause already in progress. A pause drops only
    /// the SFS socket. Requests queued during the pause are replayed once the reconnect job ends,
    /// whatever its result.
    /// </summary>
    public void DisconnectOnApplicationPause(bool pauseStatus) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Pause Status: {0}", pauseStatus));
        // Pausing while at Credentials returns at once. Resuming after a pause disconnect is still
        // handled: the SFS-only disconnect leaves the state at Configuration, below Connected, but
        // IsPausedInProgress is true.
        if (GetConnectionState() < ConnectionState.Connected && (pauseStatus || !IsPausedInProgress)) {
            return;
        }
        if (pauseStatus) {
            IsPausedInProgress = true;
            PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Disconnecting for pause"));
            // SfsOnly stops the disconnect once the socket is gone and keeps credentials and
            // configuration, so the reconnect can go straight to GameClient.Connect.
            ForceDisconnect(DisconnectionFlag.SfsOnly, (_) => {
                // A resume may arrive while this disconnect job is still current, and its Retry is
                // skipped because a job is running. If the scene no longer reports a pause when
                // the disconnect ends, the reconnect is started from here instead.
                GameController.Instance.CurrentScene.Map(s => {
                    if (s.IsPaused == false) {
                        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Reconnecting for pause (from callback)"));
                        Retry((success) => {
                            IsPausedInProgress = false;
                            GameClient.Instance.ProcessPendingPausedRequests();
                        });
                    }
                });
            });
        }
        else {
            PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Reconnecting for pause"));
            // Retry starts a Connect job only when no job is current. If the pause disconnect is
            // still running, this call does nothing and the disconnect callback above reconnects.
            Retry((success) => {
                IsPausedInProgress = false;
                GameClient.Instance.ProcessPendingPausedRequests();
            });
        }
    }

    // Checks token, and if the status is not ok, it reconnects
    public void RetryStatusChecked() {
        // A failed status check leads to Reconnect, which disconnects fully, dropping credentials,
        // configuration and platform login, before retrying. Success retries on top of whatever
        // state is already held.
        Status(LoginType.TalsaVik, (success) => {
            if (success) {
                Retry(null);
            }
            else {
                Reconnect(DisconnectionFlag.None);
            }
        });
    }

    public void Retry(Action<bool> Callback = null) {
        // Does nothing while any job is current, and in that case the callback is never invoked.
        // Retry calls made from job callbacks work because EndJob clears the slot before calling
        // back.
        if (currentJob == null) {
            StartJob(JobType.Connect, Callback);
        }
    }

    public void Retry(LoginType loginType, Action<bool> Callback = null) {
        // When the type changes, a stored token of another type is replaced by an empty one for
        // the new type. The connect job then requests fresh credentials instead of checking a
        // token issued for the old platform.
        if (loginType != CurrentLoginType) {
            // Login type changed
            CurrentLoginType = loginType;

            if (CurrentLoginType != CurrentToken.LoginType) {
                CurrentToken = new ConnectionToken(CurrentLoginType);
            }
            // At Connected or above, a full Disconnect drops credentials and configuration on the
            // way down. Its callback runs after EndJob has cleared the slot, so the nested Retry
            // starts the Connect job. Below Connected only the credentials need dropping, which
            // brings the state down to PlatformLoggedIn or lower.
            if (GetConnectionState() >= ConnectionState.Connected) {
                StartJob(JobType.Disconnect, _ => { Retry(Callback); });
            }
            else {
                currentCredentials = null;
                StartJob(JobType.Connect, Callback);
            }
        }
        else {
            CurrentLoginType = loginType;
            Retry(Callback);
        }
    }

    #region Host Migration

    public void MigrateHost(HostItem target, Action<bool> callback = null) {
        // A null callback becomes a no-op so the branches below can invoke it without checks.
        callback = callback ?? delegate(bool _) {};
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Migrating to host {0} ({1})", target.Id, target.Host));
        // The configuration for the target host is fetched first, so a failed request leaves the
        // current socket untouched. After the SFS-only disconnect the credentials remain and the
        // new configuration is installed and pushed to GameClient. The MigrateHost job, which
        // shares the connect steps, therefore starts at Configuration and opens a socket to the
        // new host.
        TaldaRio.Connection.ConfigurationRequester.RequestConfiguration(configuration => {
                PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Received new configuration"));
                StartJob(JobType.SfsDisconnect, (ok) => {
                    if (ok) {
                        currentConfiguration = configuration;
                        StartJob(JobType.MigrateHost, callback);
                    }
                    else {
                        callback.Invoke(false);
                    }
                });
            }, maintenance => {
                ConnectionUI.NotifyConfigurationFailed(maintenance);
            }, target);
    }

    #endregion Host Migration

    #region Match

    /// <summary>
    /// The matcher gets the current TalsaVik token and reports through onSuccess with the matched
    /// account's credentials or through onError. MatchAccount supplies both handlers.
    /// </summary>
    public delegate void AccountMatcher(string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError);

    // Attempts to login into this account with a different login type
    public void MatchFacebookAccount(Action<bool> onCompleted = null) {
        // SafeInvoke tolerates a null onCompleted, so every branch below reports through this
        // wrapper.
        Action<bool> doComplete = (sucess) => { onCompleted.SafeInvoke(sucess); };

        if (CurrentLoginType == LoginType.Facebook) {
            // Already on Facebook there is nothing to match; this only makes sure the SDK has a
            // logged-in account, with input blocked until either outcome.
            Scene.BlockInputStatic();
            FacebookAuthentication.WithLoggedInAccount(
                token => {
                    Scene.UnblockInputStatic();
                    doComplete(true);
                },
                error => {
                    Scene.UnblockInputStatic();
                    doComplete(false);
                });
        }
        // Guest is the only mechanism that supports the new FB match (over the login type changes).
        else if (CurrentLoginType == LoginType.Guest) {
            MatchFacebookAccount(GetFacebookAccountMatcher(), doComplete);
        }
        else {
            LegacyMatchFacebookAccount(doComplete);
        }
    }

    // This only works when the current login type is Facebook
    public void RefreshFacebookToken(AccessToken token) {
        // The old token is kept so CompareFacebookTokens can carry the sent flag over. The
        // property setter persists the new token before the comparison, and the comparison saves
        // it again with the flag settled.
        FacebookToken oldToken = CurrentFacebookToken;
        CurrentFacebookToken = new FacebookToken(token.TokenString, FacebookAuthentication.GetExpirationDate(token));
        CompareFacebookTokens(oldToken, CurrentFacebookToken);
        UpdateFacebookTokenIfNecessary();
    }

    private IAccountMatcher GetFacebookAccountMatcher() {
        // Builds a new matcher with new provider and server-authentication objects on each call.
        return new FacebookAccountMatcher(new FacebookAuthenticationProvider(), new FacebookServerAuthentication());
    }

    private void MatchFacebookAccount(IAccountMatcher accountMatcher, Action<bool> OnCompleted) {
        // The matcher reports whether accounts were merged, what to do next, and the merge result.
        // Staying in the current account only reports back. Otherwise the client disconnects fully
        // and logs back in as Facebook, then reloads the scene on success or returns to login on
        // failure.
        accountMatcher.MatchAccount(currentCredentials, (accountsMerged, nextAction, mergeResult) => {
            CurrentGuestInfo.LastMergeResult = mergeResult;
            if (nextAction == MatchAction.STAYS_IN_CURRENT_ACCOUNT) {
                OnCompleted.SafeInvoke(accountsMerged);
            } else {
                // Set before the Save below so the post-merge flag is stored even though the
                // reconnect finishes later.
                CurrentGuestInfo.ShouldKnockPostMergeCampaign = accountsMerged;
                
                ForceDisconnect(DisconnectionFlag.None, success => {
                    if (success) {
                        Retry(LoginType.Facebook, (successFB) => {
                            OnCompleted.SafeInvoke(successFB);
                            if (successFB) {
                                Scene.ReloadScene();
                            } else {
                                Scene.BackToLogin();
                            }
                        });
                    }
                    else {
                        // The disconnect failed, so the caller hears false and the scene is
                        // reloaded with a login error shown, without switching the login type.
                        OnCompleted.SafeInvoke(false);

                        this.WithAnyScene(s => s.SetFrontendError(Locales.Instance.Get("PSLoginError.error3"), -1, false, false));
                        Scene.ReloadScene();
                    }
                });
            }
            // This logging and the Save run as soon as the branch is chosen, before the
            // asynchronous disconnect completes. LastMergeResult and ShouldKnockPostMergeCampaign
            // are therefore persisted even if the reconnect never finishes.
            PSLog.E(CommonLogCategories.RESTClient).Invoke(PSLog.Format("MatchFacebookAccount --- CurrentGuestInfo: '{0}'", MaskToken(CurrentGuestInfo.Token)));
            CurrentGuestInfo.Save();
        });
    }

    public void LegacyMatchFacebookAccount(Action<bool> onCompleted = null) {
        // The Facebook account is obtained first, then the server is asked to link it with the
        // current TalsaVik token. onCompleted is called right after the matching MatchAccount
        // handler, before the reconnect that MatchAccount starts on success has finished.
        MatchAccount(LoginType.Facebook, (talsavikToken, onSuccess, onError) => {
            FacebookAuthentication.WithLoggedInAccount(
                token => {
                    PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Facebook token ok (matching)"));
                    FacebookAuthentication.MatchFacebookAccount(token, talsavikToken,
                        cred => {
                            onSuccess(cred);
                            if (onCompleted != null) onCompleted(true);
                        },
                        error => {
                            onError(error);
                            if (onCompleted != null) onCompleted(false);
                        });
                }, error => {
                    onError(error);
                    if (onCompleted != null) onCompleted(false);
                }
            );
        });
    }

    public void MatchGPlusAccount() {
        // Same shape as the legacy Facebook match, using Google+ credentials. No completion
        // callback is offered, so failures surface only through ConnectionUI.
        MatchAccount(LoginType.GooglePlus, (talsavikToken, onSuccess, onError) => {
            GPlusAuthentication.WithLoggedInAccount(
                delegate(GPlusAuthentication.GPlusCredentials gpc) {
                    PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "GooglePlus token ok (matching)"));
                    GPlusAuthentication.MatchGPlusAccount(
                        gpc,
                        talsavikToken,
                        onSuccess,
                        onError);
                }, delegate (TalsavikCredentials.Error error) {
                    onError(error);
                });
        });
    }

    private void MatchAccount(LoginType loginType, AccountMatcher matcher) {
        // Without a TalsaVik token there is nothing to link. The match is abandoned with a warning
        // and the matcher is never called.
        string talsavikToken = currentCredentials != null ? currentCredentials.TalsavikToken : null;
        if (string.IsNullOrEmpty(talsavikToken)) {
            PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Cannot match account because talsavikToken is null or empty"));
            return;
        }

        // Captured before matching so the previous platform's login can be cleared after the type
        // changes.
        LoginType prevLoginType = CurrentLoginType;

        matcher(talsavikToken,
            (credentials) => {
                // The Disconnect job nulls the configuration on its way down, so a copy is kept to
                // skip a new configuration request on the reconnect.
                TalsavikConfiguration configuration = currentConfiguration;
                ClearToken(prevLoginType, delegate {
                    StartJob(JobType.Disconnect, (ok) => {
                        if (ok) {
                            // Credentials and configuration are restored after the disconnect, but
                            // platformHasLoggedIn was cleared. The Connect job therefore redoes
                            // only the platform login and then goes straight to Configuration to
                            // open the socket.
                            CurrentLoginType = loginType;
                            currentCredentials = credentials;
                            currentConfiguration = configuration;

                            StartJob(JobType.Connect, (_) => {
                                PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Successfully matched account"));
                                Scene.ReloadScene();
                            });
                        } else {
                            PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Account matching aborted, reconnecting just in case"));
                            // A failed disconnect leaves the old login type and credentials, and
                            // Retry tries to reach Ready with them.
                            Retry();
                        }
                    });
                });
            },
            (error) => {
                ConnectionUI.NotifyCredentialsFailed(loginType, error);
            });
    }

    #endregion // Match

    private void CompareFacebookTokens(FacebookToken previousToken, FacebookToken newToken) {
        // If the old token "A" was sent and the new token is also "A", SentToServer stays true. A
        // new token "B", or an invalid old token, gives false, so UpdateFacebookTokenIfNecessary
        // sends it.
        newToken.SentToServer = previousToken.Token.IsValid() && previousToken.Token.Equals(newToken.Token) && previousToken.SentToServer;
        newToken.Save();
    }

    private void UpdateFacebookTokenIfNecessary() {
        // The token is sent only while logged in through Facebook with a valid TalsaVik token and
        // a valid, unsent Facebook token. The connect job also calls this at its Connected step,
        // so an unsent token is tried again on each connection.
        if (CurrentLoginType == LoginType.Facebook && CurrentToken.Token.IsValid() && CurrentFacebookToken.Token.IsValid() && !CurrentFacebookToken.SentToServer) {
            var api = new FacebookAccountApi();
            api.UpdateFacebookToken(CurrentFacebookToken.Token, CurrentFacebookToken.Expiration, new UpdateFacebookTokenListener(this));
        }
    }

    private void OnUpdateFacebookTokenSuccess() {
        // The token is marked sent only on success. Errors are only logged, so the flag stays
        // false and the next call tries again.
        CurrentFacebookToken.SentToServer = true;
        CurrentFacebookToken.Save();
    }

    private void OnUpdateFacebookTokenError(ApiError error) {
        PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format("Error updating Facebook token: {0}", error.Message));
    }

    public void UpdateDeepLink() {
        // Captures the deep link present now. The connect job's Connected step marks it as sent
        // once the SFS login request goes out.
        CurrentDeepLink = DeepLink.GetCurrent();
    }

    public void Status(Action<bool> callback) {
        Status(CurrentLoginType, callback);
    }

    public void TokenStatus(Action<bool, TalsavikCredentials.Error?> Callback) {
        // An invalid stored token reports false with no error, which the connect step takes as a
        // cue to fetch new credentials.
        if (!CurrentToken.Token.IsValid()) {
            Callback(false, default(TalsavikCredentials.Error?));
            return;
        }
        var tokenChecker = new TalsavikTokenStatusChecker();

        tokenChecker.TokenStatus(
            CurrentToken.Token,
            credentials => {
                // On success the returned credentials become current and reach GameClient through
                // the setter. This moves the connect job from PlatformLoggedIn to Credentials.
                currentCredentials = credentials;

                if (credentials.GuestToken.IsValid()) {
                    SaveGuestInfoIfNecessary(credentials.IdUser, credentials.GuestToken);
                }

                Callback(true, null);
            },
            error => {
                Callback(false, error);
            });
    }
    
    private void SaveGuestInfoIfNecessary(long id, string token) {
        // Records the guest id and token only when no guest token is saved yet, so this method
        // never overwrites a stored guest identity. The new GuestInfo resets every flag, and the
        // property setter persists it.
        if (ShouldSaveGuestInfo()) {
            PSLog.E(CommonLogCategories.RESTClient).Invoke(PSLog.Format("Saving guest info from {0}:{1} to {2}:{3}", CurrentGuestInfo.Id, MaskToken(CurrentGuestInfo.Token), id, MaskToken(token)));
            CurrentGuestInfo = new GuestInfo {
                Id = id,
                Token = token,
                ShouldAskForMerge = false
            };
        }
    }
    
    private bool ShouldSaveGuestInfo() {
        return CurrentGuestInfo.Token.IsNotValid();
    }

    private static string MaskToken(string token) {
        // Logs show only whether a token exists, never its value.
        return string.IsNullOrEmpty(token) ? "<none>" : "***";
    }

    public void Status(LoginType loginType, Action<bool> callback) {
        // Facebook needs an initialized SDK and a ready Facebook session. Guest only checks for a
        // valid stored token, with no server call. The other types ask their own authentication
        // service.
        switch (loginType) {
            case LoginType.Facebook:
                FacebookAuthentication.WithInitializedSDK(
                    ok => {
                        callback(ok && FacebookAuthentication.IsFacebookReady());
                    });
                break;
            case LoginType.AccountKit:
                AccountKitAuthentication.Status(
                    authCode => {
                        callback(true);
                    },
                    error => {
                        callback(false);
                    });
                break;
            case LoginType.GooglePlus:
                GPlusAuthentication.Status(
                    gpc => {
                        callback(true);
                    },
                    () => {
                        callback(false);
                    });
                break;
            case LoginType.TalsaVik:
                TalsavikAuthentication.Status(
                    credentials => {
                        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik status ok"));
                        callback(true);
                    },
                    error => {
                        PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik status error: {0}", error.DebugText()));
                        callback(false);
                    });
                break;
            case LoginType.Guest:
                callback(CurrentToken.Token.IsValid());
                break;
        }
    }

    private void ClearToken(LoginType loginType, System.Action callback) {
        // The stored connection token is reset before any platform cleanup. Each branch then calls
        // callback, the TalsaVik branch from both logout outcomes, so the chain in ClearTokensFor
        // keeps going after an error.
        CurrentToken = new ConnectionToken(CurrentLoginType);
        switch (loginType) {
            case LoginType.Facebook:
                if (FacebookAuthentication.IsFacebookReady()) {
                    PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Cleared facebook token"));
                    FacebookAuthentication.DestroyToken();
                }
                callback();
                break;
            case LoginType.AccountKit:
                PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Cleared AccountKit account"));
                AccountKitAuthentication.ClearToken();
                // Also removes the saved username that the AccountKit credential request falls
                // back on.
                PlayerPrefs.DeleteKey("savedUsername");
                callback();
                break;
            case LoginType.GooglePlus:
                if (GPlusAuthentication.IsConnected()) {
                    PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Cleared Google+ account"));
                    GPlusAuthentication.Disconnect();
                }
                callback();
                break;
            case LoginType.TalsaVik:
                TalsavikAuthentication.Logout(
                    () => {
                        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik logout ok"));
                        callback();
                    },
                    error => {
                        PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik logout error: {0}", error.DebugText()));
                        callback();
                    });
                break;
            default:
                callback();
                break;
        }
    }

    public void ClearAllTokens(Action callback = null) {
        // Id -1 means no guest account. A known guest id arms the merge check that the next
        // Facebook login runs in the Credentials step.
        CurrentGuestInfo.ShouldAskForMerge = CurrentGuestInfo.Id != -1;
        CurrentGuestInfo.Save();

        // Copied into a mutable list that ClearTokensFor consumes from the end.
        List<LoginType> pendingLoginTypes = new List<LoginType>();
        foreach (LoginType loginType in typeof(LoginType).EnumValues()) {
            pendingLoginTypes.Add(loginType);
        }
        ClearTokensFor(pendingLoginTypes, callback);
    }

    private void ClearTokensFor(List<LoginType> pendingLoginTypes, Action callback = null) {
        // Clears one type at a time and removes an entry only after its callback fires, so
        // asynchronous logouts never overlap. With [A, B, C]: C is cleared and the list becomes
        // [A, B], then B leaves [A], then A leaves [] and callback runs. A null or empty list
        // calls callback at once.
        if (pendingLoginTypes != null && pendingLoginTypes.Count > 0) {
            LoginType loginType = pendingLoginTypes[pendingLoginTypes.Count - 1];
            ClearToken(loginType, () => {
                    if (pendingLoginTypes.Count > 0) {
                      pendingLoginTypes.RemoveAt(pendingLoginTypes.Count - 1);
                    }
                    ClearTokensFor(pendingLoginTypes, callback);
                });
        }
        else {
            callback.SafeInvoke();
        }
    }

    public void ForceDisconnect(DisconnectionFlag flag = DisconnectionFlag.None, Action<bool> callback = null) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "ForceDisconnect requested, flag: {0}", flag));
        bool willTravelToLogin = false;
        bool silent = false;
        Scene currentScene = GameController.GetCurrentScene();
        // GoToLogin matters only when not already on the login scene. Input is blocked, the
        // loading popup is suppressed, and onFinished moves to the login scene when the job ends,
        // whatever its result.
        if (flag.GoToLogin()) {
            if (currentScene == null || (currentScene != null && currentScene.IsLogin == false)) {
                if (currentScene) {
                    currentScene.BlockInputMutex();
                }
                willTravelToLogin = true;
                silent = true;
            }
        }

        Action<bool> onFinished = (result) => {
            if (willTravelToLogin) {
                GameClient.Instance.Player.UserVariables.EmptyUser();
                // The scene is looked up again because it may have changed while the job ran.
                // Without a scene, the move goes through Traveler directly.
                currentScene = GameController.GetCurrentScene();
                if (currentScene != null) {
                    currentScene.TravelToScene(ProjectSettings.GetInstance().SceneSettings.LoginScene.Name);
                } else {
                    Traveler.TravelToScene(Traveler.TravelConfig.Default(ProjectSettings.GetInstance().SceneSettings.LoginScene.Name));
                }
            }
            if (callback != null) {
                callback(result);
            }
        };

        // SfsOnly keeps credentials and configuration. Otherwise everything down to the platform
        // login is dropped.
        var jobType = flag.SfsOnly() ? JobType.SfsDisconnect : JobType.Disconnect;

        if (flag.ClearToken()) {
            // Token clearing finishes before the job starts: the stored token, device
            // identification data and every platform token are wiped, then the disconnect runs.
            CurrentToken = new ConnectionToken(CurrentLoginType);
            DeviceIdentification.ClearSavedData();

            ClearAllTokens(() => {
                StartJob(jobType, onFinished, silent);
            });
        } else {
            StartJob(jobType, onFinished, silent);
        }
    }

    public void SimulateConnectionRetry() {
        // Runs the quick-reconnect path without an SFS retry event. Unless the state is already
        // Ready, it arms the abort timer, and the next step ends the job and reports the
        // connection lost unless the state has reached Ready by then.
        StartJob(JobType.QuickReconnect);
    }

    #region Connection state

    private ConnectionState GetConnectionState() {
        // The first failing check names the state. With platform login, credentials and
        // configuration held but the socket down, the result is Configuration. With the socket up
        // and the user logged in but not yet in a room, it is WaitingRoomJoin.
        if (platformHasLoggedIn == false) {
            return ConnectionState.Disconnected;
        }
        else if (currentCredentials == null) {
            return ConnectionState.PlatformLoggedIn;
        }
        else if (currentConfiguration == null) {
            return ConnectionState.Credentials;
        }
        else if (GameClient.Instance.IsConnected == false) {
            return ConnectionState.Configuration;
        }
        else if (GameClient.Instance.IsLoggedIn == false) {
            return ConnectionState.Connected;
        }
        else if (GameClient.Instance.UserVariablesInitialized == false) {
            return ConnectionState.LoggedIn;
        }
        else if (GameClient.Instance.IsInRoom == false) {
            return ConnectionState.WaitingRoomJoin;
        }
        else {
            return ConnectionState.Ready;
        }
    }

    #endregion // Connection state

    #region Jobs

    /// <summary>
    /// A job's identity is its JobId alone. Copies held by listeners compare equal to the current
    /// job, while a newer job of the same type does not, which is how NextStep turns away stale
    /// steps.
    /// </summary>
    private struct Job {
        /// <summary>
        /// A static counter shared by all jobs and never reset, so each job started in the process
        /// gets a new id.
        /// </summary>
        private static long JobIdGen = 0;

        public readonly long JobId;
        public readonly JobType JobType;
        public readonly Action<bool> Callback;

        public Job(JobType type, Action<bool> callback) {
            JobId = JobIdGen++;
            JobType = type;
            // A null callback becomes a no-op, so EndJob and NextStep can invoke it
            // unconditionally.
            Callback = callback ?? delegate(bool _) {};
        }

        public static bool operator ==(Job a, Job b) {
            return a.JobId == b.JobId;
        }
        public static bool operator !=(Job a, Job b) {
            return a.JobId != b.JobId;
        }

        override public bool Equals(System.Object obj) {
            return obj is Job && JobId == ((Job) obj).JobId;
        }

        public override int GetHashCode() {
            return JobId.GetHashCode() + JobType.GetHashCode();
        }
    }

    /// <summary>
    /// Disconnect is 4, SfsDisconnect is 12 = 4 + 8, and OfflineDisconnect is 20 = 4 + 16. Each
    /// disconnect variant is therefore Disconnect plus the SFS_ONLY or OFFLINE value that
    /// NextDisconnectStep tests with Has.
    /// </summary>
    public enum JobType : byte {
        Connect             = 1,
        MigrateHost         = 3,
        QuickReconnect      = 11,
        Disconnect          = 4,
        SfsDisconnect       = 12,
        OfflineDisconnect   = 20,
    }

    /// <summary>
    /// RECONNECTION works out to 1 + 2 = 3, the same value as MigrateHost. SFS_ONLY is 12 - 4 = 8
    /// and OFFLINE is 20 - 4 = 16.
    /// </summary>
    private const byte CONNECTION = (byte)JobType.Connect;
    private const byte RECONNECTION = CONNECTION + 2; // connection flag + 2
    private const byte DISCONNECTION = (byte)JobType.Disconnect;
    private const byte SFS_ONLY = (byte)(JobType.SfsDisconnect - JobType.Disconnect);
    private const byte OFFLINE = (byte)(JobType.OfflineDisconnect - JobType.Disconnect);

    private void StartJob(JobType type, Action<bool> callback = null, bool silent = false) {
        // The popup opens only when the call is not silent and the job is new or of another type,
        // so restarting the same type keeps the popup already showing.
        if (silent == false && (currentJob == null || currentJob.Value.JobType != type)) {
            ConnectionUI.OpenLoadingPopup(type);
        }

        // The running job's callback gets false while the slot is empty. If that callback starts
        // its own job, the job created below replaces it, and its later steps are turned away by
        // NextStep.
        if (currentJob != null) {
            EndJob(false);
        }

        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "StartJob {0}", type));
        Job job = new Job(type, callback); // must be before setting currentJob.
        currentJob = job;
        NextStep(job, true);
    }

    private void EndJob(bool result) {
        // The slot is cleared before the callback runs, so the callback can start the next job.
        // Reconnect and Retry(LoginType) rely on this to chain a Connect job after a disconnect.
        if (currentJob != null) {
            PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "EndJob {0}", currentJob.Value.JobType));
            Action<bool> callbackAux = currentJob.Value.Callback;
            currentJob = null;
            callbackAux(result);
        }
        else {
            PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "EndJob: no job!"));
        }
    }

    private void NextStep(Job job, bool firstStep = false) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "NextStep (job: {0}) reached {1}", job.JobType, GetConnectionState()));
        // A step that arrives after another job took over is dropped with a false result instead
        // of driving the state machine.
        if (currentJob != null && !currentJob.Value.Equals(job)) {
            PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Inconsistent connection jobs, running:{0} current:{1}", job.JobType, currentJob.Value.JobType));
            job.Callback(false);
            return;
        }

        // If the job had already ended, the passed job becomes current again. The setter also
        // notifies GameController on every step.
        currentJob = job; // must be before starting next step.
        switch (job.JobType) {
            case JobType.Connect:
            case JobType.MigrateHost:
                NextConnectStep(job, firstStep);
                break;
            case JobType.Disconnect:
            case JobType.SfsDisconnect:
            case JobType.OfflineDisconnect:
                NextDisconnectStep(job, firstStep);
                break;
            case JobType.QuickReconnect:
                NextQuickReconnectStep(job, firstStep);
                break;
        }
    }

    #region Connect job

    /// <summary>
    /// Static, so platform login outlives replacement of this object. Only LogoutFromPlatform and a
    /// failed platform login reset it, and it alone separates Disconnected from PlatformLoggedIn.
    /// </summary>
    private static bool platformHasLoggedIn = false;

    private void NextConnectStep(Job job, bool firstStep) {
        // Each case does one rung's work. Rungs that finish synchronously call NextStep directly.
        // Configuration and Connected send a request and return, and LoggedIn and WaitingRoomJoin
        // wait, so the job resumes only when OnConnection, OnLogin or OnRoomJoin call NextStep.
        switch (GetConnectionState()) {
            case ConnectionState.Disconnected:
                LoginWithPlatform(ok => {
                    PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format("Login with platform: {0}", ok ? "SUCCESS" : "FAILED"));
                    platformHasLoggedIn = ok;
                    if (ok) {
                        NextStep(job);
                    }
                    else {
                        // A failed platform login also clears platform state, so the next Retry
                        // starts again from Disconnected.
                        LogoutFromPlatform();
                        ConnectionUI.NotifyPlatformAuthFailed(CurrentLoginType);
                        EndJob(false);
                    }
                });
                break;
            case ConnectionState.PlatformLoggedIn:
                // A guest login without a usable guest connection token adopts the saved guest
                // token and re-enters this step, which then takes the token-check branch below.
                if (CurrentLoginType == LoginType.Guest && (CurrentToken.LoginType != LoginType.Guest || CurrentToken.Token.IsNotValid())) {
                    if (CurrentGuestInfo.Token.IsValid()) {
                        CurrentToken = new ConnectionToken(LoginType.Guest, CurrentGuestInfo.Token);
                        NextStep(job);
                        return;
                    }
                }
                if (CurrentToken.Token.IsValid()) {
                    TokenStatus((tokenOk, error) => {
                        if (error != null) {
                            LastStatusError = error;
                            // Network or maintenance errors keep the token and offer a retry that
                            // reuses this job's callback. Any other error discards the token only
                            // when it is reported invalid, and for guests also wipes the saved
                            // guest identity.
                            if (error.IsNetworkError() || error.IsMaintenanceError()) {
                                EndJob(false);
                                ConnectionUI.NotifyNetworkError(() => { Retry(job.Callback); });
                            }
                            else {
                                bool invalidToken = error.IsInvalidToken();
                                CurrentToken = invalidToken ? new ConnectionToken(CurrentLoginType) : CurrentToken;

                                if (CurrentLoginType == LoginType.Guest && invalidToken) {
                                    CurrentGuestInfo = new GuestInfo();
                                }
                                
                                EndJob(false);
                                ConnectionUI.NotifyCredentialsFailed(CurrentLoginType, error.Value);
                            }
                            return;
                        }
                        // After a successful check TokenStatus has set the credentials, so
                        // NextStep moves on to Credentials. A false without an error resets the
                        // token, and the re-entered step fetches new credentials through
                        // GetCredentials.
                        if (tokenOk) {
                            NextStep(job);
                        } else {
                            CurrentToken = new ConnectionToken(CurrentLoginType);
                            NextStep(job);
                        }
                    });
                }
                else {
                    // With no token, credentials are requested from the platform. The returned
                    // TalsaVik token is stored so the next connection can take the token-check
                    // path.
                    GetCredentials((credentials, error) => {
                        if (error != null) {
                            ConnectionUI.NotifyCredentialsFailed(CurrentLoginType, error.Value);
                            EndJob(false);
                            return;
                        }
                        currentCredentials = credentials;
                        CurrentToken = new ConnectionToken(CurrentLoginType, currentCredentials.TalsavikToken);

                        if (credentials.GuestToken.IsValid()) {
                            SaveGuestInfoIfNecessary(credentials.IdUser, credentials.GuestToken);
                        }

                        NextStep(job);
                    });
                }
                break;
            case ConnectionState.Credentials:
                // A Facebook login with a pending merge and a known guest id runs the merge check
                // instead of fetching configuration. The merge handlers call NextStep, which comes
                // back here with the flag cleared and then requests configuration.
                if (CurrentLoginType == LoginType.Facebook && CurrentGuestInfo.ShouldAskForMerge && CurrentGuestInfo.Id != -1) {
                    CheckUnmergedGuestAccount(job, CurrentFacebookToken);
                } else {
                    TaldaRio.Connection.ConfigurationRequester.RequestConfiguration(configuration => {
                            currentConfiguration = configuration;
                            NextStep(job);
                        }, error => {
                            EndJob(false);
                            ConnectionUI.NotifyConfigurationFailed(error);
                        }, null);
                }
                break;
            case ConnectionState.Configuration:
                // The merge flag is armed on every guest connection and cleared on every other
                // one, and the guest's token is recorded. A later Facebook login then runs the
                // unmerged-guest check in the Credentials step.
                CurrentGuestInfo.ShouldAskForMerge = CurrentLoginType == LoginType.Guest;
                if(CurrentLoginType == LoginType.Guest) {
                    CurrentGuestInfo.Token = CurrentToken.Token;
                }
                CurrentGuestInfo.Save();
                // Returns at once; the job continues in OnConnection when SFS reports the socket
                // result.
                GameClient.Instance.Connect();
                break;
            case ConnectionState.Connected:
                // The configuration is cached only once the socket is up. The login continues in
                // OnLogin, and a send that fails ends the job with a network error.
                UpdateFacebookTokenIfNecessary();
                currentConfiguration.SaveCache();
                if (GameClient.Instance.SendLogin()) {
                    if (CurrentDeepLink != null) {
                        CurrentDeepLink.SentToSFS = true;
                    }
                }
                else {
                    PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Could not send login request, (connection error?)"));
                    EndJob(false);
                    ConnectionUI.NotifyNetworkError();
                }
                break;
            // Nothing to do here: OnUserVariablesInitialized sends client ready, and OnRoomJoin or
            // OnRoomJoinError advance the job.
            case ConnectionState.LoggedIn:
                break;
            case ConnectionState.WaitingRoomJoin:
                break;
            case ConnectionState.Ready:
                // Closes the loading UI before the job's callback runs in EndJob.
                ConnectionUI.JobFinished();
                EndJob(true);
                break;
        }
    }

    private void GetCredentials(Action<TalsavikCredentials, TalsavikCredentials.Error?> Callback) {
        // Merges the split success and error callbacks into one, where one argument is the result
        // and the other is null.
        RequestCredentials(CurrentToken.Token, CurrentLoginType,
            (credentials) => {
                Callback(credentials, null);
            },
            (error) => {
                Callback(null, error);
            });
    }

    private void LoginWithPlatform(Action<bool> Callback) {
        // The Facebook SDK is initialized for every login type, so an SDK failure fails platform
        // login for all of them. Facebook with a valid stored TalsaVik token needs no fresh
        // Facebook login.
        FacebookAuthentication.WithInitializedSDK(
            ok => {
                if (ok) {
                    switch (CurrentLoginType) {
                        case LoginType.Facebook:
                            if (CurrentToken.Token.IsValid()) {
                                Callback(true);
                            }
                            else {
                                FacebookAuthentication.WithLoggedInAccount(
                                    token => {
                                        if (token.IsNull()) {
                                            PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format("Facebook token is null!"));
                                            Callback(false);
                                        }
                                        else {
                                            Callback(true);
                                        }
                                    },
                                    error => {
                                        Callback(false);
                                    }
                                );
                            }
                            break;
                        case LoginType.Guest:
                            Callback(true);
                            break;
                        default:
                            Callback(true);
                            break;
                    }
                }
                else {
                    PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format("Error initializing Facebook SDK"));
                    Callback(false);
                }
            }
        );
    }

    private void LogoutFromPlatform() {
        // Only Facebook keeps platform-side state here, but every type resets platformHasLoggedIn.
        switch (CurrentLoginType) {
            case LoginType.Facebook:
                CurrentFacebookToken = new FacebookToken();
                FacebookAuthentication.DestroyToken();
                break;
        }
        platformHasLoggedIn = false;
    }

    #region Unmerged guest account

    private void CheckUnmergedGuestAccount(Job job, FacebookToken facebookToken) {
        // Asks the server whether the Facebook account has a guest account to merge. The listener
        // carries the job so the answer resumes this same connect job.
        var api = new FacebookAccountApi();
        api.CheckUserExists(facebookToken.Token, new UserExistsListener(this, job));
    }

    private void OnUserExistsError(ApiError error) {
        EndJob(false);
        ConnectionUI.NotifyNetworkError();
    }

    private void OnUserExistsResponse(UserExistsResponse response, Job job) {
        // Any response other than NOTHING_TO_MERGE starts a Facebook login to settle the merge.
        // NOTHING_TO_MERGE clears the flag, so the re-entered Credentials step fetches
        // configuration.
        if (response != UserExistsResponse.NOTHING_TO_MERGE) {
            MergeGuestAccount(response, job);
        } else {
            PSLog.E(CommonLogCategories.RESTClient).Invoke(PSLog.Format("OnUserExistsResponse ---- CurrentGuestInfo.Token: '{0}'", MaskToken(CurrentGuestInfo.Token)));
            CurrentGuestInfo.ShouldAskForMerge = false;
            CurrentGuestInfo.Save();
            NextStep(job);
        }
    }

    private void MergeGuestAccount(UserExistsResponse response, Job job) {
        FacebookAuthenticationProvider provider = new FacebookAuthenticationProvider();
        // The response is stored and saved before logging in, so it persists even if the Facebook
        // login fails.
        CurrentGuestInfo.LastMergeResult = response;
        PSLog.E(CommonLogCategories.RESTClient).Invoke(PSLog.Format("MergeGuestAccount ---- CurrentGuestInfo.Token: '{0}'", MaskToken(CurrentGuestInfo.Token)));
        CurrentGuestInfo.Save();
        provider.Login(
          new FacebookAuthenticationListener(this, job, GetMergeAction(response))
        );
    }

    private void OnFacebookAuthentication(FacebookAuthenticationProvider provider, IAuthenticationCredential credential, Job job, FacebookAuthentication.MergeAction mergeAction) {
        FacebookServerAuthentication authentication = new FacebookServerAuthentication();
        // Accepting requests TalsaVik credentials that link the Facebook account with the guest
        // id. Declining logs out of Facebook and disconnects fully, and that StartJob ends the
        // waiting connect job with false.
        ConnectionUI.NotifyMergeAction(mergeAction, (merge) => {
            if (merge) {
                authentication.RequestCredentials((IFacebookAccessToken)credential, null, CurrentGuestInfo.Id,
                    new FacebookServerAuthenticationListener(this, job)
                );
            }
            else {
                Scene.BlockInputStatic();
                provider.Logout();
                ForceDisconnect(DisconnectionFlag.None, success => {
                    Scene.UnblockInputStatic();
                    if (!success) {
                        ConnectionUI.NotifyNetworkError();
                    }
                });
            }
        });
    }

    private void OnFacebookError(IAuthenticationError error) {
        EndJob(false);
        ConnectionUI.NotifyNetworkError();
    }

    #endregion

    private FacebookAuthentication.MergeAction GetMergeAction(UserExistsResponse response) {
        // EXIST_USER_VIDEOGAME or EXIST_USER_MERGED give SHOULD_ASK. Any other response that
        // reaches here gives SHOULD_MERGE.
        if (response == UserExistsResponse.EXIST_USER_VIDEOGAME || response == UserExistsResponse.EXIST_USER_MERGED) {
            return FacebookAuthentication.MergeAction.SHOULD_ASK;
        }
        return FacebookAuthentication.MergeAction.SHOULD_MERGE;
    }

    private void OnCredentialsReceived(TalsavikCredentials credentials, Job job) {
        // The pending merge flag is cleared and the merged account's TalsaVik token replaces the
        // stored one. NextStep re-enters Credentials, which now requests configuration.
        CurrentGuestInfo.ShouldAskForMerge = false;
        PSLog.E(CommonLogCategories.RESTClient).Invoke(PSLog.Format("111 OnCredentialsReceived ---- CurrentLoginType: '{0}' , CurrentGuestInfo.Token: '{1}', CurrentToken.Token: '{2}'",
        CurrentLoginType.ToString(), MaskToken(CurrentGuestInfo.Token), MaskToken(CurrentToken.Token)));
        CurrentGuestInfo.Save();
        CurrentToken = new ConnectionToken(CurrentLoginType, credentials.TalsavikToken);
        PSLog.E(CommonLogCategories.RESTClient).Invoke(PSLog.Format("222 OnCredentialsReceived ---- CurrentLoginType: '{0}' , CurrentGuestInfo.Token: '{1}', CurrentToken.Token: '{2}'",
            CurrentLoginType.ToString(), MaskToken(CurrentGuestInfo.Token), MaskToken(CurrentToken.Token)));
        NextStep(job);
    }

    private void OnCredentialsError(TalsavikCredentials.Error error, Job job) {
        EndJob(false);
        ConnectionUI.NotifyCredentialsFailed(CurrentLoginType, error);
    }

    #endregion // Connect job

    #region Disconnect job

    private void NextDisconnectStep(Job job, bool firstStep) {
        // Each rung undoes one layer and steps down. A full Disconnect walks from Ready to
        // Disconnected. SfsDisconnect finishes at the first rung below Connected, keeping
        // credentials and configuration. OfflineDisconnect skips the SFS logout. The socket and
        // logout rungs return and wait for OnConnectionLost or OnLogout to call NextStep.
        switch (GetConnectionState()) {
            case ConnectionState.Disconnected:
                ConnectionUI.JobFinished();
                EndJob(true);
                break;
            case ConnectionState.PlatformLoggedIn:
                if (job.JobType.Has(SFS_ONLY)) {
                    goto case ConnectionState.Disconnected;
                }
                LogoutFromPlatform();
                NextStep(job);
                break;
            case ConnectionState.Credentials:
                if (job.JobType.Has(SFS_ONLY)) {
                    goto case ConnectionState.Disconnected;
                }
                currentCredentials = null;
                NextStep(job);
                break;
            case ConnectionState.Configuration:
                if (job.JobType.Has(SFS_ONLY)) {
                    goto case ConnectionState.Disconnected;
                }
                currentConfiguration = null;
                NextStep(job);
                break;
            case ConnectionState.Connected:
                GameClient.Instance.Disconnect();
                break;
            case ConnectionState.LoggedIn:
            case ConnectionState.WaitingRoomJoin:
            case ConnectionState.Ready:
                if (job.JobType.Has(OFFLINE)) {
                    goto case ConnectionState.Connected;
                }
                // If the logout cannot be sent, the socket is closed directly instead.
                if (GameClient.Instance.SendLogout() == false) {
                    PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Could not logout, disconnecting anyway"));
                    goto case ConnectionState.Connected;
                }
                break;
        }
    }

    #endregion // Disconnect job

    #region QuickReconnect job

    private void NextQuickReconnectStep(Job job, bool firstStep) {
        // Runs at most two steps. The first arms a timeout, and the step triggered by a resume or
        // a loss ends the job, true only when the state is Ready.
        ConnectionState state = GetConnectionState();
        if (state == ConnectionState.Ready) {
            ConnectionUI.JobFinished();
            EndJob(true);
        }
        else {
            if (firstStep) {
                // The timer fires after the server's reconnection window plus 2 seconds. It aborts
                // the reconnection only if this job, matched by JobId, is still current. A
                // 10-second window, for example, aborts after 12 seconds.
                TaskRunner.QueueOnMainThread(() => {
                    if (currentJob != null && currentJob.Value.JobId == job.JobId) {
                        GameClient.Instance.AbortReconnection();
                    }
                }, (float)(GameClient.Instance.GetReconnectionSeconds() + 2) /* server's seconds + extra */);
            }
            else {
                EndJob(false);
                ConnectionUI.NotifyConnectionLost();
            }
        }
    }

    #endregion // QuickReconnect job

    #endregion // Jobs

    #region Callbacks from local classes

    #region Connection Listeners

    /// <summary>
    /// Forwards the Facebook token update result to the private handlers, so the sent flag is set
    /// only on success.
    /// </summary>
    private class UpdateFacebookTokenListener : IBasicServerApiListener {

        private TalsavikConnection context;

        public UpdateFacebookTokenListener(TalsavikConnection context) {
            this.context = context;
        }

        public void OnError(ApiError error) {
            context.OnUpdateFacebookTokenError(error);
        }

        public void OnSuccess() {
            context.OnUpdateFacebookTokenSuccess();
        }
    }

    /// <summary>
    /// Carries the job that asked, so the answer continues that job, or is turned away by NextStep
    /// if another job has taken over.
    /// </summary>
    private class UserExistsListener : IUserExistsListener {

        private TalsavikConnection context;
        private Job job;

        public UserExistsListener(TalsavikConnection context, Job job) {
            this.context = context;
            this.job = job;
        }

        public void OnError(ApiError error) {
            context.OnUserExistsError(error);
        }

        public void OnSuccess(UserExistsResponse response) {
            context.OnUserExistsResponse(response, job);
        }
    }

    /// <summary>
    /// Passes the job and the merge action chosen before login through to OnFacebookAuthentication.
    /// </summary>
    private class FacebookAuthenticationListener : IAuthenticationListener {
        private TalsavikConnection context;
        private Job job;
        private FacebookAuthentication.MergeAction mergeAction;

        public FacebookAuthenticationListener(TalsavikConnection context, Job job, FacebookAuthentication.MergeAction mergeAction) {
            this.context = context;
            this.job = job;
            this.mergeAction = mergeAction;
        }

        public void OnAuthenticationError(IAuthenticationProvider provider, IAuthenticationError error) {
            context.OnFacebookError(error);
        }

        public void OnSuccessfulAuthentication(IAuthenticationProvider provider, IAuthenticationCredential credential) {
            context.OnFacebookAuthentication(provider as FacebookAuthenticationProvider, credential, job, mergeAction);
        }
    }

    /// <summary>
    /// Ends the merge by continuing the job with the received credentials or ending it with the
    /// error.
    /// </summary>
    private class FacebookServerAuthenticationListener : IServerAuthenticationListener {
        private TalsavikConnection context;
        private Job job;

        public FacebookServerAuthenticationListener(TalsavikConnection context, Job job) {
            this.context = context;
            this.job = job;
        }

        public void OnAuthenticationError(TalsavikCredentials.Error error) {
            context.OnCredentialsError(error, job);
        }

        public void OnSuccessfulAuthentication(TalsavikCredentials credentials) {
            context.OnCredentialsReceived(credentials, job);
        }
    }

    #endregion // Connection Listeners

    #region Callbacks from SFS

    /*
     * Event getting sequence
     * 0. OnSocketError
     * 1. OnConnection
     * 2. OnConnectionLost
     * 3. OnConnectionRetry
     * 4. OnConnectionResume
     * 5. OnLogin, OnLogout, OnLoginError
     * 6. OnUserVariablesInitialized
     * 7. OnRoomJoin, OnRoomJoinError
     */

    private void OnSocketError(ServerCommand cmd) {
        // Only logged; no job is advanced or ended here.
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Socket Error"));
    }

    private void OnConnection(ServerCommand cmd) {
        IDictionary data = cmd.SmartFoxEvent.Params;
        // Success continues the running job, which is normally waiting at Configuration, or starts
        // a Connect job if none is running. Failure drops the configuration so the next attempt
        // requests it again, then ends the job. With no job running, an OfflineDisconnect runs and
        // its callback reports the error.
        if (data.Contains("success") && data["success"].Equals(true)) {
            PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Connected"));
            if (currentJob != null) {
                NextStep(currentJob.Value); // retry
            }
            else {
                Retry(); // connect initially.
            }
        }
        else {
            PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Connection error"));
            currentConfiguration = null;

            if (currentJob != null) {
                EndJob(false);
                ConnectionUI.NotifyNetworkError();
            }
            else {
                StartJob(JobType.OfflineDisconnect, (_) => {
                    ConnectionUI.NotifyNetworkError();
                });
            }
        }
    }

    private void OnConnectionLost(ServerCommand cmd) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Connection Lost"));
        // A disconnect job moves past the closed socket. A connect job re-enters at Configuration
        // and calls GameClient.Connect again. A quick-reconnect job past its first step ends with
        // false.
        if (currentJob != null) {
            NextStep(currentJob.Value);
        }
        else {
            ConnectionUI.NotifyConnectionLost();
        }
    }

    private void OnConnectionRetry(ServerCommand cmd) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Connection Retry"));
        // Replaces any running job and ends it with false.
        StartJob(JobType.QuickReconnect);
    }

    private void OnConnectionResume(ServerCommand cmd) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Connection Resume"));
        if (currentJob != null) { // really should always be non-null, because we should arrive here after an OnConnectionRetry
            NextStep(currentJob.Value);
        }
        else {
            PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "We got a ConnectionResume, but we didn't know we were in a quick reconnection!"));
        }
    }

    private void OnLogin(ServerCommand cmd) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Login"));
        ISFSObject data = cmd.SmartFoxEvent.Params["data"] as ISFSObject;
        // With a minimum of 120 and a GameVersion of 118, the old-version notice is shown and the
        // client disconnects fully. A minimum of 118 or less lets a 118 client continue.
        int minimumDeviceGameVersion = data.GetInt("minDeviceGameVersion");
        if (minimumDeviceGameVersion > GameClient.Instance.GameVersion) {
            ConnectionUI.NotifyOldVersion();
            ForceDisconnect(DisconnectionFlag.None, null);
            return;
        }

        if (currentJob != null) {
            NextStep(currentJob.Value);
        } else {
            Retry();
        }
    }

    private void OnLogout(ServerCommand cmd) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Logout"));
        if (currentJob != null) {
            NextStep(currentJob.Value);
        }
        else {
            ConnectionUI.NotifyConnectionLost();
        }
    }

    private void OnLoginError(ServerCommand cmd) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Login Error"));
        // The disconnect runs first. The error code and message are read from the event only when
        // the disconnect callback runs.
        StartJob(JobType.Disconnect, _ => {
            short errorCode = (short)cmd.SmartFoxEvent.Params["errorCode"];
            string errorMessage = (string)cmd.SmartFoxEvent.Params["errorMessage"];
            PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Login error[{0}]: {1}", errorCode, errorMessage));
            ConnectionUI.NotifySFSLoginError(errorCode);
        });
    }

    private void OnUserVariablesInitialized(ServerCommand cmd) {
        // On success the job waits at WaitingRoomJoin for OnRoomJoin. A failed send disconnects
        // and returns to the login scene.
        if (GameClient.Instance.RequestClientReady() == false) {
            PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Could not send lobby.clientready!"));
            ForceDisconnect(DisconnectionFlag.GoToLogin);
        }
        else {
            PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Sent client ready"));
        }
    }

    private void OnRoomJoin(ServerCommand cmd) {
        if (currentJob != null) {
            NextStep(currentJob.Value);
        }
    }

    private void OnRoomJoinError(ServerCommand cmd) {
        // A join error also calls NextStep. With no room joined the state is still
        // WaitingRoomJoin, so a connect job keeps waiting.
        if (currentJob != null) {
            NextStep(currentJob.Value);
        }
    }

    #endregion // Callbacks from SFS

    #endregion // Callbacks from local classes

    #region Api calls

    /// <summary>
    /// Stored as a hash under one Prefs key. The one-argument constructor leaves the token empty
    /// and is used throughout this class to discard a stored token while keeping a login type.
    /// </summary>
    public class ConnectionToken : Hashable {

        const string LAST_LOGIN_KEY = "talsavik.last_login";

        [HashableField("login_type", "LoginType")]
        public LoginType LoginType;

        [HashableField("talsavik_token", "TalsavikToken")]
        public string Token;

        public ConnectionToken() {}
        public ConnectionToken(LoginType loginType) {
            this.LoginType = loginType;
            this.Token = string.Empty;
        }

        public ConnectionToken(LoginType loginType, string token) {
            this.LoginType = loginType;
            this.Token = token;
        }

        public void Save() {
            Prefs.Set(LAST_LOGIN_KEY, ToHash(), true, true, true);
        }

        public void Load() {
            Hashtable data = Prefs.Get(LAST_LOGIN_KEY, new Hashtable(), false, true);
            FromHash(data, false);
        }
    }

    /// <summary>
    /// Stored under its own Prefs key. SentToServer defaults to false when absent from the stored
    /// hash, so a token loaded without the flag is sent again.
    /// </summary>
    public class FacebookToken : Hashable {

        const string FACEBOOK_TOKEN_KEY = "talsavik.facebook_token";

        [HashableField("token", "Token")]
        public string Token;

        [HashableField("expiration", "Expiration")]
        public long Expiration;

        [HashableField("sent_to_server", false, "SentToServer")]
        public bool SentToServer;

        public FacebookToken() {}
        public FacebookToken(string token, long expiration) {
            Token = token;
            Expiration = expiration;
        }
        public FacebookToken(string token, long expiration, bool sentToServer) : this(token, expiration) {
            SentToServer = sentToServer;
        }

        public void Load() {
            FromHash(Prefs.Get(FACEBOOK_TOKEN_KEY, new Hashtable(), true, false), false);
        }

        public void Save() {
            Prefs.Set(FACEBOOK_TOKEN_KEY, ToHash(), true, true, false);
        }
    }

    /// <summary>
    /// Holds the guest identity and merge flags that survive logins of other types. Id -1 and a
    /// null token are the defaults when nothing is stored.
    /// </summary>
    public class GuestInfo : Hashable {

        public const string GUEST_INFO_KEY = "talsavik.guest_info";

        [HashableField("id", -1L, "Id")]
        public long Id = -1;

        [HashableField("token", null, "Token")]
        public string Token;

        [HashableField("should_ask_for_merge", false, "ShouldAskForMerge")]
        public bool ShouldAskForMerge = false;

        [HashableField("should_knock_post_merge_campaign", false, "ShouldKnockPostMergeCampaign")]
        public bool ShouldKnockPostMergeCampaign = false;

        [HashableField("should_knock_cant_merge_campaign", false, "ShouldKnockCantMergeCampaign")]
        public bool ShouldKnockCantMergeCampaign = false;

        [HashableField("last_merge_result", UserExistsResponse.NOTHING_TO_MERGE, "LastMergeResult")]
        public UserExistsResponse LastMergeResult = UserExistsResponse.NOTHING_TO_MERGE;

        public void Save() {
            Prefs.Set(GUEST_INFO_KEY, ToHash(), false, true, true);
        }

        public void Load() {
            Hashtable data = Prefs.Get(GUEST_INFO_KEY, new Hashtable(), false, true);
            FromHash(data, false);
        }
    }

    public void Reconnect(DisconnectionFlag flag, Action<bool> Callback = null) {
        // Retry runs from the disconnect callback, after EndJob has cleared the slot, so it finds
        // no job current and starts the Connect job.
        ForceDisconnect(flag, _ => { Retry(Callback); });
    }
    
    public void CancelFacebookLogin() {
        // Both the stored token and the SDK's own token are discarded, so the next Facebook login
        // has to authenticate again.
        CurrentFacebookToken = new FacebookToken();

        FacebookAuthentication.DestroyToken();
    }
    
    public void SetFacebookToken(FacebookToken token) {
        CurrentFacebookToken = token;
    }

    /// <summary>
    /// Only the Id changes; the guest token and flags stay as they are, and the change is persisted
    /// at once.
    /// </summary>
    public void SetCurrentGuestId(long id) {
        PSLog.E(CommonLogCategories.RESTClient).Invoke(PSLog.Format("SetCurrentGuestId ---- CurrentLoginType: '{0}' , CurrentGuestInfo.Token: '{1}', CurrentToken.Token: '{2}'",
            CurrentLoginType.ToString(), MaskToken(CurrentGuestInfo.Token), MaskToken(CurrentToken.Token)));
        CurrentGuestInfo.Id = id;
        CurrentGuestInfo.Save();
    }

    public void RequestCredentials(string previousToken, LoginType loginType, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error?> onError) {
        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Requesting credentials"));
        // previousToken is used only by the guest requester. None, or any unlisted value, reports
        // a Cancelled error.
        switch (loginType) {
            case LoginType.Facebook:
                var facebookCredentialsRequester = new FacebookCredentialsRequester(this);
                facebookCredentialsRequester.RequestFacebookCredentials(onSuccess, onError);
                break;
            case LoginType.AccountKit:
                RequestAccountKitCredentials(onSuccess, onError);
                break;
            case LoginType.GooglePlus:
                RequestGooglePlusCredentials(onSuccess, onError);
                break;
            case LoginType.TalsaVik:
                RequestTalsavikCredentials(onSuccess, onError);
                break;
            case LoginType.Guest:
                var guestCredentialsRequester = new GuestCredentialsRequester(this);
                guestCredentialsRequester.RequestGuestCredentials(previousToken, onSuccess, onError);
                break;
            default:
                onError.SafeInvoke(TalsavikCredentials.Error.Cancelled("Login cancelled"));
                break;
        }
    }

    public void RequestGooglePlusCredentials(Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error?> onError) {
        GPlusAuthentication.WithLoggedInAccount(
            delegate(GPlusAuthentication.GPlusCredentials gpc) {
                GPlusAuthentication.RequestCredentials(
                    gpc,
                    (credentials) => { // onSuccess
                        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Google Plus credentials ok"));
                        onSuccess(credentials);
                    },
                    (error) => { // onError
                        PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Google Plus credentials error: {0}", error.DebugText()));
                        onError(error.Box());
                    });
            }, delegate(TalsavikCredentials.Error error) {
                PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Google Plus token error: {0}", error.DebugText()));
                onError(error);
            });
    }

    private void RequestTalsavikCredentials(Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error?> onError) {
        // An existing session is tried first. On a status error Login is attempted, and a false
        // return from it means no login was started, so the status error is reported instead.
        TalsavikAuthentication.Status(
            credentials => {
                PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik status ok (status)"));
                onSuccess(credentials);
            },
            error => {
                bool ok = TalsavikAuthentication.Login(
                     credentials => {
                        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik credentials ok (login)"));
                        onSuccess(credentials);
                    },
                    loginError => {
                        PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik credentials error: ", error.DebugText()));
                        onError(loginError);
                    }
                );
                if (!ok) {
                    PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik status error (and no username/password saved): ", error.DebugText()));
                    onError(error);
                }
            });
    }

    private void RequestAccountKitCredentials(Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error?> onError) {
        AccountKitAuthentication.Status(
            credentials => {
                PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit status ok"));
                onSuccess(credentials);
            },
            statusError => {
                // A savedIsPhone of 1 selects a phone login; any other value selects email.
                int savedIsPhone = PlayerPrefs.GetInt("savedIsPhone", 0);
                TaldaRio.AccountKit.LoginType loginType = (savedIsPhone == 1 ? TaldaRio.AccountKit.LoginType.Phone : TaldaRio.AccountKit.LoginType.Email);
                string savedEmailOrPhone = PlayerPrefs.GetString("savedEmailOrPhone", null);
                AccountKitAuthentication.Login(
                    loginType,
                    savedEmailOrPhone,
                    (authCode) => {
                        PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit login ok"));
                        string savedUsername = PlayerPrefs.GetString("savedUsername", null);
                        // With no saved username, an email login takes the text before the first
                        // '@' as the username and saves it. A phone login sends whatever username
                        // was read.
                        if (savedUsername == null || savedUsername == string.Empty) {
                            if (savedIsPhone == 0) {
                                string[] arr = savedEmailOrPhone.Split(new char[]{'@'});
                                savedUsername = arr[0];
                                PlayerPrefs.SetString("savedUsername", savedUsername);
                                PlayerPrefs.Save();
                            }
                        }
                        
                        // A savedMale of 1 sends "MALE" and 0 sends "FEMALE". The default -1, or
                        // any other value, sends no gender.
                        int savedMale = PlayerPrefs.GetInt("savedMale", -1);
                        String gender =  null;
                        if (savedMale == 1) {
                            gender = "MALE";
                        } else if (savedMale == 0) {
                            gender = "FEMALE";
                        }
                        AccountKitAuthentication.RequestCredentials(
                            authCode,
                            savedUsername,
                            gender,
                            credentials => { // onSuccess
                                PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit credentials ok"));
                                onSuccess(credentials);
                            },
                            error => { // onError
                                PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit credentials error: {0}", error.DebugText()));
                                onError(error);
                            });
                        },
                    error => { // onError
                        PSLog.E(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit login error: {0}", error.DebugText()));
                        onError(error);
                    });
            });
    }

    #endregion // Api calls

    public static class Req {
        internal static void RequestMaintenanceStatus(Action<bool?> callback) {
            PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Checking for maintenance"));
            string url = string.Format("{0}/home/game/{1}/maintenance?environment={2}",
                                       GameController.Instance.GameHost, ProjectSettings.GetGameName(), ProjectSettings.GetPlatformLabel());
            HTTPClient.Instance.Get(url, response => {
                // An HTTP error reports maintenance as true, so HintConnectionLost treats an
                // unreachable server like maintenance. Otherwise the "maintenance" field is read,
                // defaulting to false when it is absent.
                if (response.HasError) {
                    PSLog.W(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Maintenance check failed (connection error?)"));
                    callback(true);
                }
                else {
                    PSLog.L(CONN_LOG_CATEGORY).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Maintenance check result: {0}", response.GetResultString()));
                    callback(response.GetResultHash().GetOrDefault("maintenance", false));
                }
            }, 5f);
        }
    }
}

}
