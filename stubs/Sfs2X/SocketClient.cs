// Stand-in for Sfs2X.Core.Sockets SocketClient (SmartFoxServer 2X client): the connection with its reconnection timer;
// the private members are the ones the game reaches by reflection (SmartFoxUtils).
using System.Collections;
using System.Timers;
using Sfs2X.Core;

namespace Sfs2X
{
	public class SocketClient
	{
		readonly SmartFox sfs;
		double reconnectionDelayMillis = 1000;
		readonly Timer retryTimer = new Timer { AutoReset = false };
		int reconnCounter = 1;

		public class SocketLayer
		{
			readonly SocketClient owner;
			internal SocketLayer(SocketClient owner) { this.owner = owner; }
			public bool IsConnected => owner.sfs.IsConnected;
			public void Disconnect() => owner.Dropped();
		}

		public SocketLayer Socket { get; }
		public int ReconnectionSeconds { get; set; }
		public bool IsReconnecting { get; private set; }

		internal SocketClient(SmartFox sfs) { this.sfs = sfs; Socket = new SocketLayer(this); retryTimer.Elapsed += OnRetryConnectionEvent; }

		// The connection broke: with reconnection seconds from the zone, retry on the timer (high resilience), else it is lost.
		internal void Dropped()
		{
			if (!sfs.IsConnected || IsReconnecting) return;
			sfs.Detach();
			if (ReconnectionSeconds <= 0) { sfs.Lost("unknown"); return; }
			IsReconnecting = true;
			reconnCounter = 1;
			sfs.Post(0, () => sfs.Dispatch(SFSEvent.CONNECTION_RETRY, new Hashtable()));
			retryTimer.Interval = reconnectionDelayMillis;
			retryTimer.Start();
		}

		public void StopReconnection()
		{
			if (!IsReconnecting) return;
			retryTimer.Stop();
			IsReconnecting = false;
			sfs.Lost("unknown");
		}

		void OnRetryConnectionEvent(object source, ElapsedEventArgs e)
		{
			retryTimer.Stop();
			if (!IsReconnecting) return;
			if (sfs.Reattach()) { IsReconnecting = false; sfs.Post(0, () => sfs.Dispatch(SFSEvent.CONNECTION_RESUME, new Hashtable())); }
			else if (reconnCounter++ * reconnectionDelayMillis >= ReconnectionSeconds * 1000.0) { IsReconnecting = false; sfs.Lost("unknown"); }
			else { retryTimer.Interval = reconnectionDelayMillis; retryTimer.Start(); }
		}
	}
}
