using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TaldaRio
{
    /// <summary>
    /// A TCP socket of the remote admin channel. Data goes in frames: one type byte, a 4-byte
    /// big-endian length, then the payload. Events are raised on the socket's own threads.
    /// </summary>
    public abstract class NetSocket
    {
        public Action<NetSocket, int> OnSendData;
        public Action<NetSocket, byte[]> OnReceiveData;
        public Action<NetSocket, Exception> OnSendError;
        public Action<NetSocket, Exception> OnReveiceError;
        public Action<NetSocket> OnDisconnect;

        public string Name { get; private set; }

        protected NetSocket(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// A connected TCP socket that sends and receives frames.
    /// </summary>
    public class NetSocketClient : NetSocket
    {
        public enum NetMessageType : byte
        {
            Disconnect,
            Frame
        }

        protected readonly TcpClient client;
        private readonly object sendLock = new object();
        private volatile bool closing;

        public NetSocketClient(TcpClient client, string name) : base(name)
        {
            this.client = client;
        }

        public void Send(INetMessage message)
        {
            Send(message.Serialize(), NetMessageType.Frame);
        }

        public void Send(byte[] data, NetMessageType type)
        {
            data = data ?? new byte[0];
            try
            {
                var frame = new byte[5 + data.Length];
                frame[0] = (byte)type;
                frame[1] = (byte)(data.Length >> 24);
                frame[2] = (byte)(data.Length >> 16);
                frame[3] = (byte)(data.Length >> 8);
                frame[4] = (byte)data.Length;
                Array.Copy(data, 0, frame, 5, data.Length);
                lock (sendLock)
                {
                    client.GetStream().Write(frame, 0, frame.Length);
                }
                if (OnSendData != null) OnSendData(this, data.Length);
            }
            catch (Exception e)
            {
                if (OnSendError != null) OnSendError(this, e);
            }
        }

        /// <summary>
        /// Starts reading frames on a background thread; it looks every timeout seconds whether
        /// the socket was closed. A Disconnect frame or the end of the stream disconnects.
        /// </summary>
        public void BeginReceive(int timeout)
        {
            client.ReceiveTimeout = Math.Max(1, timeout) * 1000;
            new Thread(ReceiveLoop) { IsBackground = true, Name = Name }.Start();
        }

        private void ReceiveLoop()
        {
            try
            {
                var stream = client.GetStream();
                var header = new byte[5];
                while (!closing)
                {
                    if (!ReadFully(stream, header))
                        break;
                    int length = (header[1] << 24) | (header[2] << 16) | (header[3] << 8) | header[4];
                    var data = new byte[length];
                    if (!ReadFully(stream, data) || header[0] == (byte)NetMessageType.Disconnect)
                        break;
                    if (OnReceiveData != null) OnReceiveData(this, data);
                }
            }
            catch (Exception e)
            {
                if (!closing && OnReveiceError != null) OnReveiceError(this, e);
                return;
            }
            if (!closing && OnDisconnect != null) OnDisconnect(this);
        }

        // False at the end of the stream; read timeouts only give the loop a chance to stop.
        private bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n;
                try
                {
                    n = stream.Read(buffer, read, buffer.Length - read);
                }
                catch (IOException e) when (e.InnerException is SocketException && ((SocketException)e.InnerException).SocketErrorCode == SocketError.TimedOut)
                {
                    if (closing) return false;
                    continue;
                }
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        public void Disconnect()
        {
            closing = true;
            client.Close();
        }
    }

    /// <summary>
    /// The client end of the channel: connects to a server in the background.
    /// </summary>
    public class NetSocketConnect : NetSocketClient
    {
        public Action<NetSocketConnect> OnConnected;
        public Action<NetSocket, Exception> OnConnectedError;

        public NetSocketConnect(TcpClient client, string name) : base(client, name)
        {
        }

        public void Connect(IPAddress ip, int port)
        {
            client.BeginConnect(ip, port, result =>
            {
                try
                {
                    client.EndConnect(result);
                }
                catch (Exception e)
                {
                    if (OnConnectedError != null) OnConnectedError(this, e);
                    return;
                }
                if (OnConnected != null) OnConnected(this);
            }, null);
        }
    }

    /// <summary>
    /// A remote admin tool connected to the game's NetAdminServer.
    /// </summary>
    public class NetSocketAdmin : NetSocketClient
    {
        public NetSocketAdmin(TcpClient client, string name) : base(client, name)
        {
        }
    }
}
