/*
 * Base for network endpoints: it builds client or listening sockets by reflection and wires their
 * callbacks to its own virtual handlers. It re-raises socket events through its public Action
 * fields by handing them to TaskRunner.QueueOnMainThread instead of calling them directly.
 * Received bytes are turned into messages of the type chosen when the socket was created.
 * Subclasses override Close and the handlers to add connection state, and a socket disconnect
 * always closes the actor before it is reported.
 */
using System;
using System.Net.Sockets;
using System.Net;

using TaldaRio.Jobs;

using UnityEngine;

namespace TaldaRio
{
	/// <summary>
    /// Represents a actor participanting on the network
    /// </summary>
    public abstract class NetActor
	{
        public Action<bool> OnSendData;
        public Action<INetMessage> OnReceiveData;
        public Action<NetSocket> OnDisconnected;
        public Action<Exception> OnSendError;
        public Action<Exception> OnReceiveError;

        public Action OnClosed;

        /// <summary>
        /// The lock object to make sure the Close method is only called once
        /// </summary>
        protected object closeLock = new object();

        public String Name { get; private set; }

        /// <summary>
        /// Message type set by the most recent CreateClientSocket or CreateListenSocket call.
        /// CreateNetMessage instantiates it by reflection, so it needs a parameterless constructor
        /// and must implement INetMessage.
        /// </summary>
        public Type NetMessage;

        public NetActor(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Close the network actor
        /// </summary>
        public virtual void Close()
        {
            OnClosed?.Invoke();
        }

        /// <summary>
        /// Create a client socket with the desired socket type
        /// </summary>
        protected T CreateClientSocket<T,T2>() where T : NetSocket where T2 : INetMessage
        {
            return CreateClientSocket<T, T2>(new TcpClient());
        }

        protected T CreateClientSocket<T, T2>(TcpClient client) where T : NetSocket where T2 : INetMessage
        {
            // T must have a constructor taking (TcpClient, string); the actor's Name is passed as
            // the second argument.
            T socket = (T)Activator.CreateInstance(typeof(T), client, Name);

            NetMessage = typeof(T2);

            // Every socket event is routed to this actor's virtual handlers, and these assignments
            // replace any handlers the socket already had.
            socket.OnSendData = OnSocketSendData;
            socket.OnReceiveData = OnSocketReceiveData;
            socket.OnSendError = OnSocketSendError;
            socket.OnReveiceError = OnSocketReceiveError;
            socket.OnDisconnect = OnSocketDisconnect;

            return socket;
        }

        /// <summary>
        /// Create a socket that listens for the desired socket type on the desired IP and Port
        /// </summary>
        protected T CreateListenSocket<T,T2>(IPAddress ip, int port) where T : NetSocket where T2 : INetMessage
        {
            return CreateListenSocket<T,T2>(new TcpListener(ip, port));
        }

        protected T CreateListenSocket<T, T2>(TcpListener listener) where T : NetSocket where T2 : INetMessage
        {
            // Same wiring as the client variant, but T must have a constructor taking
            // (TcpListener, string).
            T socket = (T)Activator.CreateInstance(typeof(T), listener, Name);

            NetMessage = typeof(T2);

            socket.OnSendData = OnSocketSendData;
            socket.OnReceiveData = OnSocketReceiveData;
            socket.OnSendError = OnSocketSendError;
            socket.OnReveiceError = OnSocketReceiveError;
            socket.OnDisconnect = OnSocketDisconnect;

            return socket;
        }

        public virtual INetMessage CreateNetMessage(byte[] data)
        {
            INetMessage msg = Activator.CreateInstance(NetMessage) as INetMessage;

            // Null or empty data yields a freshly constructed message, and Deserialize is not
            // called.
            if (data != null && data.Length > 0)
            {
                msg.Deserialize(data);
            }

            return msg;
        }

        public virtual void Send(NetSocketClient socket, INetMessage message)
        {
            // Messages are serialized and sent as a Frame; the Disconnect type is sent separately
            // by NetActorClient.Close.
            socket.Send(message.Serialize(), NetSocketClient.NetMessageType.Frame);
        }

        protected virtual void OnSocketSendData(NetSocket socket, int bytesSend)
        {
            if (OnSendData != null)
            {
                // Subscribers learn only whether any bytes went out: 0 maps to false and 512 maps
                // to true.
                TaskRunner.QueueOnMainThread(() => OnSendData(bytesSend > 0));
            }
        }

        protected virtual void OnSocketReceiveData(NetSocket socket, byte[] data)
        {
            if (OnReceiveData != null)
            {
                // The message is deserialized here, before queuing, and only when someone is
                // subscribed; the queued callback just delivers the finished object.
                INetMessage msg = CreateNetMessage(data);   

                TaskRunner.QueueOnMainThread(() =>
                {
                    OnReceiveData(msg);
                });
            }
        }

        protected virtual void OnSocketDisconnect(NetSocket socket)
        {
            Log("Socket Disconnected");

            // Close runs right away, ahead of the queued OnDisconnected, so the actor is already
            // closed when subscribers are called.
            Close();

            if (OnDisconnected != null)
            {
                TaskRunner.QueueOnMainThread(() => OnDisconnected(socket));
            }
        }

        protected virtual void OnSocketSendError(NetSocket socket, Exception exception)
        {
            Warn($"Send error: {exception}");

            if (OnSendError != null)
            {
                TaskRunner.QueueOnMainThread(() => OnSendError(exception));
            }

            
        }

        protected virtual void OnSocketReceiveError(NetSocket socket, Exception exception)
        {
            Warn($"Receive error: {exception}");

            if (OnReceiveError != null)
            {
                TaskRunner.QueueOnMainThread(() => OnReceiveError(exception));
            }
        }

        public void Log(string message)
        {
            // Every line is prefixed with the runtime type and Name, for example
            // "[NetActorClient:lobby] Socket Disconnected".
            Debug.Log($"[{GetType()}:{Name}] {message}");
        }

        public void Warn(string message)
        {
            Debug.LogWarning($"[{GetType()}:{Name}] {message}");
        }

        public void Error(string message)
        {
            Debug.LogError($"[{GetType()}:{Name}] {message}");
        }
    }
}
