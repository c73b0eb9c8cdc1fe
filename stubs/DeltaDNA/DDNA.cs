// Stand-in for the deltaDNA SDK's DDNA, its Settings and DeltaDNA.Singleton<T>: keeps the events recorded in a list and sends nothing.
using System.Collections.Generic;

namespace DeltaDNA
{
    /// <summary>
    /// Builds a plain object under a lock, where the SDK's Singleton makes a Unity component on its
    /// own GameObject.
    /// </summary>
    public class Singleton<T> where T : new()
    {
        static T instance;
        static readonly object gate = new object();

        public static T Instance { get { lock (gate) return instance == null ? instance = new T() : instance; } }
    }

    public class Settings
    {
        public bool DebugMode { get; set; }
        public bool OnFirstRunSendNewPlayerEvent { get; set; } = true;
        public bool OnInitSendGameStartedEvent { get; set; } = true;
        public bool OnInitSendClientDeviceEvent { get; set; } = true;
    }

    public class DDNA : Singleton<DDNA>
    {
        public Settings Settings { get; } = new Settings();
        public string ClientVersion { get; set; }
        public string PushNotificationToken { get; private set; }
        public string AndroidRegistrationID { get; private set; }
        public string UserID { get; private set; }

        // Every event recorded, in order, for a test to read.
        public List<KeyValuePair<string, Dictionary<string, object>>> RecordedEvents { get; } = new List<KeyValuePair<string, Dictionary<string, object>>>();

        /// <summary>
        /// Only keeps userID and sends nothing; the SDK starts a session that uploads events to
        /// collectURL.
        /// </summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            UserID = userID;
        }

        public void StopSDK() { }

        public void RecordEvent(string eventName, Dictionary<string, object> eventParams)
        {
            lock (RecordedEvents) RecordedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, eventParams));
        }
    }
}
