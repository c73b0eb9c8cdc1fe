/*
 * Sends HTTP GET, POST, form and HEAD requests and asset bundle downloads through UnityWebRequest
 * from a persistent singleton component, and hands each outcome to a callback as a ResponseData
 * value. Get, Post and SendForm record each sent request in a shared static table with an absolute
 * deadline, then start the WaitForRequest coroutine. CheckTimeOut polls that table once a second,
 * and whichever of the two removes an entry first is the one that reports and disposes it, so a
 * request is not reported by both. Request headers come from GenerateHeaders, and failures while
 * starting a request are logged and turned into error responses instead of being thrown. A
 * ping-based checker keeps IsConnected and raises OnConnectionChanged when it flips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using TaldaRio.Extensions;
using TaldaRio.Profiling;

namespace TaldaRio {

	/// <summary>
	/// Persistent singleton that owns the coroutines and the repeating timeout check; the static
	/// helpers reach it through Instance.
	/// </summary>
	public class HTTPClient : PersistentSingleton<HTTPClient, ReuseGameObject> {
		#region Enums

		/// <summary>
		///     Variables: progress => 0% - 100% progress
		/// </summary>
		public delegate void RequestUpdate(float progress);

		/// <summary>
		///     Variables: Response data
		/// </summary>
		public delegate void RequestSuccessBundle(AssetBundle bundle);

		#endregion Enums

		#region Properties

		/// <summary>
		/// Set to true on awake and changed afterwards only by the connection checker, which also
		/// raises OnConnectionChanged at that moment.
		/// </summary>
		public bool IsConnected { get; private set; }

		#endregion Properties

		#region Constants

		/// <summary>
		/// Status code given to error responses that have no UnityWebRequest to read a real code
		/// from, such as failures before a request exists.
		/// </summary>
		public const long BAD_REQUEST = 400;
		public const float MIN_TIMEOUT = 1f;
		public const float NORMAL_RATE = 10f;
		public const float RETRY_RATE = 2f;
		/// <summary>
		/// Placed in the Error of a response produced by CheckTimeOut when a request passes its
		/// deadline.
		/// </summary>
		public const string ERROR_TIMEOUT = "ERROR_TIME_OUT";
		/// <summary>
		/// Message of the exception thrown while ForceConnectionError is set; the caller receives
		/// it inside the error text built from the exception.
		/// </summary>
		public const string ERROR_FORCED = "ERROR_FORCED";

		#endregion Constants

		#region Values

		/// <summary>
		/// Static and shared by every instance, and always used under a lock on itself; it maps
		/// each in-flight request to its deadline and callback, and removing an entry is what
		/// claims the right to report and dispose that request.
		/// </summary>
		private static Dictionary<UnityWebRequest, RequestData> activeRequests = new Dictionary<UnityWebRequest, RequestData>();
		/// <summary>
		/// When true, Get, Post, SendForm and DownloadAssetBundle still send the request but then
		/// throw ERROR_FORCED, so the request is disposed and the caller gets an error response.
		/// </summary>
		public bool ForceConnectionError;

		/// <summary>
		/// Seconds between rounds of the connection checker, and a value of zero or below stops it
		/// from starting.
		/// </summary>
		public readonly float ConnectionCheckerRate = 10f;
		/// <summary>
		/// Seconds of game time a single ping may take before it counts as a failure.
		/// </summary>
		public readonly float ConnectionCheckerTimeout = 2f;
		public readonly string ConnectionCheckerTarget = "8.8.8.8";

		#endregion Values

		#region EventsAndDelegates

		public delegate void OnConnectionChangedDelegate(bool connected);

		public event OnConnectionChangedDelegate OnConnectionChanged;

		#endregion EventsAndDelegates

		#region Utility

		/// <summary>
		/// See https://httpstatuses.com/
		/// </summary>
		/// <param name="statusCode"> Status code </param>
		/// <returns> Status code name </returns>
		private static string GetStatusCodeName(long statusCode) {
			// Each range is mapped by its offset from the range start, e.g. 404 gives 404 - 400 =
			// 4, which is "Not Found"; codes outside the listed ranges give an empty string.
			if (statusCode >= 400L && statusCode <= 416L) {
				switch (statusCode - 400L) {
					case 0: return "Bad Request";
					case 1: return "Unauthorized";
					case 2: return "Payment Required";
					case 3: return "Forbidden";
					case 4: return "Not Found";
					case 5: return "Method Not Allowed";
					case 6: return "Not Acceptable";
					case 7: return "Proxy Authentication Required";
					case 8: return "Request Timeout";
					case 9: return "Conflict";
					case 10: return "Gone";
					case 11: return "Length Required";
					case 12: return "Precondition Failed";
					case 13: return "Request Entity Too Large";
					case 14: return "Request-URI Too Long";
					case 15: return "Unsupported Media Type";
					case 16: return "Requested Range Not Satisfiable";
					default: return string.Empty;
				}
			}
			if (statusCode >= 200L && statusCode <= 206L) {
				switch (statusCode - 200L) {
					case 0: return "OK";
					case 1: return "Created";
					case 2: return "Accepted";
					case 3: return "Non-Authoritative Information";
					case 4: return "No Content";
					case 5: return "Reset Content";
					case 6: return "Partial Content";
					default: return string.Empty;
				}
			}
			if (statusCode >= 300L && statusCode <= 307L) {
				switch (statusCode - 300L) {
					case 0: return "Multiple Choices";
					case 1: return "Moved Permanently";
					case 2: return "Found";
					case 3: return "See Other";
					case 4: return "Not Modified";
					case 5: return "Use Proxy";
					case 7: return "Temporary Redirect";
					default: return string.Empty;
				}
			}
			if (statusCode >= 500L && statusCode <= 505L) {
				switch (statusCode - 500L) {
					case 0: return "Internal Server Error";
					case 1: return "Not Implemented";
					case 2: return "Bad Gateway";
					case 3: return "Service Unavailable";
					case 4: return "Gateway Timeout";
					case 5: return "HTTP Version Not Supported";
					default: return string.Empty;
				}
			}
			switch (statusCode) {
				case 41: return "Expectation Failed";
				default: return string.Empty;
			}
		}

		/// <summary>
		/// Marks the client as connected before any check has run, and starts CheckTimeOut one
		/// second after awake, repeating each second.
		/// </summary>
		protected override void OnAwake() {
			base.OnAwake();
			IsConnected = true;
			InvokeRepeating("CheckTimeOut", 1f, 1f);
		}

		/// <summary>
		/// Timed-out requests are first collected into a list and only then removed, because
		/// removing from the dictionary while enumerating it would throw.
		/// </summary>
		private void CheckTimeOut() {
			try {
				lock (activeRequests) {
					var foundTimeOut = new List<RequestData>();
					foreach (var requestPair in activeRequests) {
						// A deadline of zero or below means the request was sent with no timeout,
						// so it is never expired here.
						if (requestPair.Value.Timeout <= 0f) continue;
						if (Time.time <= requestPair.Value.Timeout) continue;
						foundTimeOut.Add(requestPair.Value);
					}
					foreach (var request in foundTimeOut) {
						// The callback gets the timeout error before the entry is removed, and
						// removing it makes the later WaitForRequest find nothing and skip
						// reporting the same request.
						request.OnFinished.SafeInvoke(ResponseData.CreateError(request.Request, ERROR_TIMEOUT));
						if (activeRequests.ContainsKey(request.Request) && activeRequests.Remove(request.Request)) {
							DisposeSafe(request.Request);
						}
					}
				}
			} catch (Exception e) {
				// Any exception, including one thrown by a caller's callback, is only logged so
				// the repeating check keeps running.
				PSLog.E(CommonLogCategories.HTTP).Invoke("CheckTimeOut failed with error: {0}".Fmt(e));
			}
		}

		#endregion Utility

		#region DataUtilityAndResolve

		/// <summary>
		/// Builds the header set for one request: the ps- headers and Authorization are added only
		/// when the URL starts with the game host (case-insensitive), and caller headers are merged
		/// in after them.
		/// </summary>
		private static Dictionary<string, string> GenerateHeaders(string url, Dictionary<string, string> headers = null) {
			var result = new Dictionary<string, string>();

			// #1: Add special game-commerce headers
			if (url.StartsWith(ProjectSettings.GetGameHost(), StringComparison.OrdinalIgnoreCase)) {
				var pairs = new Dictionary<string, string> {
					{"ps-gameversion", ProjectSettings.GetGameVersion().ToString() },
					{"ps-gamename",    ProjectSettings.GetGameName() },
					{"ps-platform",    ProjectSettings.GetPlatformLabel() },
					{"ps-agent",       "UNITY" },
					{"ps-device",      BaseAuthentication.ExtraParams.Device },
				};

				// The device id header is added only when the id is valid.
				if (DeviceIdentification.TalsaVikDeviceId.IsValid()) {
					pairs.Add("ps-deviceid", DeviceIdentification.TalsaVikDeviceId);
				}

				// Uses the token provider of the REST client when one is set, otherwise the
				// current connection token; Authorization is sent as "Token <value>" only when
				// that string is valid.
				var token = TaldaRio.REST.RESTClient.TokenProvider != null
					? TaldaRio.REST.RESTClient.TokenProvider.GetToken().TokenString
					: TalsavikConnection.CurrentToken.Token;

				if (token.IsValid())
					pairs.Add("Authorization", "Token {0}".Fmt(token));

				result.Merge(pairs);
			}

			if (headers != null)
				result.Merge(headers);

			return result;
		}

		/// <summary>
		/// Created and call GET request;
		/// </summary>
		/// <param name="url"> target url </param>
		/// <param name="onFinished"> finished reponse callback </param>
		/// <param name="timeout"> Timeout time in seconds, 0 for none  </param>
		/// <returns> Async operation of the request </returns>
		public AsyncOperation Get(string url, Action<ResponseData> onFinished, float timeout = 30f) {
			return Get(url, null, onFinished, timeout);
		}

		/// <summary>
		/// Returns the running operation, or null when starting failed, in which case onFinished
		/// has already been called with an error response.
		/// </summary>
		public AsyncOperation Get(string url, Dictionary<string, object> urlParams, Action<ResponseData> onFinished, float timeout = 30f, Dictionary<string, string> headers = null) {
			UnityWebRequest www = null;
			try {
				// Parameters are appended before logging, so the logged and registered URL is the
				// final one.
				url = url.BuildURL(urlParams);
				PSLog.L(CommonLogCategories.HTTPVerbose).Invoke("GET request url:{0}".Fmt(() => new object[] { url }));

				www = UnityWebRequest.Get(url);

				// Attach headers
				var marshalledHeaders = GenerateHeaders(url, headers);
				foreach (var httpHeader in marshalledHeaders) {
					www.SetRequestHeader(httpHeader.Key, httpHeader.Value);
				}

				// The request is sent before it is registered, so a failure after this point must
				// remove and dispose it in the catch block.
				var asyncTask = www.Send();
				lock (activeRequests) {
					// The deadline is absolute game time with a one-second floor, e.g. timeout 0.3
					// at Time.time 10 gives 11; a timeout of zero or below stores -1, which
					// CheckTimeOut ignores.
					activeRequests.Add(www, new RequestData(www, url, timeout > 0 ? Time.time + Mathf.Max(1f, timeout) : -1f, onFinished));
				}

				if (ForceConnectionError) {
					throw new Exception(ERROR_FORCED);
				}

				// The matching Stop call happens in WaitForRequest, chosen by the request method.
				ScriptProfiler.Start<HTTPGetStat>();
				StartCoroutine(WaitForRequest(www, asyncTask, onFinished));

				return asyncTask;
			} catch (Exception e) {
				lock (activeRequests) {
					// Only a request still in the table is disposed here, so one already claimed
					// by CheckTimeOut is not disposed twice.
					if (www != null && activeRequests.ContainsKey(www) && activeRequests.Remove(www)) {
						Instance.DisposeSafe(www);
					}
				}
				// The URL is logged only when verbose HTTP logging is enabled; otherwise it is
				// written as "<hidden>".
				PSLog.E(CommonLogCategories.HTTP).Invoke("Failed to execute GET request error:{0}, url:{1}".Fmt(() => new object[] { e, PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? url : "<hidden>" }));
				// The error response uses BAD_REQUEST as its status and the full exception text as
				// its Error.
				onFinished.SafeInvoke(ResponseData.CreateError(e.ToString(), null, url));
			}

			return null;
		}

		/// <summary>
		/// Create and POST Request
		/// </summary>
		/// <param name="url"> target url </param>
		/// <param name="onFinished"> finished reponse callback </param>
		/// <param name="data"> content string </param>
		/// <param name="headers"> headers for POST request </param>
		/// <param name="extraParams"> extra params to added to url for POST request </param>
		/// <param name="timeout"> Timeout time in seconds, 0 for none  </param>
		/// <returns> Async operation of the request </returns>
		public AsyncOperation Post(string url, Action<ResponseData> onFinished, string data, Dictionary<string, string> headers, Dictionary<string, object> extraParams = null, float timeout = 60f) {
			// The string body is sent as its UTF-8 bytes.
			return Post(url, onFinished, System.Text.Encoding.UTF8.GetBytes(data), headers, extraParams, timeout);
		}

		/// <summary>
		/// Create and POST Request
		/// </summary>
		/// <param name="url"> target url </param>
		/// <param name="onFinished"> finished reponse callback </param>
		/// <param name="data"> byte[] content </param>
		/// <param name="headers"> headers for POST request </param>
		/// <param name="extraParams"> extra params to added to url for POST request </param>
		/// <param name="timeout"> Timeout time in seconds, 0 for none  </param>
		/// <returns> Async operation of the request </returns>
		public AsyncOperation Post(string url, Action<ResponseData> onFinished, byte[] data, Dictionary<string, string> headers, Dictionary<string, object> extraParams = null, float timeout = 60f) {
			UnityWebRequest www = null;
			try {
				url = url.BuildURL(extraParams);
				PSLog.L(CommonLogCategories.HTTPVerbose).Invoke("POST request url:{0}".Fmt(() => new object[] { url }));

				// The raw bytes are uploaded with a form-urlencoded content type whatever they
				// contain, and a buffer handler keeps the response body so GetBytesResult can read
				// it.
				www = new UnityWebRequest(url, "POST") { uploadHandler = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" }, downloadHandler = new DownloadHandlerBuffer() };

				// Attach headers
				var marshalledHeaders = GenerateHeaders(url, headers);
				foreach (var httpHeader in marshalledHeaders) {
					www.SetRequestHeader(httpHeader.Key, httpHeader.Value);
				}

				var asyncTask = www.Send();
				lock (activeRequests) {
					activeRequests.Add(www, new RequestData(www, url, timeout > 0 ? Time.time + Mathf.Max(1f, timeout) : -1f, onFinished));
				}

				if (ForceConnectionError) {
					throw new Exception(ERROR_FORCED);
				}

				// POST and form requests share HTTPPostStat; WaitForRequest stops it for any
				// method other than GET.
				ScriptProfiler.Start<HTTPPostStat>();
				StartCoroutine(WaitForRequest(www, asyncTask, onFinished));

				return asyncTask;
			} catch (Exception e) {
				lock (activeRequests) {
					if (www != null && activeRequests.ContainsKey(www) && activeRequests.Remove(www)) {
						PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.DisposeSafe(www);
					}
				}
				PSLog.E(CommonLogCategories.HTTP).Invoke("Failed to execute POST request error:{0}, url:{1}".Fmt(() => new object[] { e, PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? url : "<hidden>" }));
				onFinished.SafeInvoke(ResponseData.CreateError(e.ToString(), null, url));
			}

			return null;
		}

		/// <summary>
		/// Returns the running operation or null, like Get; a null formData throws inside the try
		/// and becomes an error response.
		/// </summary>
		public AsyncOperation SendForm(string url, Dictionary<string, object> formData, Dictionary<string, string> headers = null, Action<ResponseData> onFinished = null, float timeout = 60) {
			UnityWebRequest www = null;

			try {
				var form = new WWWForm();
				foreach (var item in formData) {
					// A value that is not a string is converted to text with the invariant culture.
					form.AddField(item.Key, Convert.ToString(item.Value, CultureInfo.InvariantCulture));
				}

				// Headers are chosen from the URL before BuildURL runs, so the game-host test sees
				// the URL as passed in.
				headers = GenerateHeaders(url, headers);
				url = url.BuildURL();
				PSLog.L(CommonLogCategories.HTTPVerbose).Invoke("FORM request url:{0}".Fmt(() => new object[] { url }));

				// Unity encodes the WWWForm as the request body and sets its content type.
				www = UnityWebRequest.Post(url, form);

				// Copy to Setheader
				foreach (var item in headers) {
					www.SetRequestHeader(item.Key, item.Value);
				}

				var asyncTask = www.Send();
				lock (activeRequests) {
					activeRequests.Add(www, new RequestData(www, url, timeout > 0 ? Time.time + Mathf.Max(1f, timeout) : -1f, onFinished));
				}

				if (ForceConnectionError) {
					throw new Exception(ERROR_FORCED);
				}

				ScriptProfiler.Start<HTTPPostStat>();
				StartCoroutine(WaitForRequest(www, asyncTask, onFinished));

				return asyncTask;
			} catch (Exception e) {
				lock (activeRequests) {
					if (www != null && activeRequests.ContainsKey(www) && activeRequests.Remove(www)) {
						PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.DisposeSafe(www);
					}
				}
				PSLog.E(CommonLogCategories.HTTP).Invoke("Failed to execute FORM request error:{0}, url:{1}".Fmt(() => new object[] { e, PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? url : "<hidden>" }));
				onFinished.SafeInvoke(ResponseData.CreateError(e.ToString(), null, url));
			}

			return null;
		}

		/// <summary>
		/// Reports true only when the HEAD request had neither a network nor an HTTP error, and
		/// logs the error otherwise.
		/// </summary>
		private IEnumerator HeadInternal(string url, Action<bool> onFinished) {
			var www = UnityWebRequest.Head(url);
			yield return www.Send();

			var isError = www.isNetworkError || www.isHttpError;
			if (isError) {
				PSLog.E(CommonLogCategories.HTTP).Invoke("HEAD Request failed error:{0}, url:{1}".Fmt(() => new object[] { www.error, PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? www.url : "<hidden>" }));
			}
			onFinished.SafeInvoke(!isError);
		}

		public void Head(string url, Action<bool> onFinished) {
			var onPhoneIndex = url.IndexOf("file://");
			if (onPhoneIndex != -1) {
				url = url.Substring(onPhoneIndex + 7);
				onFinished.SafeInvoke(File.Exists(url));
			} else {
				StartCoroutine(HeadInternal(url, onFinished));
			}
		}

		/// <summary>
		/// Downloads asset bundle from web or local STORAGE
		/// </summary>
		/// <param name="url"> Path to STORAGE or local computer folder [Example: file://C:/GameBundles/windows/game_bundle_l1 (Needs the z.manifest file on the same folder)] </param>
		/// <param name="version"> Version of bundle, only load if above this value </param>
		/// <param name="retries"> Number of times to retry a failed state? (-1 for infinity) </param>
		/// <param name="urlParams"> Optional params to ignore the cache </param>
		/// <param name="onFinished"> finished request callback </param>
		/// <param name="onUpdate"> Update callback </param>
		public void DownloadAssetBundle(string url, Hash128 version, int retries, Dictionary<string, object> urlParams = null, Action<ResponseData> onFinished = null, RequestUpdate onUpdate = null) {
			// A failure is an error or a missing bundle; each retry calls this overload again with
			// retries reduced by one, so retries 2 means up to three attempts before the last
			// failed result is passed on.
			DownloadAssetBundle(url, version, urlParams, data => {
				if (data.HasError || !data.HasBundle) {
					if (retries > 0) {
						DownloadAssetBundle(url, version, retries - 1, urlParams, onFinished, onUpdate);
					} else {
						onFinished.SafeInvoke(data);
					}
				} else {
					onFinished.SafeInvoke(data);
				}
			}, onUpdate);
		}

		/// <summary>
		/// Downloads asset bundle from web or local STORAGE
		/// </summary>
		/// <param name="url"> Path to STORAGE or local computer folder [Example: file://C:/GameBundles/windows/game_bundle_l1 (Needs the z.manifest file on the same folder)] </param>
		/// <param name="version"> Version of bundle, only load if above this value </param>
		/// <param name="urlParams"> Optional params to ignore the cache </param>
		/// <param name="onFinished"> finished request callback </param>
		/// <param name="onUpdate"> Update callback </param>
		public void DownloadAssetBundle(string url, Hash128 version, Dictionary<string, object> urlParams = null, Action<ResponseData> onFinished = null, RequestUpdate onUpdate = null) {
			url = url.BuildURL(url.Contains("file://") ? null : urlParams);
			UnityWebRequest www = null;
			try {
				// download the bundle either from the network or from the cache
				www = UnityWebRequestAssetBundle.GetAssetBundle(url, new CachedAssetBundle(string.Empty, version));
				// Bundle downloads are not put in the active request table, so CheckTimeOut never
				// times them out.
				var asyncTask = www.Send();

				if (ForceConnectionError) {
					throw new Exception(ERROR_FORCED);
				}

				ScriptProfiler.Start<HTTPBundleStat>();
				StartCoroutine(WaitForBundle(www, asyncTask, url, version, onFinished, onUpdate));
			} catch (Exception e) {
				// DisposeSafe swallows any exception from Abort or Dispose, so this call also
				// returns when www was never created.
				Instance.DisposeSafe(www);
				PSLog.E(CommonLogCategories.HTTP).Invoke("Failed to execute DownloadAssetBundle request error:{0}, version:{1}, url:{2}".Fmt(() => new object[] { e, version, PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? url : "<hidden>" }));
				onFinished.SafeInvoke(ResponseData.CreateError(e.ToString(), null, url));
			}
		}

		/// <summary>
		/// Response headers are stored with lowercase keys by ResponseData, so the lowercase key
		/// "location" finds a Location header.
		/// </summary>
		private static string GetLocation(Dictionary<string, string> headers, string defaultValue = null) {
			return GetHeader(headers, "location", defaultValue);
		}

		/// <summary>
		/// Any failure of the lookup, a missing key or a null dictionary, yields defaultValue.
		/// </summary>
		private static string GetHeader(Dictionary<string, string> headers, string key, string defaultValue = null) {
			try {
				return headers[key];
			} catch {
				return defaultValue;
			}
		}

		/// <summary>
		/// Prefers the bundle built by an asset bundle download handler, otherwise loads one from
		/// the raw downloaded bytes, and gives null when there are none.
		/// </summary>
		public static AssetBundle GetAssetBundleResult(UnityWebRequest www) {
			var bundleHandler = www.downloadHandler as DownloadHandlerAssetBundle;
			if (bundleHandler != null)
				return bundleHandler.assetBundle;
			if (www.downloadHandler != null && www.downloadHandler.data != null)
				return AssetBundle.LoadFromMemory(www.downloadHandler.data);
			return null;
		}

		public static byte[] GetBytesResult(UnityWebRequest www) {
			return www.downloadHandler == null
				? null
				: www.downloadHandler.data;
		}

		/// <summary>
		/// Adds a synthetic STATUS entry when missing, e.g. a 404 response gets "HTTP/1.1 404 Not
		/// Found"; a null header table is returned as null.
		/// </summary>
		public static Dictionary<string, string> GetResponseHeaders(UnityWebRequest www) {
			var headers = www.GetResponseHeaders();
			if (headers != null) {
				if (!headers.ContainsKey("STATUS")) {
					headers["STATUS"] = "HTTP/1.1 {0} {1}".Fmt(www.responseCode, GetStatusCodeName(www.responseCode));
				}
			}
			return headers;
		}

		/// <summary>
		/// An empty result means success to the callers: a network error gives Unity's error text,
		/// and any code of 400 or more or an HTTP error gives e.g. "404 Not Found".
		/// </summary>
		public static string GetResponseError(UnityWebRequest www) {
			if (www.isNetworkError)
				return www.error;
			if ((www.responseCode >= 400L || www.isHttpError)) {
				return "{0} {1}".Fmt(www.responseCode, GetStatusCodeName(www.responseCode));
			}
			return string.Empty;
		}

		/// <summary>
		/// Reports progress only while it is below 1, clamped to 0..1, then reports 1 once when
		/// done; the finally block stops the profiler and disposes the request even when onFinished
		/// throws.
		/// </summary>
		private static IEnumerator WaitForBundle(UnityWebRequest www, AsyncOperation asyncTask, string bundleName, Hash128 version, Action<ResponseData> onFinished, RequestUpdate onUpdate = null) {
			try {
				while (!asyncTask.isDone) {
					if (onUpdate != null && asyncTask.progress < 1f) {
						onUpdate(Mathf.Clamp01(asyncTask.progress));
					}
					yield return null;
				}

				var error = GetResponseError(www);
				if (onUpdate != null)
					onUpdate(1f);
				ResponseData? response = default(ResponseData?);
				if (error.IsNotValid()) {
					response = ResponseData.CreateSuccess(www, GetAssetBundleResult(www), GetResponseHeaders(www), www.url);
				} else {
					// An error response here carries an empty byte array instead of the downloaded
					// data.
					response = ResponseData.CreateError(www, error, new byte[0], www.url);
				}

				response.Value.DumpDataToLog();
				onFinished.SafeInvoke(response.Value);
			} finally {
				var url = www.url;
				ScriptProfiler.Stop<HTTPBundleStat>(null, url);
				Instance.DisposeSafe(www);
			}
		}

		/// <summary>
		/// Waits for completion and then reports only if this coroutine removes the entry itself;
		/// when CheckTimeOut already removed it, the caller has had the timeout error and the
		/// request is disposed, so nothing more is done.
		/// </summary>
		private static IEnumerator WaitForRequest(UnityWebRequest www, AsyncOperation asyncTask, Action<ResponseData> onFinished = null) {
			while (!asyncTask.isDone)
				yield return null;
			lock (activeRequests) {
				if(activeRequests.Remove(www)) {
					var error = GetResponseError(www);
					ResponseData? response = default(ResponseData?);
					if (error.IsNotValid()) {
						// Success and error responses both carry the body bytes, so an HTTP error
						// body stays readable by the caller.
						response = ResponseData.CreateSuccess(www, GetBytesResult(www), GetResponseHeaders(www), www.url);
					} else {
						response = ResponseData.CreateError(www, error, GetBytesResult(www), www.url);
					}

					response.Value.DumpDataToLog();
					onFinished.SafeInvoke(response.Value);

					var url = www.url;
					if (www.method == UnityWebRequest.kHttpVerbGET) {
						ScriptProfiler.Stop<HTTPGetStat>(null, url);
					} else {
						ScriptProfiler.Stop<HTTPPostStat>(null, url);
					}

					Instance.DisposeSafe(www);
				}
			}
		}

		/// <summary>
		/// Aborts before disposing so an unfinished request stops; exceptions from either call are
		/// ignored.
		/// </summary>
		private void DisposeSafe(UnityWebRequest www) {
			try {
				www.Abort();
				www.Dispose();
			} catch {
				// Possibly already disposed, ignore.
			}
		}

		#endregion DataUtilityAndResolve
		#region ConnectionChecker

		/// <summary>
		/// Runs one connection check, raises OnConnectionChanged only when the result differs from
		/// IsConnected, and schedules itself again after ConnectionCheckerRate seconds unless the
		/// component is dead.
		/// </summary>
		[Obsolete("See GameClient.LastPingPongTime and TalsavikConnection.HintConnectionLost")]
		void StartConnectionChecker() {
			// Refuses to start when the rate is zero or below, or when there is both no positive
			// timeout and no ping target.
			if (ConnectionCheckerRate <= 0f || (ConnectionCheckerTimeout <= 0 && string.IsNullOrEmpty(ConnectionCheckerTarget))) {
				PSLog.L(CommonLogCategories.HTTP).Invoke("Could not start connection checker");
				return;
			}

			CheckConnectionState(isConnected => {
				if (IsConnected != isConnected) {
					IsConnected = isConnected;
					if (OnConnectionChanged != null) OnConnectionChanged(isConnected);
				}
				this.WaitForSecondAndExec(ConnectionCheckerRate, _ => { if (!IsDead) StartConnectionChecker(); });
			});
		}

		/// <summary>
		/// Pings up to five times through the continuation helpers and passes the last observed
		/// result to onFinished, which is composed with onResult so the result is also logged.
		/// </summary>
		public void CheckConnectionState(Action<bool> onFinished = null) {
			Action<bool> onResult = (ok) => {
				PSLog.L(CommonLogCategories.HTTP).Invoke("Check result: " + ok);
			};

			onFinished = onFinished.Defaulting().Precompose(onResult);

			int consistency = 0;
			bool? wasConnected = null;

			Cont.Run(Cont.MapCont(Cont.For(0, 5, i =>
					Cont.MapCont((Cont.ContT<bool>)this.DoPingSomebody, isConnected => {
						// The counter resets when a ping result differs from the previous one, and
						// the step returns false once two results in a row agree, e.g. false,
						// true, true gives counts 1, 1, 2.
						if (wasConnected.HasValue && wasConnected.Value != isConnected) consistency = 0;

						consistency++;
						PSLog.L(CommonLogCategories.HTTP).Invoke("Check #{0} was:{1} is:{2} consistency:{3}".Fmt(i, wasConnected, isConnected, consistency));

						wasConnected = isConnected;
						return consistency < 2;
					})),
			_ => {
				onFinished.SafeInvoke(wasConnected.Value);
			}));
		}

		#endregion ConnectionChecker
		#region WebRequest Implementation

		private void DoPingSomebody(Action<bool> onFinished) {
			StartCoroutine(PingSomebody(onFinished));
		}

		/// <summary>
		/// Reports false once the ping has taken longer than ConnectionCheckerTimeout seconds of
		/// game time, and true as soon as it completes.
		/// </summary>
		private IEnumerator PingSomebody(Action<bool> onFinished) {
			var ping = new Ping(ConnectionCheckerTarget);
			var startTime = Time.time;
			while (!ping.isDone) {
				if (Time.time - startTime > ConnectionCheckerTimeout) {
					onFinished.SafeInvoke(false);
					yield break;
				}
				yield return null;
			}
			onFinished(true);
		}

		#endregion WebRequest Implementation
		#region Static Functions

		/// <summary>
		/// Non-HTTP URLs, compared case-insensitively, are handed back unchanged at once; HTTP and
		/// HTTPS URLs are fetched and resolve to the response Location header, falling back to the
		/// response's RequestUrl.
		/// </summary>
		public static void ResolveUrl(string url, Action<string> onResolve, float timeout = 30f) {
			var lower = url.ToLowerInvariant();
			if (!lower.StartsWith("http://") && !lower.StartsWith("https://")) {
				onResolve.SafeInvoke(url);
				return;
			}
			// The web client is disposed at the end of this using block, right after Get is
			// called.
			using (var client = new PSWebClient(timeout: timeout)) {
				client.Get(url, response => {
					var result = response.IsError
						? ResponseData.CreateError(response.StatusCodeLong, response.Error, response.Data)
						: ResponseData.CreateSuccess(response.StatusCodeLong, response.Data, response.Headers, response.RequestUrl);
					result.DumpDataToLog();
					onResolve.SafeInvoke(GetLocation(result.Headers, result.RequestUrl));
				});
			}
		}

		public static void GetStatic(string url, Action<ResponseData> onFinished, float timeout = 30f) {
			GetStatic(url, null, onFinished, timeout);
		}

		/// <summary>
		/// Static wrappers run on the singleton Instance and discard the returned AsyncOperation,
		/// so callers only learn the outcome through onFinished.
		/// </summary>
		public static void GetStatic(string url,
									 Dictionary<string, object> urlParams,
									 Action<ResponseData> onFinished,
									 float timeout = 30f,
									 Dictionary<string, string> headers = null) {
			Instance.Get(url, urlParams, onFinished, timeout, headers);
		}

		public static void PostStatic(string url, Action<ResponseData> onFinished, string data, Dictionary<string, string> headers, Dictionary<string, object> extraParams = null, float timeout = 60f) {
			// The string body is converted to UTF-8 bytes and sent by the byte overload.
			PostStatic(url, onFinished, System.Text.Encoding.UTF8.GetBytes(data), headers, extraParams, timeout);
		}

		public static void PostStatic(string url, Action<ResponseData> onFinished, byte[] data, Dictionary<string, string> headers, Dictionary<string, object> extraParams = null, float timeout = 60f) {
			Instance.Post(url, onFinished, data, headers, extraParams, timeout);
		}

		public static void SendFormStatic(string url, Dictionary<string, object> formData, Action<ResponseData> onFinished = null, Dictionary<string, string> headers = null, float timeout = 60f) {
			Instance.SendForm(url, formData, headers, onFinished, timeout);
		}

		#endregion Static Functions

		#region ResponseData
		/// <summary>
		/// Immutable result of one request except for Headers and the lazily parsed caches; as a
		/// struct it is copied on assignment, so a cached parse stays only in the copy on which it
		/// was made.
		/// </summary>
		public struct ResponseData {
			public readonly string RequestUrl;
			public Dictionary<string, string> Headers;

			public readonly long ResponseCode;
			public readonly byte[] Data;
			public readonly string Error;
			public readonly AssetBundle Bundle;

			private string resultString;

			private Hashtable resultHashtable;
			private ArrayList resultArray;

			/// <summary>
			/// Header keys are stored lowercased, so lookups must use lowercase keys; a null error
			/// is stored as empty, which HasError reads as success.
			/// </summary>
			public ResponseData(long responseCode, byte[] data, string error, Dictionary<string, string> responseHeaders, string requestUrl) {
				Headers = new Dictionary<string, string>();
				RequestUrl = requestUrl;

				ResponseCode = responseCode;
				Data = data;
				Error = error ?? string.Empty;
				Bundle = null;

				if (responseHeaders != null) {
					foreach (var v in responseHeaders) {
						Headers[v.Key.ToLowerInvariant()] = v.Value;
					}
				}

				resultString = null;
				resultHashtable = null;
				resultArray = null;
			}

			/// <summary>
			/// Bundle responses never carry an error or raw data; errors for bundle downloads are
			/// built with the byte-array constructor instead.
			/// </summary>
			public ResponseData(long responseCode, AssetBundle bundle, Dictionary<string, string> responseHeaders, string requestUrl) {
				Headers = new Dictionary<string, string>();
				RequestUrl = requestUrl;

				ResponseCode = responseCode;
				Data = null;
				Error = string.Empty;
				Bundle = bundle;

				if (responseHeaders != null) {
					foreach (var v in responseHeaders) {
						Headers[v.Key.ToLowerInvariant()] = v.Value;
					}
				}

				resultString = null;
				resultHashtable = null;
				resultArray = null;
			}

			#region Helper properites
			public bool HasError { get { return !string.IsNullOrEmpty(Error); } }
			public bool HasData { get { return Data != null; } }
			public bool HasBundle { get { return Bundle != null; } }
			/// <summary>
			/// Gives "Error: Successful" when there is no error.
			/// </summary>
			public string DisplayError { get { return "Error: " + (!HasError ? "Successful" : Error); } }
			public string Result { get { return GetResultString(); } }
			public Hashtable ResultHash { get { return GetResultHash(); } }
			#endregion Helper properites

			public void SetResponseCode(long responseCode) { }

			#region Static Helpers
			public static ResponseData CreateSuccess(UnityWebRequest www, AssetBundle bundle, Dictionary<string, string> responseHeaders, string requestUrl) {
				// A null request is given BAD_REQUEST as its status.
				return CreateSuccess(www == null ? BAD_REQUEST : www.responseCode, bundle, responseHeaders, requestUrl);
			}

			public static ResponseData CreateSuccess(long status, AssetBundle bundle, Dictionary<string, string> responseHeaders, string requestUrl) {
				return new ResponseData(status, bundle, responseHeaders, requestUrl);
			}

			public static ResponseData CreateSuccess(UnityWebRequest www, byte[] data, Dictionary<string, string> responseHeaders, string requestUrl) {
				return CreateSuccess(www == null ? BAD_REQUEST : www.responseCode, data, responseHeaders, requestUrl);
			}

			public static ResponseData CreateSuccess(long status, byte[] data, Dictionary<string, string> responseHeaders, string requestUrl) {
				return new ResponseData(status, data, string.Empty, responseHeaders, requestUrl);
			}

			public static ResponseData CreateError(string error, byte[] data = null, string requestUrl = null) {
				return CreateError(BAD_REQUEST, error, data, requestUrl);
			}

			public static ResponseData CreateError(UnityWebRequest www, string error, byte[] data = null, string requestUrl = null) {
				return CreateError(www == null ? BAD_REQUEST : www.responseCode, error, data, requestUrl);
			}

			/// <summary>
			/// Error responses never keep response headers, so Headers is an empty dictionary.
			/// </summary>
			public static ResponseData CreateError(long status, string error, byte[] data = null, string requestUrl = null) {
				return new ResponseData(status, data, error, null, requestUrl);
			}
			#endregion Static Helpers

			/// <summary>
			/// Logged to the verbose category, error responses at error level, and the body is
			/// decoded as UTF-8 to do so.
			/// </summary>
			public void DumpDataToLog() {
				if (HasError) {
					PSLog.E(CommonLogCategories.HTTPVerbose).Invoke("Received Error response from url '{0}', responseData: {1}".Fmt(RequestUrl, ToString()));
				} else {
					PSLog.L(CommonLogCategories.HTTPVerbose).Invoke("Received Success response from url '{0}', responseData: {1}".Fmt(RequestUrl, ToString()));
				}
			}

			public override string ToString() {
				return "Data: {0}, Error: {1}".Fmt(GetResultString(), Error);
			}

			/// <summary>
			/// Decodes Data as UTF-8 once and caches it; with no data it returns null.
			/// </summary>
			public string GetResultString() {
				if (resultString == null && Data != null) {
					resultString = System.Text.Encoding.UTF8.GetString(Data);
				}
				return resultString;
			}

			/// <summary>
			/// Returns null for error responses or when there is no data.
			/// </summary>
			public Texture2D GetTexture(bool markNonReadable = false) {
				return (!HasError && HasData) ? Utils.LoadTexture(Data, markNonReadable) : null;
			}

			/// <summary>
			/// Parses the body as JSON into a Hashtable once; a body that is not valid gives an
			/// empty Hashtable, which is cached the same way.
			/// </summary>
			public Hashtable GetResultHash() {
				if (resultHashtable == null) {
					var dataStr = GetResultString();
					resultHashtable = StringUtils.IsValid(dataStr)
						? dataStr.FromJSONString()
						: new Hashtable();
				}
				return resultHashtable;
			}

			/// <summary>
			/// Same as GetResultHash but parses the body as a JSON array.
			/// </summary>
			public ArrayList GetResultArray() {
				if (resultArray == null) {
					var dataStr = GetResultString();
					resultArray = StringUtils.IsValid(dataStr)
						? dataStr.ArrayFromJSONString()
						: new ArrayList();
				}
				return resultArray;
			}
		}

		#endregion ResponseData

		/// <summary>
		/// Entry of the active request table: the callback to report to and the absolute deadline
		/// in game time, or -1 for no timeout.
		/// </summary>
		private struct RequestData {
			public readonly Action<ResponseData> OnFinished;

			public float Timeout;
			public UnityWebRequest Request;
			public string URL;

			public RequestData(UnityWebRequest request, string url, float timeout, Action<ResponseData> onFinished) {
				OnFinished = onFinished;
				Timeout = timeout;
				Request = request;
				URL = url;
			}
		}

	}

}
