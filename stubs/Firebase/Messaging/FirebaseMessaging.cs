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
        static bool tokenScheduled;

        // The topics this device is in.
        public static readonly HashSet<string> Topics = new HashSet<string>();

        // As the SDK does, the first listener starts registration; its token then comes once, in a later frame.
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                if (tokenScheduled) return;
                tokenScheduled = true;
                var runner = new GameObject("FirebaseMessagingStandIn");
                UnityEngine.Object.DontDestroyOnLoad(runner);
                runner.AddComponent<TokenDispatch>();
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
                Destroy(gameObject);
                if (tokenReceived != null) tokenReceived(null, new TokenReceivedEventArgs("standin-" + Guid.NewGuid().ToString("N")));
            }
        }
    }
}
