/*
 * Subscribes the device to Firebase Cloud Messaging topics for login state, game language and hour
 * of last connection, registers the push token with the game server, and hands incoming messages
 * to FirebasePlugin's action queue. FirebasePlugin runs initialize, which sets up topics, requests
 * notification permission and hooks Firebase and game events, then reports ready only after three
 * knocks on initGate. Token registration is driven both by token arrival and by login, and the
 * last registered token kept in Prefs stops the same token being posted twice until logout clears
 * it.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Events;
using TaldaRio.Extensions;
using UnityEngine;
using TaldaRio;
using TaldaRio.Jobs;
using TaldaRio.REST;
using TaldaRio.Plugins.FirebaseIntegration;
using Firebase.Messaging;
using Debug = UnityEngine.Debug;
using TaldaRio.Settings;
using UnityEngine.Events;

namespace TaldaRio.Plugins.FirebaseIntegration
{
	public class FirebaseMessaging : IFirebaseMessaging, IFirebaseFeature
	{
		const string MESSAGE_TYPE_SEND = "send_event";
		const string LANG_INTERNATIONAL = "Int";
		const string TOPIC_LOGGED_IN = "LoggedIn";
		const string TOPIC_NOT_LOGGED_IN = "NotLoggedIn";
		const string TOPIC_LANG = "Lang.{0}";
		const string TOPIC_LAST_CONNECT = "LastConnect.{0}";

		const string LAST_LANG_PREFS_KEY = "ps.firebase.lastlang";
		const string LAST_CONNECT_PREFS_KEY = "ps.firebase.lastconnect";

        const string PREFS_KEY_FIREBASE_TOKEN = "ps.firebase.token";

		string token;
		public string Token { get { return this.token; } } 
		bool pendingTokenRegistration;
		public bool GameLoaded { get; private set; }

		public FirebaseMessageAction PendingAction;

		MultiGate initGate;
		public void initialize (Action<bool> onFinished)
		{
			PSLog.L (FirebaseLogCategories.FirebaseMessaging).Invoke("FirebaseMessaging has been initialized".Format ());

			//Expecting token, Notif Permission and end of setup
			initGate = new MultiGate (3, 
				                     delegate {
					onFinished.SafeInvoke (true);
				}
			);

			UnSubscribe (TOPIC_LOGGED_IN, success => {
				Subscribe (TOPIC_NOT_LOGGED_IN);
			});

			//Setup game language Topic
			string lcode = LocaleCodes.LocaleCode (PriroVio.PSPluginController.GetDeviceLocale ());

			// An unlisted locale falls back to "Int", so the device joins Lang.Int.
			if (DefaultGameServerSettings.Configuration.Notifications.KnownLangs.IndexOf (lcode) == -1) { //if we dont know this language, set to default int
				lcode = LANG_INTERNATIONAL;
			} 

			// Reads the previous language before saving the current one; if it changed, e.g. from
			// fr to de, the device leaves Lang.fr before joining Lang.de, otherwise it just joins
			// the current topic.
			string lastLang = Prefs.Get (LAST_LANG_PREFS_KEY, lcode); 
			Prefs.Set (LAST_LANG_PREFS_KEY, lcode);
			if (lastLang != lcode) {
				UnSubscribe (TOPIC_LANG.Fmt (lastLang), success => {
					Subscribe (TOPIC_LANG.Fmt (lcode));
				});
			} else {
				Subscribe (TOPIC_LANG.Fmt (lcode));
			}

			//Setup Last time connect
			DateTime date = TimeUtils.GetUtcTimeNow();
			// The hour is taken one hour ahead of UTC, so at 23:30 UTC currentHour is 0 and the
			// topic is LastConnect.0; the same leave-then-join swap as for language applies when
			// the stored hour differs.
			int currentHour = date.AddHours(1).Hour;
			int lastHour = Prefs.Get (LAST_CONNECT_PREFS_KEY, currentHour);
			Prefs.Set (LAST_CONNECT_PREFS_KEY, currentHour);
			if (lastHour != currentHour)
			{
				UnSubscribe(TOPIC_LAST_CONNECT.Fmt(lastHour), success => {
					Subscribe(TOPIC_LAST_CONNECT.Fmt(currentHour));
				});
			}
			else
			{
				Subscribe(TOPIC_LAST_CONNECT.Fmt(currentHour));
			}

			Firebase.Messaging.FirebaseMessaging.RequestPermissionAsync ().ContinueWith (task => {
				PersistentSingleton<FirebasePlugin, ShowInHierarchy>.Instance.LogTaskCompletion (task, "RequestPermissionAsync");
				initGate.Knock ();
			});

			Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
			Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;

			//Lets track playerLogin
			PersistentEventManager<GlobalEventManager>.AddListener<AppLoginEvent> (OnLogin);
			PersistentEventManager<GlobalEventManager>.AddListener<AppLogoutEvent> (OnLogout);
			PersistentEventManager<GlobalEventManager>.AddListener<AppLifeCycleTravelOutroCompletedEvent> (OnTravelOutroComplete);

			initGate.Knock ();
		}
		void OnTokenReceived(object sender, TokenReceivedEventArgs e) {
			PSLog.L (FirebaseLogCategories.FirebaseMessaging).Invoke("Received Registration Token: {0}".Format (e.Token));

			this.token = e.Token;
			initGate.Knock ();

			// If the token arrives after login, OnLogin had no token to send, so registration
			// happens here instead.
			if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsLoggedIn) {
				RegisterToken ();
			}
		}

		void RegisterToken ()
		{
			// Skips empty tokens and one equal to the last successfully registered token; Prefs is
			// updated only on a successful response, so a failed post is tried again on the next
			// token or login.
			if (StringUtils.IsValid (token) && !token.Equals (Prefs.Get (PREFS_KEY_FIREBASE_TOKEN, string.Empty))) {
				string path = "/fcm/{0}/{1}/token".Fmt (ProjectSettings.GetGameName (), ProjectSettings.GetPlatformLabel ());
				Dictionary<string, object> dictionary = new Dictionary<string, object>{ 
					{ "token", token },
					{ "idDevice", DeviceIdentification.TalsaVikDeviceId }
				};
				RESTClient.Form (path, dictionary, null, delegate(RESTClientResponse response)
				{
                    if (response.IsSuccess) {
                        Prefs.Set(PREFS_KEY_FIREBASE_TOKEN, token);
                    }
											
				});

			}
		}
		void OnMessageReceived(object sender, MessageReceivedEventArgs receivedArgs) {
			PersistentSingleton<FirebasePlugin, ShowInHierarchy>.Instance.QueueAction (new FirebaseMessageAction (this, receivedArgs));
		}

		void Subscribe (string topic, Action<bool> onComplete=null)
		{
			// The callback gets task.IsCompleted, which is true for any finished task including
			// faulted or canceled ones; the chained calls in this class ignore the flag and use it
			// only to continue in order.
			Firebase.Messaging.FirebaseMessaging.SubscribeAsync(topic).ContinueWith(task => {
				PersistentSingleton<FirebasePlugin, ShowInHierarchy>.Instance.LogTaskCompletion (task, "Subscribe: {0}".Fmt (topic));
				onComplete.SafeInvoke (task.IsCompleted);
			});
		}

		void UnSubscribe (string topic, Action<bool> onComplete=null)
		{
			Firebase.Messaging.FirebaseMessaging.UnsubscribeAsync(topic).ContinueWith(task => {
				PersistentSingleton<FirebasePlugin, ShowInHierarchy>.Instance.LogTaskCompletion (task, "UnSubscribe: {0}".Fmt (topic));
				onComplete.SafeInvoke (task.IsCompleted);
			});
		}

		void OnLogin(AppLoginEvent e)
		{
			RegisterToken ();

			//Update Topic
			UnSubscribe (TOPIC_NOT_LOGGED_IN, success => {
				Subscribe (TOPIC_LOGGED_IN);
			});
		}

		void OnLogout(AppLogoutEvent e)
		{
            // Clearing the stored token makes the next login post it again even if it is
            // unchanged.
            Prefs.DeleteKey(PREFS_KEY_FIREBASE_TOKEN);
		}

		void OnTravelOutroComplete(AppLifeCycleTravelOutroCompletedEvent e)
		{
			// GameLoaded becomes true once a travel away from the Login or Entry scene finishes
			// and is never set back to false in this class.
			Scene.SceneType type = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType;

			switch (type) 
			{
				case Scene.SceneType.Login:
				case Scene.SceneType.Entry:
					GameLoaded = true;
					break;
			}
		}
	}
}
