// Stands in for Unity's UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient (file:// URLs read from disk);
// results reach the game at the start of the next frame, where its coroutines poll isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, MaxAutomaticRedirections = 32 }) { Timeout = Timeout.InfiniteTimeSpan };
		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		Dictionary<string, string> m_ResponseHeaders;
		CancellationTokenSource m_Cancel;
		UnityWebRequestAsyncOperation m_Op;

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

		public string url { get; set; }
		public Uri uri { get { return new Uri(url); } set { url = value.AbsoluteUri; } }
		public string method { get; set; } = kHttpVerbGET;
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public int timeout { get; set; }
		public int redirectLimit { get; set; } = 32;
		public bool chunkedTransfer { get; set; }
		public bool useHttpContinue { get; set; } = true;
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public bool disposeUploadHandlerOnDispose { get; set; } = true;
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => responseCode >= 400;
		public bool isModifiable => m_Op == null;
		public float downloadProgress => isDone ? 1f : m_Op != null ? 0.5f : -1f;
		public float uploadProgress => isDone ? 1f : 0f;
		public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
		public ulong uploadedBytes => (ulong)(uploadHandler?.data?.Length ?? 0);

		public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
		public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out string v) ? v : null;
		public string GetResponseHeader(string name) => m_ResponseHeaders?.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
		public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders);

		public AsyncOperation Send() => SendWebRequest();
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
			m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
			m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
			Task.Run(() => Run(m_Cancel.Token));
			return m_Op;
		}
		public void Abort() { if (m_Op != null && !isDone) m_Cancel?.Cancel(); }
		public void Dispose() { Abort(); }

		async Task Run(CancellationToken token)
		{
			long code = 0; string err = null; byte[] body = null; Dictionary<string, string> headers = null;
			try
			{
				if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = new Uri(url).LocalPath;
					if (File.Exists(path)) { code = 200; body = method == kHttpVerbHEAD ? new byte[0] : File.ReadAllBytes(path); headers = new Dictionary<string, string>(); }
					else err = "Cannot connect to destination host";
				}
				else
				{
					HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), url);
					if (uploadHandler?.data != null)
					{
						msg.Content = new ByteArrayContent(uploadHandler.data);
						string ct = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
						if (ct != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
					}
					foreach (KeyValuePair<string, string> h in m_Headers)
						if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null && !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
							msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using (HttpResponseMessage res = await s_Client.SendAsync(msg, token))
					{
						code = (long)res.StatusCode;
						body = await res.Content.ReadAsByteArrayAsync(token);
						headers = new Dictionary<string, string>();
						foreach (KeyValuePair<string, IEnumerable<string>> h in res.Headers.Concat(res.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
						if (code >= 400) err = "HTTP/1.1 " + code + " " + res.ReasonPhrase;
					}
				}
			}
			catch (OperationCanceledException) { err = m_Cancel.IsCancellationRequested && timeout > 0 ? "Request timeout" : "Request aborted"; }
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

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
		public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
		public static UnityWebRequest Post(string uri, string postData) =>
			new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(postData ?? "").Replace("%3D", "=").Replace("%26", "&"))) { contentType = "application/x-www-form-urlencoded" });
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] });
			return r;
		}
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			WWWForm f = new WWWForm();
			foreach (KeyValuePair<string, string> kv in formFields) f.AddField(kv.Key, kv.Value);
			return Post(uri, f);
		}
		public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString((s ?? "").Replace("+", " "));
	}

	public class DownloadHandler : IDisposable
	{
		byte[] m_Data;
		public bool isDone { get; private set; }
		public byte[] data => GetData();
		public string text => GetText();
		protected virtual byte[] GetData() => m_Data;
		protected virtual string GetText() => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
		internal virtual void Receive(byte[] bytes) { m_Data = bytes; isDone = true; }
		public virtual void Dispose() { }
	}
	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
	}
	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		internal CachedAssetBundle? m_Cache;
		public DownloadHandlerAssetBundle(string url, uint crc) { }
		public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { m_Cache = new CachedAssetBundle(url, hash); }
		public DownloadHandlerAssetBundle(string url, CachedAssetBundle cachedBundle, uint crc) { m_Cache = cachedBundle; }
		public AssetBundle assetBundle { get; private set; }
		internal override void Receive(byte[] bytes)
		{
			base.Receive(bytes);
			assetBundle = AssetBundle.LoadFromMemory(bytes);
			if (assetBundle != null && m_Cache.HasValue) Caching.MarkCached(m_Cache.Value);
		}
		public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
	}

	public class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public float progress => 0f;
		public virtual void Dispose() { }
	}
	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public static class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri, uint crc = 0) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
		public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc = 0) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null);
		public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc = 0) =>
			new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, new CachedAssetBundle(string.IsNullOrEmpty(cachedAssetBundle.name) ? uri : cachedAssetBundle.name, cachedAssetBundle.hash), crc), null);
	}
}
