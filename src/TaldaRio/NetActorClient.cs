/*
 * Client side of a connection: Connect creates one socket and starts connecting, the connect
 * callback starts receiving, and Close tears the socket down so Connect can run again. Send and
 * receive errors from the base class are turned into a single OnConnectionError report after
 * closing. IsConnected guards Close under closeLock, so repeated close triggers do the work once.
 */
using System;
using System.Net.Sockets;
using System.Net;

using TaldaRio.Jobs;

namespace TaldaRio
{
	/// <summary>
	/// A client object that handles connecting to a server and exchanging
	/// data with the server.
	/// </summary>
	public class NetActorClient : NetActor
    {
        private NetSocketConnect server;

        public Action OnConnected;
        public Action<Exception> OnConnectionError;

        /// <summary>
        /// Stored by Connect and passed to BeginReceive once the connection succeeds.
        /// </summary>
        private int timeout;

        public NetActorClient(string name) : base(name)
        {
        }

        public bool IsConnected{get; private set;}

        public bool Connect<T>(IPAddress ip, int port, int timeout = 30) where T : INetMessage
        {
            // A non-null server means a socket already exists, and Close must null it before
            // another Connect is accepted.
            if (server == null)
            {
                IsConnected = false;

                Log($"Connecting to {ip}:{port}");

                try
                {
                    this.timeout = timeout;

                    server = CreateClientSocket<NetSocketConnect, T>();
                    server.OnConnectedError = OnConnectedError;
                    server.OnConnected = OnSocketConnected;

                    // Removing the handler before adding it keeps it subscribed only once across
                    // repeated Connect calls.
                    OnSendError -= OnConnectionLostError;
                    OnSendError += OnConnectionLostError;

                    OnReceiveError -= OnConnectionLostError;
                    OnReceiveError += OnConnectionLostError;

                    // Set before the attempt so that Close, which does nothing while IsConnected
                    // is false, can still tear the socket down if OnConnectedError fires.
                    IsConnected = true;

                    // True only means the attempt started; success or failure arrives later
                    // through OnConnected or OnConnectionError.
                    server.Connect(ip, port);

                    return true;
                }
                catch (Exception e)
                {
                    Warn($"Exception when attempting to connect to ({ip}:{port}): {e}");
                }
            }
            else
            {
                Warn("Can not connect because we are already connected");
            }

            return false;
        }

        public virtual void Send(INetMessage message)
        {
            // Needs a prior Connect; after Close, server is null and this throws a
            // NullReferenceException.
            server.Send(message);
        }

        public override void Close()
        {
            lock (closeLock)
            {
                // IsConnected is cleared first, inside the lock, so later calls from the
                // disconnect and error paths do nothing.
                if (IsConnected)
                {
                    IsConnected = false;

                    Log("Closing Client");

                    if (server != null)
                    {
                        // A Disconnect message with no payload goes out before the socket is
                        // dropped; nulling server afterwards lets Connect run again.
                        server.Send(null, NetSocketClient.NetMessageType.Disconnect);

                        server.Disconnect();

                        server = null;
                    }

                    Log("Closing Client - Done");

                    base.Close();
                }
            }
        }

        protected virtual void OnSocketConnected(NetSocketConnect socket)
        {
            Log("Connected to server");
            socket.BeginReceive(timeout);
            IsConnected = true;

            if (OnConnected != null)
            {
                TaskRunner.QueueOnMainThread(OnConnected);
            }
        }

        protected virtual void OnConnectedError(NetSocket socket, Exception exception)
        {
            Warn("Connect error: " + exception);

            Close();

            if (OnConnectionError != null)
            {
                TaskRunner.QueueOnMainThread(() =>
                {
                    // Checked again because the handler may be cleared between queuing and
                    // running.
                    if (OnConnectionError != null)
                    {
                        OnConnectionError(exception);
                    }
                });
            }
        }

        /// <summary>
        /// Subscribed to OnSendError and OnReceiveError in Connect, so it runs from the base
        /// class's queued callbacks.
        /// </summary>
        protected virtual void OnConnectionLostError(Exception exception)
        {
            Warn($"Connection error: {exception}");

            Close();

            if (OnConnectionError != null)
            {
                TaskRunner.QueueOnMainThread(() =>
                {
                    if (OnConnectionError != null)
                    {
                        OnConnectionError(exception);
                    }
                });
            }
        }
    }
}
