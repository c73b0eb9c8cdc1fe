/*
 * Turns connection, login and credential failures into player-facing UI: reconnect popups with a
 * retry action, loading popups during connection jobs, and a return to the login scene with a
 * localized error. The Notify methods classify a failure, from a numeric SFS code, a credential
 * error code or a maintenance status, and end in ShowReconnectPopup or GoToLoginAndError. Static
 * retry fields and IsReconnectPending hold a reconnect popup that arrived while Traveler was
 * traveling until onTravelFinished shows it. OpenLoadingPopup and JobFinished pair up through one
 * popup tag.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using TaldaRio.Extensions;
using TaldaRio.Guest;
using TaldaRio.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaldaRio
{
	public static class ConnectionUI
	{
		/// <summary>
		/// LOADING_POPUP_TAG holds the same string, so loading and reconnect popups share one tag
		/// and CloseLoadingPopups removes both kinds together.
		/// </summary>
		public const string RECONNECTING_POPUP_TAG = "ConnectionUI.PopupReconnecting";
		public const string LOADING_POPUP_TAG = RECONNECTING_POPUP_TAG;
		/// <summary>
		/// Arguments of a reconnect popup deferred by ShowReconnectPopup; only onTravelFinished
		/// reads them back.
		/// </summary>
		private static Action retryAction;
		private static string retryTitle;
		private static string retryDesc;
		private static string retryButton;

		/// <summary>
		/// True from the moment a popup is deferred during travel until onTravelFinished shows it.
		/// </summary>
		public static bool IsReconnectPending { get; private set; }

		private static void ShowReconnectPopup(Action retry = null, string title = "PopupGeneric.ConnectionLostTitle", string description = "PopupGeneric.ConnectionLostDesc", string button = "Generic.Reconnect", bool closeOnResult = true)
		{
		    // During travel the popup is not shown yet: the download is cancelled, travel is
		    // interrupted, and the arguments are kept for onTravelFinished.
		    if ( Traveler.IsTraveling )
		    {
		        Traveler.CancelDownload();
		        Traveler.Interrrupt(false);

		        retryAction = retry;
		        retryTitle = title;
		        retryDesc = description;
		        retryButton = button;

		        IsReconnectPending = true;
		        Traveler.OnTravelFinished += onTravelFinished;
		    }
		    else
		    {
		        ShowReconnectPopupInternal(retry, title, description, button, closeOnResult);
		    }
		}

		private static void onTravelFinished()
		{
		    // Unsubscribing first makes the handler fire once; left subscribed, each later travel
		    // would show the popup again.
		    Traveler.OnTravelFinished -= onTravelFinished;
		    IsReconnectPending = false;
		    ShowReconnectPopupInternal(retryAction, retryTitle, retryDesc, retryButton);
		}

		private static void ShowReconnectPopupInternal(Action retry = null, string title = "PopupGeneric.ConnectionLostTitle", string description = "PopupGeneric.ConnectionLostDesc", string button = "Generic.Reconnect", bool closeOnResult = true)
		{
			PSLog.L( CommonLogCategories.Connection ).Invoke( "Displaying Reconnect Popup" );
			var scene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
			// The retry action runs through SafeInvoke whatever result code the popup returns. The
			// second callback puts the popup on the "System popups" sorting layer and keeps it
			// above other popups.
			Node.ShowDialogStatic(scene, title, description, (PopupGeneric.ResultCode result) =>
			{
			    retry.SafeInvoke();
			}, false, true, null, button, null, true, (PopupGeneric p) =>
			{
			    p.gameObject.SetSortingLayerRecursively("System popups");
			    p.AlwaysOnTop = true;
			}, closeOnResult);
		}

		private static string GetLoginSceneName()
		{
		    return BaseSettings<ProjectSettings>.GetInstance().SceneSettings.LoginScene.Name;
		}

		public static void ForceTravelToLogin(Action onTravelFinished = null)
		{
			// GoToLogin and ClearToken are combined into one flag value; the callback's bool is
			// ignored and only the caller's optional action runs.
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin | DisconnectionFlag.ClearToken, (bool b) =>
            {
                onTravelFinished.SafeInvoke();
            });
		}

		private static void GoToLoginAndError(string key)
		{
		    // Without a current scene the static Scene error and Traveler login travel are used
		    // instead.
		    if ( PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene )
		    {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map(s =>
                {
                    // Trace for an entry scene: a reconnect popup whose retry reloads the entry
                    // scene is shown. IsEntry also fails the next test, so the else branch sets
                    // the error and hides a visible splash as well.
                    if ( s.IsEntry )
                    {
                       ShowReconnectPopupInternal(() =>
                       {
                           SceneManager.LoadScene(BaseSettings<ProjectSettings>.GetInstance().SceneSettings.EntryScene.Name);
                       });
                    }
                    // A scene that is neither login nor entry gets the error and travels to login;
                    // the login scene only gets the error, with the extra arguments, and no
                    // travel.
                    if ( !s.IsLogin && !s.IsEntry )
                    {
                        s.SetFrontendError( Singleton<Locales, SingletonNoFeatures>.Instance.Get(key), -1 );
                        s.TravelToScene( GetLoginSceneName(), null );
                    }
                    else
                    {
                        s.SetFrontendError( Singleton<Locales, SingletonNoFeatures>.Instance.Get(key), -1, false, true);
                        if ( SplashScreen.IsSplashVisible() )
                        {
                            SplashScreen.HideSplash();
                        }
                    }
                });
		    }
            else
            {
                Scene.SetFrontendErrorStatic( Singleton<Locales, SingletonNoFeatures>.Instance.Get(key), -1 );
                Traveler.TravelToScene( Traveler.TravelConfig.Default(BaseSettings<ProjectSettings>.GetInstance().SceneSettings.LoginScene.Name) );
            }
		}

		private static void CloseLoadingPopups()
		{
			// Closes the tagged loading popup, any PopupMaintenance (null tag), and generic popups
			// under the shared tag.
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map(s =>
			{
			    s.CloseLoading( RECONNECTING_POPUP_TAG );
			    s.ClosePopup<PopupMaintenance>( null );
			    s.ClosePopup<PopupGeneric>( RECONNECTING_POPUP_TAG );
			});
		}

		public static void OpenLoadingPopup(TalsavikConnection.JobType jobType)
		{
		    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map(delegate(Scene s)
            {
                // Nothing is shown in the login scene or while traveling. Each job type picks a
                // locale key; Disconnect and SfsDisconnect share the loading text, and unlisted
                // job types show nothing.
                if ( !s.IsLogin && !Traveler.IsTraveling )
                {
                    switch ( jobType )
                    {
                        case TalsavikConnection.JobType.Connect:
                        {
                            s.ShowLoading( "PopupLoading.connecting", RECONNECTING_POPUP_TAG );
                            break;
                        }
                        case TalsavikConnection.JobType.QuickReconnect:
                        {
                            s.ShowLoading( "PopupLoading.reconnecting", RECONNECTING_POPUP_TAG );
                            break;
                        }
						case TalsavikConnection.JobType.MigrateHost:
                        {
                            s.ShowLoading( "PopupLoading.migrating", RECONNECTING_POPUP_TAG );
                            break;
                        }
						case TalsavikConnection.JobType.Disconnect:
						case TalsavikConnection.JobType.SfsDisconnect:
                        {
                            s.ShowLoading("PopupLoading.loading", RECONNECTING_POPUP_TAG);
                            break;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }
            });
		}

        /// <summary>
        /// Closes whatever OpenLoadingPopup opened, along with maintenance popups and tagged
        /// generic popups.
        /// </summary>
        public static void JobFinished()
        {
            CloseLoadingPopups();
        }


        public static void NotifySFSLoginError(short errorCode)
        {
            // 0 opens the update-version popup and 1 to 3 the reconnect popup. 4 to 12 go to login
            // with a locale key: 4 and 11 share the banned key, 5 and 7 the server-full key, and 8
            // to 10 the generic key that also covers any code outside 0 to 12.
            switch ( errorCode )
            {
                case 0:
                {
                    NotifyOldVersion();
                    break;
                }
                case 1:
                case 2:
                case 3:
                {
                    NotifyNetworkError();
                    break;
                }
                case 4:
                {
                    GoToLoginAndError("LoginScene.Banned");
                    break;
                }
                case 5:
                {
                    GoToLoginAndError("LoginScene.ServerFull");
                    break;
                }
                case 6:
                {
                    GoToLoginAndError( "LoginScene.AlreadyLoggedIn" );
                    break;
                }
                case 7:
                {
                    GoToLoginAndError("LoginScene.ServerFull");
                    break;
                }
                case 8:
                case 9:
                case 10:
                {
                    GoToLoginAndError("PSLoginError.error3");
                    break;
                }
                case 11:
                {
                    GoToLoginAndError("LoginScene.Banned");
                    break;
                }
                case 12:
                {
                    GoToLoginAndError("Guest.MaxDevice");
                    break;
                }
                default:
                {
                    GoToLoginAndError("PSLoginError.error3");
                    break;
                }
            }
        }

		public static void ShowErrorMessage(string text, PopupError.FeedbackType type)
		{
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map(s => s.ShowErrorMessage(text, type));
		}

		public static void NotifyNetworkError(Action retry = null)
		{
			PSLog.E( CommonLogCategories.Connection ).Invoke( "Network error" );
			// Without a retry argument, the connection's RetryStatusChecked becomes the retry
			// action.
			ShowReconnectPopup( retry ?? PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.RetryStatusChecked );
		}

        public static void NotifyMaintenance()
        {
            ShowReconnectPopup(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.RetryStatusChecked);
        }

        public static void NotifyFacebookError()
        {
            // The stored Facebook token is cleared before the return to login. The AccountKit,
            // Google Plus and TalsaVik handlers below follow the same clear-then-route pattern;
            // AccountKit and TalsaVik share one error key.
            FacebookAuthentication.DestroyToken();
            GoToLoginAndError("LoginScene.FacebookError");
        }

        public static void NotifyAccountKitError()
       	{
           	AccountKitAuthentication.ClearToken();
            GoToLoginAndError("PSLoginError.error1");
       	}

        public static void NotifyGooglePlusError()
        {
            GPlusAuthentication.Disconnect();
            GoToLoginAndError("LoginScene.GooglePlusError");
        }

        public static void NotifyTalsavikAuthError()
        {
            TalsavikAuthentication.ClearToken();
            GoToLoginAndError("PSLoginError.error1");
        }

        public static void NotifyPlatformAuthFailed(TalsavikConnection.LoginType loginType)
        {
            // Maintenance is checked first: null or true shows the maintenance popup, and only
            // false leads to the platform error. Example: a Facebook login with false clears the
            // Facebook token and returns to login; an unlisted login type gets the network error
            // popup.
            TalsavikConnection.Req.RequestMaintenanceStatus(maintenance =>
            {
                if ( maintenance == null || maintenance.Value )
                {
                    NotifyMaintenance();
                }
                else
                {
                    switch ( loginType )
                    {
                        case TalsavikConnection.LoginType.Facebook:
                        {
                            NotifyFacebookError();
                            break;
                        }
                        case TalsavikConnection.LoginType.AccountKit:
                        {
                            NotifyAccountKitError();
                            break;
                        }
                        case TalsavikConnection.LoginType.GooglePlus:
                        {
                            NotifyGooglePlusError();
                            break;
                        }
                        case TalsavikConnection.LoginType.TalsaVik:
                        {
                            NotifyTalsavikAuthError();
                            break;
                        }
                        default:
                        {
                            NotifyNetworkError();
                            break;
                        }
                    }
                }
            });
        }

        public static void NotifyCredentialsFailed(TalsavikConnection.LoginType loginType, TalsavikCredentials.Error error)
        {
            // Token and platform errors re-check maintenance through NotifyPlatformAuthFailed.
            // Account-level errors go to login with the error's own locale key. Cancelled does
            // nothing, and an ErrorCode not listed here has no effect because there is no default
            // case.
            switch ( error.ErrorCode )
            {
                case TalsavikCredentials.ErrorCode.ExpiredToken:
                case TalsavikCredentials.ErrorCode.InvalidToken:
                {
                    NotifyPlatformAuthFailed(loginType);
                    break;
                }
                case TalsavikCredentials.ErrorCode.Maintenance:
                {
                    NotifyMaintenance();
                    break;
                }
                case TalsavikCredentials.ErrorCode.UserCreationError:
                case TalsavikCredentials.ErrorCode.ExternalApiError:
                case TalsavikCredentials.ErrorCode.InvalidUserPassword:
                case TalsavikCredentials.ErrorCode.InvalidSession:
                case TalsavikCredentials.ErrorCode.RepeatedEmail:
                case TalsavikCredentials.ErrorCode.InvalidRegistrationData:
                case TalsavikCredentials.ErrorCode.AlreadyLogged:
                case TalsavikCredentials.ErrorCode.InstallNotAllowed:
                case TalsavikCredentials.ErrorCode.BlockedGuest:
                {
                    GoToLoginAndError( error.GetLocaleKey() );
                    break;
                }
                case TalsavikCredentials.ErrorCode.HTTPError:
                {
                    var errorMsg = error.ErrorMessage;
                    // Example: a message containing "503" or "ECONNREFUSED" shows the maintenance
                    // popup, while one containing "404" shows the network error popup. The pattern
                    // matches a 5 followed by two digits anywhere in the message.
                    if ( System.Text.RegularExpressions.Regex.IsMatch(errorMsg, "5\\d\\d") || errorMsg.Contains("ECONNREFUSED") )
                    {
                        NotifyMaintenance();
                    }
                    else
                    {
                        NotifyNetworkError();
                    }

                    break;
                }
                case TalsavikCredentials.ErrorCode.PlatformError:
                {
                    NotifyPlatformAuthFailed(loginType);
                    break;
                }
                case TalsavikCredentials.ErrorCode.InvalidDevice:
                {
                    NotifyInvalidDevice();
                    break;
                }
                case TalsavikCredentials.ErrorCode.Cancelled:
                {
                    break;
                }
                case TalsavikCredentials.ErrorCode.ParseError:
                case TalsavikCredentials.ErrorCode.Unknown:
                {
                    NotifyNetworkError();
                    break;
                }
            }
        }

        private static void NotifyInvalidDevice()
        {
            var deviceIdentification = Singleton<DeviceIdentification, SingletonNoFeatures>.Instance;
            deviceIdentification.ClearData();

            // After the device data is cleared, the network error popup appears only once the
            // callback receives a device id; its retry is the connection's RetryStatusChecked.
            deviceIdentification.WithTalsaVikDeviceId(delegate(string deviceId)
			{
				NotifyNetworkError();
			});
        }

		public static void NotifyConfigurationFailed(TalsavikConfiguration.Maintenance? maintenance)
		{
			// Any non-null maintenance value counts as maintenance, whatever it holds; null is
			// treated as a network error.
			if ( maintenance != null )
			{
				NotifyMaintenance();
			}
			else
			{
				NotifyNetworkError();
			}
		}

		public static void NotifyConnectionLost()
        {
            // Same popup and retry action as NotifyMaintenance.
            ShowReconnectPopup(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.RetryStatusChecked);
        }

        public static void NotifyOldVersion()
        {
            // Retry opens the app page. The update texts replace the connection-lost defaults, and
            // closeOnResult false keeps the popup open after its button when it is shown without
            // deferral.
            ShowReconnectPopup(() => Utils.OpenAppPage(), "PopupUpdateVersion.title", "PopupUpdateVersion.msg", "PopupUpdateVersion.update", closeOnResult: false);
        }

        public static void NotifyMergeAction(FacebookAuthentication.MergeAction mergeAction, Action<bool> OnUserResponse)
        {
            // SHOULD_MERGE shows the merge advice, whose only path passes true; SHOULD_ASK passes
            // on the player's choice; any other action answers false at once without UI.
            switch ( mergeAction )
            {
                case FacebookAuthentication.MergeAction.SHOULD_MERGE:
                {
                    GuestUIControler.ShowMergeAdvice(() => OnUserResponse(true));
                    break;
                }
                case FacebookAuthentication.MergeAction.SHOULD_ASK:
                {
                    GuestUIControler.ShowFacebookUserExistsAdvice(accept => OnUserResponse(accept));
                    break;
                }
                default:
                {
                    OnUserResponse(false);
                    break;
                }
            }
        }
	}
}
