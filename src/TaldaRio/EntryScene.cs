/*
 * Runs the entry scene. On awake it creates persistent prefabs and singletons, fixes the frame
 * rate and builds a gate waiting on four startup actions; on start it requests server settings and
 * the device id. A successful server-settings sync then starts the theme preload and the initial
 * bundle download, and every finished step notifies the gate. When the gate reports ready, the
 * loaded bundle goes to GameClient and the stored login is retried or the login scene is loaded. A
 * failed sync or empty device id shows a network error whose retry restarts all actions; a failed
 * download retries only itself.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Events;

using TaldaRio.UI;
using TaldaRio.Jobs;
using TaldaRio.Settings;
using TaldaRio.Profiling;

namespace TaldaRio
{
	public class EntryScene : Scene
	{
		/// <summary>
		/// Action keys passed to the travel gate; each is reported once its startup step completes.
		/// </summary>
		private const string SERVER_SETTINGS_ACTION = "haveServerSettings";
		private const string USER_SETTINGS_ACTION = "haveUserSettings";
		private const string DEVICE_ID_ACTION = "haveDeviceId";
		private const string BUNDLES_READY_ACTION = "bundlesReady";
		private const string PRELOAD_READY_ACTION = "preloadReady";

		/// <summary>
		/// Collects the performed startup actions; its state change is what triggers ReadyToTravel.
		/// </summary>
		private ConditionalGate travelGate;
		/// <summary>
		/// Set only when the initial bundle downloads successfully; stays null when bundle loading
		/// is skipped or no bundle is defined, and is handed on as is.
		/// </summary>
		private AssetBundleManager.MasterBundleConfig masterBundle;

		protected override void OnAwake()
		{
			// Stop Startup Profile Stat when EntryScene is ready
			ScriptProfiler.Stop<StartupToEntryStat>();
			
			// Start Profiling
			ScriptProfiler.Start<EntrySceneStat>();
			ScriptProfiler.Start<EntryAwakeStat>();

			var initialPrefab = GameObject.Instantiate(Redirector.LoadResource("Prefabs/InitialPrefabs")) as GameObject;
			initialPrefab.MakePersistent();

			base.OnAwake();

			// Set the FPS
			QualitySettings.vSyncCount	= 0;
			// vSyncCount must be 0 for Unity to honour targetFrameRate, so the app then aims for
			// 30 frames per second.
			Application.targetFrameRate = 30;

			// disable screen dimming
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			Foreign.Init();

			AdminMenu.Init();
			HTTPClient.GetInstance();

			// Orchestrate Service Widgets and Managers
			TaskRunner.GetInstance();

			ProjectSettings.GetInstance();

			// Pre-instantiate other Managers
			GameObjectPool.GetInstance();
			UIWidgetManager.GetInstance();
			// Counts launches: a missing key reads as 0, so the first launch stores 1 and a stored
			// 4 becomes 5.
			PlayerPrefs.SetInt("num_sessions", PlayerPrefs.GetInt("num_sessions", 0) + 1);

			// Reconnects the remote admin client with the stored address and port when the stored
			// flag says it was connected.
			if (Prefs.Get<bool>("remote_admin.connected"))
			{
				var adminClientMenu = new AdminRemoteClientMenu();
				adminClientMenu.Connect(Prefs.Get<string>("remote_admin.ip"), Prefs.Get<string>("remote_admin.port"));
				adminClientMenu.LoggingRemotely = Prefs.Get<bool>("remote.admin.logging_remotely");
			}

			// Gate and listener must exist before OnStart starts the actions whose results they
			// receive.
			InitializeTravelGate();
			RegisterToGlobalEvents();

			ScriptProfiler.Stop<EntryAwakeStat>();
		}

		private void InitializeTravelGate()
		{
			ScriptProfiler.Start<EntryTasksStat>();

			travelGate = new ConditionalGate()
				.AddRequiredAction(DEVICE_ID_ACTION)
				.AddRequiredAction(SERVER_SETTINGS_ACTION)
				.AddRequiredAction(BUNDLES_READY_ACTION)
				.AddRequiredAction(PRELOAD_READY_ACTION);

			// ReadyToTravel receives the gate's state and acts only on true.
			travelGate.OnGateStateChanged += ReadyToTravel;
		}

		private void RegisterToGlobalEvents()
		{
			GlobalEventManager.AddListener<SyncCompleteEvent>(OnSettingsSyncComplete);
		}

		private void ReadyToTravel(bool ready)
		{
			if(ready)
			{
				ScriptProfiler.Stop<EntryTasksStat>();
				TravelToLoginOrGame(masterBundle);
			}
		}

		public override SceneType GetSceneType()
		{
			return SceneType.Entry;
		}

		protected override bool HasMenuMetroButton()
		{
			return false;
		}

		protected override void OnStart()
		{
			base.OnStart();

			IsSceneReady = true;
			// The same method is also the retry path after a network error.
			StartRequiredActions();
		}

		private void StartRequiredActions()
		{
			// Clearing first means a retry has to see all four actions reported again, including
			// ones that had already succeeded.
			travelGate.ClearPerformedActions();

			GameClient.Instance.ServerSettingsManager.InitializeSettingsFromServer();
			DeviceIdentification.Instance.WithTalsaVikDeviceId((string deviceId) => {
				// A null or empty id counts as a failure, and the device action is not reported.
				if(string.IsNullOrEmpty(deviceId))
				{
					GotErrorInRequiredActions();
					return;
				}
					
				travelGate.NotifyActionPerformed(DEVICE_ID_ACTION);
			});
		}

		private void GotErrorInRequiredActions()
		{
			ConnectionUI.NotifyNetworkError(StartRequiredActions);
		}
			
		protected override void OnDie()
		{
			// Removing the listener keeps a destroyed scene from handling further sync events.
			DeregisterFromGlobalEvents();

			base.OnDie();
		}

		private void DeregisterFromGlobalEvents()
		{
			GlobalEventManager.RemoveListener<SyncCompleteEvent>(OnSettingsSyncComplete);
		}
			
		private void OnSettingsSyncComplete(SyncCompleteEvent syncCompleteEvent)
		{
			// Any failed sync, whatever its manager, goes to the error path; successful syncs from
			// managers that are not IServerSettingsManager are ignored.
			if(!syncCompleteEvent.Success)
			{
				GotErrorInRequiredActions();
			}
			else
			{
				if(syncCompleteEvent.Manager is IServerSettingsManager)
				{
					GameController.Instance.OnReceivedGlobalProperties();
					ThemeManager.GetInstance();

					// Preload, bundle download and settings each report to the gate on their own,
					// so they may finish in any order.
					ThemeManager.StartupPreload( () => travelGate.NotifyActionPerformed(PRELOAD_READY_ACTION) );

					DownloadInitialBundle();

					travelGate.NotifyActionPerformed(SERVER_SETTINGS_ACTION);
				}
			}
		}

		private void DownloadInitialBundle()
		{
			if(DefaultGameServerSettings.Configuration.LoadInitialBundleInEntry)
			{
				// Falls back to the name "initial" when no initial bundle name is set.
				var initialBundlename = !string.IsNullOrEmpty(RoomBundleSettings.InitialBundleName) ? RoomBundleSettings.InitialBundleName : "initial";

				var masterBundle = GameBundleHelper.GetMasterBundle(initialBundlename);
				if(masterBundle != null)
				{
					SplashScreen.ShowLoadingBar();
					// The bundle is unloaded first, then downloaded and loaded, with progress fed
					// to the splash loading bar.
					masterBundle.Unload(false);
					masterBundle.DownloadLoad( true,
						(bool success, bool canceled) => {
							if(success)
							{
								// Only here is the field set; the local variable of the same name
								// shadows it.
								this.masterBundle = masterBundle;
								travelGate.NotifyActionPerformed(BUNDLES_READY_ACTION);
							}
							else
							{
								DownloadError();
							}
						},
						(float progress) => {
							SplashScreen.UpdateLoadingProgress(progress);
						}
					);
				}
				else
				{
					// A missing master bundle is not fatal: it is logged and the step still counts
					// as done.
					PSLog.W(CommonLogCategories.AssetBundles)("No initial master bundle defined in global properties");
					travelGate.NotifyActionPerformed(BUNDLES_READY_ACTION);
				}
			}
			else
			{
				travelGate.NotifyActionPerformed(BUNDLES_READY_ACTION);
			}
		}

		private void DownloadError()
		{
			// Retries only the download, with a cancel button; the other gate actions stay as
			// reported.
			ShowErrorDialog( DownloadInitialBundle,
				"PopupError.GenericTitle", "PopupGeneric.FailedToLoadRequiredContent",
				true // Show cancel
			);
		}

		private void TravelToLoginOrGame(AssetBundleManager.MasterBundleConfig masterBundle)
		{
			// Receives the field, which is null when no bundle was loaded.
			GameClient.Instance.OnInitialBundleDownloaded(masterBundle);
			GameClient.Instance.OnInitialSetupFinished();

			ToastManager.InitializeToastManager();

			// by entering entry scene, we want to clean current user cache
			gameClient.ClearPlayerCache();

			AutoLogin();
		}
			
		private bool ShouldAutoLogin()
		{
			// No auto login without a valid token, or when a non-guest login still has a pending
			// guest merge question.
			if(!TalsavikConnection.CurrentToken.Token.IsValid() || 
				(TalsavikConnection.CurrentToken.LoginType != TalsavikConnection.LoginType.Guest && TalsavikConnection.CurrentGuestInfo.ShouldAskForMerge))
			{
				return false;
			}

			// E.g. a valid Guest token gives false under FacebookOnly and true under
			// FacebookOrGuest; any other configuration allows every login type.
			switch(DefaultGameServerSettings.Configuration.AutoLoginConfig)	
			{
				case AutoLoginConfiguration.FacebookOnly:		return (TalsavikConnection.CurrentToken.LoginType == TalsavikConnection.LoginType.Facebook);
				case AutoLoginConfiguration.FacebookOrGuest:	return (TalsavikConnection.CurrentToken.LoginType == TalsavikConnection.LoginType.Facebook ||
																		TalsavikConnection.CurrentToken.LoginType == TalsavikConnection.LoginType.Guest);
				default: 										return true;
			}
		}

		private void AutoLogin()
		{
			if(ShouldAutoLogin())
			{
				ScriptProfiler.Start<EntryAutoLoginStat>();
				var conn = GameController.Instance.Connection;
				conn.Retry(TalsavikConnection.CurrentToken.LoginType, (success) => {
					ScriptProfiler.Stop<EntryAutoLoginStat>();
					// Only a failure that is neither a network nor a maintenance error falls back
					// to the login scene; success or those two errors lead to no travel from here.
					if(!success && !conn.LastStatusError.IsNetworkError() && !conn.LastStatusError.IsMaintenanceError())
					{
						GoToLogin();
					}
				});
			}
			else
			{
				GoToLogin();
			}
		}

		private void GoToLogin()
		{
			SplashScreen.FinishEstLoading();
			// Travel starts at the splash screen's current progress so the bar carries on from
			// where it is.
			Traveler.TravelToScene(Traveler.TravelConfig.Transparent(BaseSettings<ProjectSettings>.GetInstance().SceneSettings.LoginScene.Name).SetInitialProgress(SplashScreen.Instance.LoadingProgress));
			// Stop Profiling
			ScriptProfiler.Stop<EntrySceneStat>();
			// Entry profiling ends at travel, and the next stat covers the time until the lobby or
			// game.
			ScriptProfiler.Start<EntryToLobbyOrGameStat>();

		}

		#region MatchMakingStateResponses

		protected override void OnLobbyJoin()
		{
			base.OnLobbyJoin();
			GoToLobby();
		}

		protected override void OnRoomJoin()
		{
			base.OnRoomJoin();
			GoToGame();
		}

		#endregion

		public override void FinishTravelToScene(string sceneName, [Optional, DefaultParameterValue(null)] string loadingMessage, object[] messageArgs)
		{
			SplashScreen.FinishEstLoading();
			// Same travel and profiling hand-off as GoToLogin, but to the scene the caller names.
			Traveler.TravelToScene(Traveler.TravelConfig.Transparent(sceneName).SetInitialProgress(SplashScreen.Instance.LoadingProgress));
			// Stop Profiling
			ScriptProfiler.Stop<EntrySceneStat>();
			ScriptProfiler.Start<EntryToLobbyOrGameStat>();
		}
		protected override void RegisterServerCommands()
		{
			RegisterRoomJoinCommands();
			RegisterUserVariablesInitializedCommand();
		}
	}
}
