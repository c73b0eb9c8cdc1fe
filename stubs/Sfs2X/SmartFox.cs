// Stand-in for Sfs2X.SmartFox (SmartFoxServer 2X client): connects to the server stand-in, sends requests, and raises the
// server's answers as events to the listeners in ProcessEvents, on the caller's (main) loop, as the real client does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Managers;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
	public class SmartFox
	{
		readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
		readonly List<(LogLevel level, EventListenerDelegate fn)> logListeners = new List<(LogLevel, EventListenerDelegate)>();
		readonly List<(double due, long seq, Action act)> inbox = new List<(double, long, Action)>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		long seq;
		ISfsEndpoint server;

		public string Version => "1.7.8";
		public bool Debug { get; set; }
		public bool IsConnected { get; private set; }
		public bool IsConnecting { get; private set; }
		public string CurrentIp { get; private set; }
		public int CurrentPort { get; private set; }
		public string CurrentZone { get; internal set; }
		/// <summary>
		/// Always "socket" in this stub, whereas the real client can also report an HTTP (BlueBox)
		/// connection.
		/// </summary>
		public string ConnectionMode => "socket";
		public User MySelf { get; internal set; }
		public Room LastJoinedRoom { get; internal set; }
		public SFSUserManager UserManager { get; } = new SFSUserManager();
		public SFSRoomManager RoomManager { get; } = new SFSRoomManager();
		public SocketClient SocketClient { get; }
		public LagMonitor LagMonitor { get; private set; }

		public SmartFox() { SocketClient = new SocketClient(this); }

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			listeners.TryGetValue(eventType, out var d);
			listeners[eventType] = d + listener;
		}
		public void RemoveAllEventListeners() => listeners.Clear();
		public void AddLogListener(LogLevel level, EventListenerDelegate listener) => logListeners.Add((level, listener));

		public Room GetRoomByName(string name) => RoomManager.GetRoomByName(name);

		/// <summary>
		/// Only "localhost" or a loopback address with a stub server registered on the port
		/// connects here. Any other host gets a failed CONNECTION event on the next ProcessEvents,
		/// whereas the real client opens a TCP socket to any host.
		/// </summary>
		public void Connect(string host, int port)
		{
			if (IsConnected || IsConnecting) { Log(LogLevel.WARN, "Already connected or connecting"); return; }
			CurrentIp = host;
			CurrentPort = port;
			IsConnecting = true;
			var endpoint = SfsEndpoints.Find(host, port);
			Post(0, () =>
			{
				IsConnecting = false;
				if (endpoint == null)
				{
					Log(LogLevel.WARN, "Connection to " + host + ":" + port + " failed: nothing listening");
					Dispatch(SFSEvent.CONNECTION, new Hashtable { ["success"] = false, ["errorMessage"] = "Connection refused" });
					return;
				}
				server = endpoint;
				IsConnected = true;
				endpoint.Connected(this);
				Dispatch(SFSEvent.CONNECTION, new Hashtable { ["success"] = true });
			});
		}

		public void Send(IRequest request)
		{
			if (!IsConnected) { Log(LogLevel.WARN, "You are not connected. Request cannot be sent: " + request.GetType().Name); return; }
			server.Handle(this, request);
		}

		public void Disconnect()
		{
			if (!IsConnected) return;
			Detach();
			Lost("manual");
		}

		public void KillConnection() => SocketClient.Dropped();

		public void EnableLagMonitor(bool enabled, int interval = 4, int queueSize = 10)
		{
			if (LagMonitor == null) LagMonitor = new LagMonitor(this, interval, queueSize);
			LagMonitor.IsRunning = enabled && IsConnected;
		}

		public void ProcessEvents()
		{
			LagMonitor?.Tick(Now);
			List<(double due, long seq, Action act)> due;
			lock (inbox)
			{
				double now = Now;
				due = inbox.Where(e => e.due <= now).OrderBy(e => e.due).ThenBy(e => e.seq).ToList();
				inbox.RemoveAll(e => e.due <= now);
			}
			foreach (var e in due) e.act();
		}

		internal double Now => clock.Elapsed.TotalSeconds;
		internal ISfsEndpoint Server => server;

		// Schedules work (state change plus event) for ProcessEvents; safe from any thread.
		internal void Post(double delaySeconds, Action act)
		{
			lock (inbox) inbox.Add((Now + Math.Max(0, delaySeconds), seq++, act));
		}

		internal void Dispatch(string type, Hashtable args)
		{
			if (listeners.TryGetValue(type, out var d) && d != null) d(new SFSEvent(type, args) { Target = this });
		}

		internal void Log(LogLevel level, string message)
		{
			foreach (var (min, fn) in logListeners.ToList())
				if (level >= min) Post(0, () => fn(new BaseEvent("logMessage", new Hashtable { ["message"] = message })));
		}

		// The server side of a session: login, room joins and variable updates change what the client knows, then raise the event.
		internal void LoggedIn(User me, string zone, ISFSObject data, int reconnectionSeconds)
		{
			MySelf = me;
			CurrentZone = zone;
			SocketClient.ReconnectionSeconds = reconnectionSeconds;
			UserManager.AddUser(me);
			Dispatch(SFSEvent.LOGIN, new Hashtable { ["user"] = me, ["zone"] = zone, ["data"] = data });
		}

		internal void Joined(Room room)
		{
			if (LastJoinedRoom != null && LastJoinedRoom != room) LastJoinedRoom.RemoveUser(MySelf);
			if (MySelf != null) room.AddUser(MySelf);
			foreach (var u in room.UserList) UserManager.AddUser(u);
			RoomManager.AddRoom(room);
			LastJoinedRoom = room;
			Dispatch(SFSEvent.ROOM_JOIN, new Hashtable { ["room"] = room });
		}

		// A connection ended (manual or broken): the session is cleared and CONNECTION_LOST raised.
		internal void Lost(string reason)
		{
			Post(0, () =>
			{
				MySelf = null;
				LastJoinedRoom = null;
				UserManager.Clear();
				RoomManager.Clear();
				if (LagMonitor != null) LagMonitor.IsRunning = false;
				Dispatch(SFSEvent.CONNECTION_LOST, new Hashtable { ["reason"] = reason });
			});
		}

		// The socket closed: what the server had not yet delivered is gone.
		internal void Detach()
		{
			IsConnected = false;
			lock (inbox) inbox.Clear();
			server?.Disconnected(this);
		}

		internal bool Reattach()
		{
			var endpoint = SfsEndpoints.Find(CurrentIp, CurrentPort);
			if (endpoint == null) return false;
			server = endpoint;
			IsConnected = true;
			return true;
		}
	}
}
