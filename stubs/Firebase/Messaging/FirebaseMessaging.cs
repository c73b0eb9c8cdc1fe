// Stand-in for the Firebase Unity SDK's Cloud Messaging (Firebase.Messaging.FirebaseMessaging): a token is handed out once, on the main loop; no message arrives.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; private set; }
    }

    public class FirebaseMessage
    {
        public string MessageId { get; set; }
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public bool NotificationOpened { get; set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; private set; }
    }

    public sealed class FirebaseMessaging
    {
        static EventHandler<TokenReceivedEventArgs> tokenReceived;
        // Lives as long as the app run (a restarted engine destroys it, and the next run registers anew).
        static GameObject registration;

        // The topics this device is in.
        public static readonly HashSet<string> Topics = new HashSet<string>();

        // As the SDK does, the first listener starts registration; its token then comes once, in a later frame.
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                if (!registration) tokenReceived = null;
                tokenReceived += value;
                if (registration) return;
                registration = new GameObject("FirebaseMessagingStandIn");
                UnityEngine.Object.DontDestroyOnLoad(registration);
                registration.AddComponent<TokenDispatch>();
            }
            remove { tokenReceived -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public static Task RequestPermissionAsync() { return Task.CompletedTask; }

        public static Task SubscribeAsync(string topic)
        {
            lock (Topics) Topics.Add(topic);
            return Task.CompletedTask;
        }

        public static Task UnsubscribeAsync(string topic)
        {
            lock (Topics) Topics.Remove(topic);
            return Task.CompletedTask;
        }

        class TokenDispatch : MonoBehaviour
        {
            void Update()
            {
                Destroy(this);
                if (tokenReceived != null) tokenReceived(null, new TokenReceivedEventArgs("standin-" + Guid.NewGuid().ToString("N")));
            }
        }
    }
}
