// Stand-in for Sfs2X.Util.LagMonitor (SmartFoxServer 2X client): pings the server every interval and raises PING_PONG with the mean lag.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Core;

namespace Sfs2X.Util
{
	public class LagMonitor
	{
		readonly SmartFox sfs;
		readonly int interval, queueSize;
		readonly Queue<int> values = new Queue<int>();
		double lastPing = double.MinValue;
		public bool IsRunning { get; internal set; }

		internal LagMonitor(SmartFox sfs, int interval, int queueSize) { this.sfs = sfs; this.interval = interval < 1 ? 1 : interval; this.queueSize = queueSize; }

		internal void Tick(double now)
		{
			if (!IsRunning || !sfs.IsConnected || now - lastPing < interval) return;
			lastPing = now;
			sfs.Server.Ping(sfs);
		}

		// The server's pong arrived: record the round trip and raise the event.
		internal void Pong()
		{
			if (!IsRunning) return;
			values.Enqueue((int)((sfs.Now - lastPing) * 1000));
			while (values.Count > queueSize) values.Dequeue();
			sfs.Dispatch(SFSEvent.PING_PONG, new Hashtable { ["lagValue"] = (int)values.Average() });
		}
	}
}
