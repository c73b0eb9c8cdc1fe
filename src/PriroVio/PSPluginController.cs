/*
 * A persistent singleton that bridges the game to a native Android wrapper class. On awake it
 * attaches the vibration, inbox and share components and initializes the wrapper; it forwards
 * pause and resume to the wrapper and hooks GameController's login and logout events in OnStart.
 * Native replies come back as JSON carrying a callback_id. AddCallback stores an action under a
 * fresh short id, and InvokeCallback looks it up, removes it and runs it on the main thread. The
 * static helpers each open the Java class for a single call.
 */
namespace PriroVio
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
    using TaldaRio;
    using TaldaRio.Extensions;
    using TaldaRio.Jobs;
    using XUPorterJSON;
	
    public class PSPluginController : PersistentSingleton < PSPluginController , ShowInHierarchy >
	{
		#region PREFERENCE KEYS
		public const string NOTIFICATIONS_ALWAYS_ON_PROP = "game.notifications.alwaysenabled";
		public const string NOTIFICATIONS_IN_APP_ENABLED_PROP = "game.notifications.inappenabled";
		#endregion

		#region PRIVATE VARIABLES
		private const string CLASS_NAME = "unity.talsavik.com.psplugin.unity.PSUnityWrapper";
		/// <summary>
		/// These are pending replies keyed by id. An entry leaves the table when its reply arrives,
		/// so its id can be handed out again.
		/// </summary>
		private readonly Dictionary<short, Action<Hashtable>> callbacks = new Dictionary<short, Action<Hashtable>>();
		/// <summary>
		/// This holds the last id handed out; the next search starts just above it.
		/// </summary>
		private short callbackIdGen = 0;
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Uses the live instance's object name, or "PSPLUGIN" when there is none.
		/// </summary>
		public string TAG { get { return PersistentSingleton < PSPluginController , ShowInHierarchy >.Instance ? PersistentSingleton < PSPluginController , ShowInHierarchy >.Instance.name : "PSPLUGIN"; } }
		public VibrationController VibrationController { get; private set; }
		public InboxController InboxController { get; private set; }
		public ShareController ShareController { get; private set; }
		#endregion

		#region FETCHING DELEGATES
		public static short AddCallback(Action<Hashtable> callback)
		{
			Dictionary<short, Action<Hashtable>> callbacks = PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.callbacks;

			// The search steps forward from the last issued id and skips ids that are still
			// pending. With a last id of 3 and ids 4 and 5 still waiting, the new id is 6.
			short id = PSPluginController.Instance.callbackIdGen;
			do
			{
				id++;
			} while (callbacks.ContainsKey(id));

			PSPluginController.Instance.callbackIdGen = id;

			callbacks.Add(id, callback);
			return id;
		}

		public void InvokeCallback( string message )
		{
			Hashtable messageHash = message.hashtableFromJson();
			// The native side has to echo the id it was given under callback_id.
			short callbackId = Convert.ToInt16( messageHash["callback_id"] );
			if( callbacks.ContainsKey(callbackId) )
			{
				var callback = callbacks[callbackId];
				// The entry is removed before queuing, so each callback fires at most once even if
				// the same id arrives again.
				callbacks.Remove(callbackId);
				// The callback receives the whole parsed message, including callback_id, and runs
				// on the main thread.
				TaskRunner.QueueOnMainThread(()=>
                                             { 
                                                 callback( messageHash );
                                             } );
			}
			else
			{
				PSLog.E( PSPluginLogCategories.PSPlugin, true ).Invoke(PSLog.Format("could not find callback for message {0}", message));
			}

		}
		#endregion

		#region BASECLASS OVERRIDES

        protected override void OnAwake()
		{
			base.OnAwake();
			
			PSLog.L( PSPluginLogCategories.PSPlugin, true ).Invoke(PSLog.Format("PSPlugin Enabled"));
			
			// GetOrAddComponent keeps a component that is already on the object instead of adding
			// a second one.
			VibrationController = ComponentExt.GetOrAddComponent<VibrationController>(this);
			InboxController = ComponentExt.GetOrAddComponent<InboxController>(this);
			ShareController = ComponentExt.GetOrAddComponent<ShareController>( this );

			// The using block releases the Java class reference after the single call.
			using( AndroidJavaClass unityWrapperClass = new AndroidJavaClass(CLASS_NAME))
			{
				unityWrapperClass.CallStatic("Initialize");
			}
		}

        protected override void OnStart()
        {
            // Both handlers only log a debug message; nothing in this class reacts further to
            // login or logout.
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted += new GameController.OnLoginCompletedDelegate(OnLoginCompleted);
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLogoutCompleted += new GameController.OnLogoutCompletedDelegate(OnLogoutCompleted);
        }
		
		protected override void OnShutdown()
		{
			base.OnShutdown ();
		}

		protected override void OnPause(bool pauseStatus)
		{
			base.OnPause(pauseStatus);

			using( AndroidJavaClass unityWrapperClass = new AndroidJavaClass(CLASS_NAME))
			{
				if( pauseStatus )
				{
					unityWrapperClass.CallStatic("onPause");
				}
				else
				{
					unityWrapperClass.CallStatic("onResume");
				}
			}
		}

		#endregion

		#region PLUGIN MANAGEMENT

		public void OnConnection()
		{
		}

		public void OnConnectionLost()
		{
		}

        public void OnLoginCompleted()
        {
            PSLog.D( PSPluginLogCategories.PushController, true ).Invoke(PSLog.Format("Platform needs to handle login!"));
        }

        public void OnLogoutCompleted()
        {
            PSLog.D( PSPluginLogCategories.PushController, true ).Invoke(PSLog.Format("Platform needs to handle logout!"));
        }
		#endregion

        public static string GetDeviceLocale()
		{
			using( AndroidJavaClass unityWrapperClass = new AndroidJavaClass(CLASS_NAME))
			{
				// The locale the device reports is passed through LocaleCodes.ValidateCultureName
				// before it is returned.
				return LocaleCodes.ValidateCultureName(unityWrapperClass.CallStatic<string>("GetDeviceLocale"));
			}
		}

		public static bool CheckPlayServices()
		{
			using( AndroidJavaClass unityWrapperClass = new AndroidJavaClass(CLASS_NAME))
			{
				return unityWrapperClass.CallStatic<bool>("CheckPlayServices");
			}
		}

		public static void KeepScreenAlwaysOn()
		{
			using( AndroidJavaClass unityWrapperClass = new AndroidJavaClass(CLASS_NAME))
			{
				unityWrapperClass.CallStatic("KeepScreenAlwaysOn");
			}
		}

		public static string GetSdCardPath()
		{
			string value = string.Empty;
			using( AndroidJavaClass unityWrapperClass = new AndroidJavaClass(CLASS_NAME))
			{
				value = unityWrapperClass.CallStatic<string>("GetSdCardPath");
			}

			// Appends ".talsavik" and the game name to the native storage root, so a root of
			// "/sdcard" gives "/sdcard/.talsavik/<game name>".
			return value = Utils.CombinePaths(value, ".talsavik", ProjectSettings.GetGameName());
		}
	}
}
