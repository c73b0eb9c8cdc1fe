// Stands in for Unity's UnityEngine.Networking (UnityWebRequest and its handlers): real HTTP through HttpClient, file:// read from disk.
// Results reach the game at the start of the next frame, where its coroutines poll isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET";
		static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		Dictionary<string, string> m_ResponseHeaders;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		AsyncOperation m_Op;

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => responseCode >= 400;

		public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
		public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders);

		public AsyncOperation Send()
		{
			if (m_Op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
			m_Op = new AsyncOperation();
			Task.Run(Run);
			return m_Op;
		}
		public void Abort() { if (m_Op != null && !isDone) m_Cancel.Cancel(); }
		/// <summary>
		/// Only an unfinished request is aborted; the handlers are left as they are, whereas
		/// Unity's Dispose by default also disposes the download and upload handlers.
		/// </summary>
		public void Dispose() => Abort();

		async Task Run()
		{
			long code = 0; string err = null; byte[] body = null; Dictionary<string, string> headers = null;
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = new Uri(url).LocalPath;
					if (File.Exists(path)) { code = 200; body = File.ReadAllBytes(path); headers = new Dictionary<string, string>(); }
					else err = "Cannot connect to destination host";
				}
				else
				{
					HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), url);
					if (uploadHandler?.data != null)
					{
						msg.Content = new ByteArrayContent(uploadHandler.data);
						if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
					}
					foreach (KeyValuePair<string, string> h in m_Headers)
						if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
						{
							msg.Content.Headers.Remove(h.Key);
							msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					using (HttpResponseMessage res = await s_Client.SendAsync(msg, m_Cancel.Token))
					{
						code = (long)res.StatusCode;
						body = await res.Content.ReadAsByteArrayAsync(m_Cancel.Token);
						headers = res.Headers.Concat(res.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
						if (code >= 400) err = "HTTP/1.1 " + code + " " + res.ReasonPhrase;
					}
				}
			}
			catch (OperationCanceledException) { err = "Request aborted"; }
			catch (Exception e) { err = e is HttpRequestException ? "Cannot connect to destination host" : e.Message; }
			Engine.Post(() =>
			{
				responseCode = code; m_ResponseHeaders = headers; error = err;
				isNetworkError = code == 0 && err != null;
				if (body != null && downloadHandler != null) downloadHandler.Receive(body);
				isDone = true;
				m_Op.Finish();
			});
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
		public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");
		public static UnityWebRequest Post(string uri, WWWForm formData) =>
			new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), uploadHandler = new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" } };
	}

	public class DownloadHandler
	{
		public byte[] data { get; private set; }
		internal virtual void Receive(byte[] bytes) { data = bytes; }
	}
	public sealed class DownloadHandlerBuffer : DownloadHandler { }
	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		readonly CachedAssetBundle m_Cache;
		internal DownloadHandlerAssetBundle(CachedAssetBundle cache) { m_Cache = cache; }
		public AssetBundle assetBundle { get; private set; }
		internal override void Receive(byte[] bytes)
		{
			// The raw bytes stay readable through data here; Unity's asset-bundle handler does not
			// support reading raw data and throws instead.
			base.Receive(bytes);
			assetBundle = AssetBundle.LoadFromMemory(bytes);
			if (assetBundle != null) Caching.MarkCached(m_Cache);
		}
	}

	public class UploadHandler
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
	}
	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public static class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle) =>
			new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerAssetBundle(new CachedAssetBundle(string.IsNullOrEmpty(cachedAssetBundle.name) ? uri : cachedAssetBundle.name, cachedAssetBundle.hash)) };
	}
}
