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
        static TaskCompletionSource<bool> permission;
        static bool tokenWanted;
        static readonly string token = "standin-" + Guid.NewGuid().ToString("N");
        static GameObject runner;

        // The topics this device is in.
        public static readonly HashSet<string> Topics = new HashSet<string>();

        // As the SDK does, adding a listener starts registration; the device's token then comes once, on the main loop.
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { tokenReceived += value; tokenWanted = true; Run(); }
            remove { tokenReceived -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        // Granted on the next frame, as a device answers after the caller has gone on.
        public static Task RequestPermissionAsync()
        {
            if (permission == null || permission.Task.IsCompleted) permission = new TaskCompletionSource<bool>();
            Run();
            return permission.Task;
        }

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

        static void Run()
        {
            if (runner != null) return;
            runner = new GameObject("FirebaseMessagingStandIn");
            UnityEngine.Object.DontDestroyOnLoad(runner);
            runner.AddComponent<Dispatch>();
        }

        // Answers the permission, then, a tenth of a second later (the answer's continuations have run by then), hands out the token.
        class Dispatch : MonoBehaviour
        {
            float tokenAt;

            void Update()
            {
                // The answer's continuations run on the thread pool: the main loop gives them a moment before going on, so the game's
                // init gate is knocked from one thread at a time; the token follows a tenth of a second of game time later.
                if (permission != null && permission.TrySetResult(true)) { System.Threading.Thread.Sleep(50); tokenAt = Time.time + 0.1f; }
                if (!tokenWanted || Time.time < tokenAt) return;
                tokenWanted = false;
                if (tokenReceived != null) tokenReceived(null, new TokenReceivedEventArgs(token));
            }
        }
    }
}
