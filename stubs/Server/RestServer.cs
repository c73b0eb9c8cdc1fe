// Stand-in for the game's REST back end: HTTP on 127.0.0.1 answering METHOD /path from data/rest/METHOD/path(.json);
// a POST's X-HTTP-Method-Override header names the method it stands for; a directory or file named {} stands for any one path segment, a directory named {...} for any number of them; a .png or .bundle file is sent as it is.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Server
{
	internal class RestServer
	{
		readonly GameServer owner;
		readonly HttpListener listener = new HttpListener();

		public RestServer(GameServer owner)
		{
			this.owner = owner;
			listener.Prefixes.Add(owner.HttpUrl + "/");
			listener.Start();
			Task.Run(Loop);
		}

		public void Stop() { try { listener.Stop(); } catch (ObjectDisposedException) { } }

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				try { Answer(ctx); }
				catch (Exception e) { GameServer.Log("REST failure: " + e.Message); ctx.Response.StatusCode = 500; ctx.Response.Close(); }
			}
		}

		void Answer(HttpListenerContext ctx)
		{
			var req = ctx.Request;
			string method = req.Headers["X-HTTP-Method-Override"] ?? (req.HttpMethod == "HEAD" ? "GET" : req.HttpMethod);
			string[] segs = req.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
			string file = Find(Path.Combine(owner.DataFolder, "rest", method), segs, 0);
			var res = ctx.Response;
			byte[] body;
			if (file == null)
			{
				GameServer.Log("404 " + req.HttpMethod + " " + req.Url.PathAndQuery);
				res.StatusCode = 404;
				body = Encoding.UTF8.GetBytes("{\"error\":\"not found\"}");
				res.ContentType = "application/json";
			}
			else
			{
				GameServer.Log(req.HttpMethod + " " + req.Url.PathAndQuery + " -> " + Path.GetRelativePath(owner.DataFolder, file));
				body = file.EndsWith(".png") || file.EndsWith(".bundle") ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes(owner.Read(file, name => req.QueryString[name]));
				res.ContentType = file.EndsWith(".json") ? "application/json" : file.EndsWith(".xml") ? "text/xml" : file.EndsWith(".png") ? "image/png" : "text/plain";
			}
			res.ContentLength64 = body.Length;
			if (req.HttpMethod != "HEAD") res.OutputStream.Write(body, 0, body.Length);
			res.Close();
		}

		// The file for the segments from i on: an exact name before {}, then {...}; the last segment as a file (name, name.json, {}, {}.json, {}.png).
		static string Find(string dir, string[] segs, int i)
		{
			if (!Directory.Exists(dir) || segs.Length == 0) return null;
			string seg = segs[i];
			if (i == segs.Length - 1)
				return new[] { seg + ".json", seg, "{}.json", "{}", "{}.png" }.Select(n => Path.Combine(dir, n)).FirstOrDefault(File.Exists);
			return Find(Path.Combine(dir, seg), segs, i + 1) ?? Find(Path.Combine(dir, "{}"), segs, i + 1) ?? Find(Path.Combine(dir, "{...}"), segs, segs.Length - 1);
		}
	}
}
