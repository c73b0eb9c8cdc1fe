// The start: `dotnet run --project player [-- --fast] [--data DIR]`; reads tap PATH, type TEXT, look, wait SECONDS, quit from standard input.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;

namespace PlayerHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string data = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--fast") Player.Paced = false;
				else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			}
			var lines = new BlockingCollection<string>();
			new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();

			Player.Start(data);
			while (!lines.IsCompleted)
			{
				if (!lines.TryTake(out var line)) { Player.Frame(); continue; }
				var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0) continue;
				var arg = parts.Length > 1 ? parts[1].Trim() : "";
				switch (parts[0])
				{
					case "tap": Console.WriteLine(Player.Tap(arg) ? "tapped " + arg : "no object " + arg); break;
					case "type": Console.WriteLine(UnityEngine.Engine.TypeLine(arg) ? "typed " + arg : "no keyboard open"); break;
					case "look": Console.Write(Player.Look()); break;
					case "wait": Player.Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
					case "quit": return 0;
					default: Console.WriteLine("commands: tap PATH, type TEXT, look, wait SECONDS, quit"); break;
				}
				Console.Out.Flush();
			}
			return 0;
		}
	}
}
