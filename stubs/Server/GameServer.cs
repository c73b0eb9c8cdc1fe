// Stand-in for the game's servers (REST back end and SmartFox game server): one entry that starts both on 127.0.0.1,
// answering from JSON data files (data folder: the argument, else GAME_SERVER_DATA, else ServerData next to the binaries).
using System;
using System.IO;

namespace Server
{
	public class GameServer
	{
		static readonly object gate = new object();
		static GameServer running;
		RestServer rest;
		SfsServer sfs;

		public string DataFolder { get; set; }
		public int HttpPort { get; private set; }
		public int SfsPort { get; private set; }
		public string HttpUrl => "http://127.0.0.1:" + HttpPort;

		// Starts the stand-in once; later calls return the running one (switched to their data folder, if given). Ports: GAME_SERVER_HTTP_PORT (8080), GAME_SERVER_SFS_PORT (9933).
		public static GameServer Start(string dataFolder = null)
		{
			lock (gate)
			{
				if (running != null)
				{
					if (dataFolder != null) running.DataFolder = Path.GetFullPath(dataFolder);
					return running;
				}
				var s = new GameServer
				{
					DataFolder = Path.GetFullPath(dataFolder ?? Environment.GetEnvironmentVariable("GAME_SERVER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "ServerData")),
					HttpPort = Port("GAME_SERVER_HTTP_PORT", 8080),
					SfsPort = Port("GAME_SERVER_SFS_PORT", 9933)
				};
				s.rest = new RestServer(s);
				s.sfs = new SfsServer(s);
				Log("started: http " + s.HttpUrl + ", smartfox 127.0.0.1:" + s.SfsPort + ", data " + s.DataFolder);
				return running = s;
			}
		}

		public static void Stop()
		{
			lock (gate)
			{
				if (running == null) return;
				running.rest.Stop();
				running.sfs.Stop();
				running = null;
			}
		}

		static int Port(string name, int fallback) => int.TryParse(Environment.GetEnvironmentVariable(name), out int p) ? p : fallback;

		internal static void Log(string message) => Console.Error.WriteLine("[server] " + message);

		// A data file's text with ${name} filled in: httpPort, sfsPort, now (Unix ms; now+MS later), else the given values (request parameters; name+N adds N to a number).
		internal string Read(string path, Func<string, string> value)
		{
			string text = File.ReadAllText(path);
			for (int i = text.IndexOf("${", StringComparison.Ordinal); i >= 0; i = text.IndexOf("${", i + 1, StringComparison.Ordinal))
			{
				int end = text.IndexOf('}', i);
				if (end < 0) break;
				string name = text.Substring(i + 2, end - i - 2);
				string v = name == "httpPort" ? HttpPort.ToString() : name == "sfsPort" ? SfsPort.ToString()
					: name == "now" || name.StartsWith("now+") ? (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (name.Length > 4 ? long.Parse(name.Substring(4)) : 0)).ToString()
					: value?.Invoke(name) ?? (name.IndexOf('+') is int p && p > 0 && long.TryParse(value?.Invoke(name.Remove(p)), out long b) ? (b + long.Parse(name.Substring(p + 1))).ToString() : null);
				if (v != null) text = text.Substring(0, i) + v + text.Substring(end + 1);
			}
			return text;
		}
	}
}
