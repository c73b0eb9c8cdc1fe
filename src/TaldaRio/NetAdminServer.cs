/*
 * Runs a loopback-only TCP admin server. A background thread accepts tool connections into a
 * shared client list. Each AdminCommand message becomes an AdminCommand that carries the sender's
 * socket and the message id and is passed to GameClient, and log lines can be broadcast to every
 * client. The clients list is touched by the accept thread, socket callbacks, logging threads and
 * Close, so every access takes its lock. Close stops the listener, disconnects every client, and
 * does nothing once the listener is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TaldaRio.AdminCommands;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// The game's end of the remote admin channel: listens on the loopback interface, takes admin
    /// commands from the connected tools (run by GameClient on the main thread, answered to the
    /// tool that sent them) and, with EnableRemoteLog, sends them every log line.
    /// </summary>
    public class NetAdminServer : NetActor
    {
        /// <summary>
        /// Init binds this fixed port only on IPAddress.Loopback, so connections come from the
        /// local machine.
        /// </summary>
        public const int PORT = 7070;

        public enum AdminServerMessageType
        {
            AdminCommand,
            AdminCommandResponse,
            Log
        }

        /// <summary>
        /// One message of the channel, sent as the UTF-8 JSON {"id", "type", "data"}.
        /// </summary>
        public class NetAdminMessage : INetMessage
        {
            public int Id;
            public AdminServerMessageType Type;
            public Hashtable Data;

            public NetAdminMessage()
            {
            }

            public NetAdminMessage(int id, AdminServerMessageType type, Hashtable data)
            {
                Id = id;
                Type = type;
                Data = data;
            }

            public byte[] Serialize()
            {
                // A null Data is sent as an empty object, so the JSON always holds a "data" hash;
                // the enum is written as its integer value.
                var hash = new Hashtable { { "id", Id }, { "type", (int)Type }, { "data", Data ?? new Hashtable() } };
                return Encoding.UTF8.GetBytes(hash.ToJSONString());
            }

            public void Deserialize(byte[] bytes)
            {
                var hash = Encoding.UTF8.GetString(bytes).FromJSONString();
                Id = hash.GetInt("id");
                // AdminCommand is passed as the default for the "type" field.
                Type = hash.GetEnum("type", AdminServerMessageType.AdminCommand);
                Data = hash.GetHash("data", new Hashtable());
            }
        }

        /// <summary>
        /// logMessageReceivedThreaded can fire on any thread, so each thread keeps its own flag for
        /// whether it is inside OnLog.
        /// </summary>
        [ThreadStatic]
        private static bool sendingLog;

        private TcpListener listener;
        private readonly List<NetSocketAdmin> clients = new List<NetSocketAdmin>();
        private bool enableRemoteLog;

        public NetAdminServer(string name) : base(name)
        {
        }

        public bool IsListening { get { return listener != null; } }

        public bool EnableRemoteLog
        {
            get { return enableRemoteLog; }
            set
            {
                // Removing first keeps OnLog attached at most once, even when true is set twice in
                // a row.
                Application.logMessageReceivedThreaded -= OnLog;
                if (value)
                    Application.logMessageReceivedThreaded += OnLog;
                enableRemoteLog = value;
            }
        }

        public void Init()
        {
            listener = new TcpListener(IPAddress.Loopback, PORT);
            listener.Start();
            GameClient.Instance.RegisterAdminCommand(AdminCommandType.ToggleRemoteLogging, OnToggleRemoteLogging);
            new Thread(AcceptLoop) { IsBackground = true, Name = Name }.Start();
            Log("Listening on port " + PORT);
        }

        private void AcceptLoop()
        {
            try
            {
                // Close sets listener to null before stopping it, which ends this loop; the
                // blocked accept then throws, and the null check below keeps that expected
                // exception from being warned about.
                while (listener != null)
                {
                    var socket = CreateClientSocket<NetSocketAdmin, NetAdminMessage>(listener.AcceptTcpClient());
                    lock (clients)
                    {
                        clients.Add(socket);
                    }
                    socket.BeginReceive(1);
                }
            }
            catch (Exception e)
            {
                if (listener != null)
                    Warn("Accept error: " + e);
            }
        }

        protected override void OnSocketReceiveData(NetSocket socket, byte[] data)
        {
            var message = (NetAdminMessage)CreateNetMessage(data);
            if (message.Type == AdminServerMessageType.AdminCommand)
            {
                // Only AdminCommand messages are acted on; other types from a tool are ignored.
                // The socket goes with the command so the response can be sent back to that tool.
                var command = AdminCommand.FromHash(message.Data, socket as NetSocketAdmin);
                command.Id = message.Id;
                GameClient.Instance.SendAdminCommand(command);
            }
        }

        /// <summary>
        /// A tool that goes away is dropped; the server keeps listening.
        /// </summary>
        protected override void OnSocketDisconnect(NetSocket socket)
        {
            Log("Admin client disconnected");
            lock (clients)
            {
                clients.Remove(socket as NetSocketAdmin);
            }
        }

        private void OnToggleRemoteLogging(AdminCommand command)
        {
            // Going through the property attaches or removes the log handler together with the
            // flag.
            EnableRemoteLog = !EnableRemoteLog;
            command.FinishCommand(AdminCommandResponseType.Success);
        }

        // Lines logged while a line is being sent (send errors) are not sent again.
        private void OnLog(string message, string stackTrace, LogType type)
        {
            if (sendingLog)
                return;
            sendingLog = true;
            var item = new Logger.LogItem(message, stackTrace, type, TimeUtils.CurrentTimeMillis());
            var logMessage = new NetAdminMessage(0, AdminServerMessageType.Log, item.ToHash());
            lock (clients)
            {
                // Holding the lock keeps clients added or removed on other threads from changing
                // the list mid-loop; every client gets the same message instance.
                foreach (var client in clients)
                    client.Send(logMessage);
            }
            sendingLog = false;
        }

        public override void Close()
        {
            lock (closeLock)
            {
                // A null listener means Init never ran or Close already did, so repeated calls
                // return early.
                if (listener == null)
                    return;
                EnableRemoteLog = false;
                GameClient.Instance.UnregisterAdminCommand(AdminCommandType.ToggleRemoteLogging, OnToggleRemoteLogging);
                var oldListener = listener;
                // Cleared before Stop so AcceptLoop sees null when its pending accept throws.
                listener = null;
                oldListener.Stop();
                lock (clients)
                {
                    foreach (var client in clients)
                    {
                        // Each client is sent a Disconnect message before its socket is closed;
                        // the list is then emptied.
                        client.Send(null, NetSocketClient.NetMessageType.Disconnect);
                        client.Disconnect();
                    }
                    clients.Clear();
                }
                base.Close();
            }
        }
    }
}
