/*
 * Sends REST calls to the game host and turns the replies into result codes. RESTClient's static
 * methods forward to RESTClientRequest, whose constructor builds the URL, parameters and headers,
 * and whose Send passes the call to HTTPClient by method. ProcessResponse wraps each reply in a
 * RESTClientResponse, which derives a ResultCode. An unauthorized reply to a first send reconnects
 * and resends; any other reply goes to the caller's callback. Result codes are kept in a registry
 * that rejects duplicates, and the LegacyResponse overloads split a response into success and
 * error callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.REST
{
	public class RESTResultDuplicated : Exception
	{
		/// <summary>
		/// RegisterResultCode throws this when a code is registered twice; Code keeps the rejected
		/// value.
		/// </summary>
		public RESTResultDuplicated(long code) : base(MiscExt.Fmt("Result code '{0}' already used", code)) { Code = code; }
		public long Code { get; private set; }
	}

	public class RESTClientRequest
	{
		/// <summary>
		/// The URL is built once from Path in the constructor and reused by every resend of this
		/// request.
		/// </summary>
		private string url = null;
		private OnRESTRequestCompleted onCompleted;
		/// <summary>
		/// Counts sends since the last success. It lets an unauthorized reply trigger at most one
		/// reconnect-and-resend: the first send makes it 1 and the resend makes it 2, so a second
		/// unauthorized reply goes to the callback.
		/// </summary>
		private int sendCount = 0;

		private RESTClientRequest(string path, RESTMethod method, Dictionary<string, object> extraParams = null, string data = null, Dictionary<string, string> headers = null, OnRESTRequestCompleted onCompleted = null)
		{
			Path = path;
			Method = method;
			// A dictionary passed in by the caller is used as is, so the "idDevice" entry is also
			// written into the caller's dictionary and replaces any value it had there.
			ExtraParams = extraParams ?? new Dictionary<string, object>();
			if (StringUtils.IsValid(DeviceIdentification.TalsaVikDeviceId)) {
				ExtraParams["idDevice"] = DeviceIdentification.TalsaVikDeviceId;
			}
			Data = data;
			this.onCompleted = onCompleted;

			url = GetUrl(Path);

			// Headers work the same way: the caller's dictionary gets Accept, which replaces any
			// value it had, and for body methods it also gets Content-Type.
			Headers = headers ?? new Dictionary<string, string>();
			Headers["Accept"] = "application/json;charset=utf-8";
			if (Method != RESTMethod.GET && Method != RESTMethod.FORM) {
				Headers["Content-Type"] = "application/json";
			}

			// PUT and DELETE go out through HTTPClient.Post in Send, so this header names the verb
			// the server should apply.
			switch (Method) {
				case RESTMethod.PUT:		Headers["X-HTTP-Method-Override"] = "PUT"; break;
				case RESTMethod.DELETE: Headers["X-HTTP-Method-Override"] = "DELETE"; break;
			}
		}

		public string Path { get; private set; }
		public RESTMethod Method { get; private set; }
		public Dictionary<string, object> ExtraParams { get; private set; }
		public string Data { get; private set; }
		public Dictionary<string, string> Headers { get; private set; }

		public void Send()
		{
			// The counter goes up before the dispatch, so ProcessResponse sees 1 for the first
			// attempt of a fresh request.
			sendCount += 1;

			switch (Method) {
				case RESTMethod.GET:	PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.Get(url, ExtraParams, ProcessResponse, 30f, Headers); break;
				case RESTMethod.POST:
				case RESTMethod.PUT:	
				// A request with no Data sends the string "\0" as its body; the Put and Delete
				// facades never pass data, so they always send it.
				case RESTMethod.DELETE: PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.Post(url, ProcessResponse, Data ?? "\0", Headers, ExtraParams, 60f); 	break;
				case RESTMethod.FORM: PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.SendForm(url, ExtraParams, Headers, ProcessResponse, 60f); break;
			}
		}

		void ProcessResponse(HTTPClient.ResponseData response)
		{
			var restResponse = RESTClientResponse.CreateResponse(this, response);
			// The return skips onCompleted for this reply, and the caller is called after the
			// resend instead. The reconnect callback ignores its ok flag and resends either way.
			if (restResponse.IsInvalidToken && sendCount == 1) {
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.Reconnect(DisconnectionFlag.ClearToken, (ok) => { Send(); });
				PSLog.E(CommonLogCategories.RESTClient, true)(PSLog.Format($"Invalid token for REST call! Resending!"));
				return;
			}
			// Only a success resets the counter. After a failure that is not a token error, the
			// counter stays at 1, a Retry makes it 2, and an unauthorized reply to that Retry goes
			// straight to the callback with no reconnect.
			if (restResponse.IsSuccess)
				sendCount = 0;

			try {
				// The caller gets the response only when no resend is pending, so it is called
				// once for one request.
				if (onCompleted != null)
					onCompleted(restResponse);
			} catch (Exception ex) {
				// An exception thrown by the caller's callback is logged with the request path and
				// does not go back into HTTPClient.
				PSLog.F(CommonLogCategories.RESTClient, true, ex)(PSLog.Format("Failed to complete REST call {0}", Path));
			}
		}

		public delegate void OnRESTRequestCompleted(RESTClientResponse response);

		public static string GetUrl(string path)
		{
			return Utils.CombineURL(ProjectSettings.GetGameHost(), "api", path);
		}

		public static RESTClientRequest CreateRequest(string path, RESTMethod nethod, Dictionary<string, object> extraParams = null, string data = null, Dictionary<string, string> headers = null, OnRESTRequestCompleted onCompleted = null)
		{
			return new RESTClientRequest(path, nethod, extraParams, data, headers, onCompleted);
		}

		/// <summary>
		/// These helpers build a request and send it at once without returning it; the request can
		/// still be reached later through RESTClientResponse.Request or Retry.
		/// </summary>
		public static void GET(string path, Dictionary<string, object> extraParams = null, Dictionary<string, string> headers = null, OnRESTRequestCompleted onCompleted = null)
		{
			CreateRequest(path, RESTMethod.GET, extraParams, null, headers, onCompleted).Send();
		}

		public static void POST(string path, Dictionary<string, object> extraParams = null, string data = null, Dictionary<string, string> headers = null, OnRESTRequestCompleted onCompleted = null)
		{
			CreateRequest(path, RESTMethod.POST, extraParams, data, headers, onCompleted).Send();
		}

		public static void FORM(string path, Dictionary<string, object> formData = null, Dictionary<string, string> headers = null, OnRESTRequestCompleted onCompleted = null)
		{
			CreateRequest(path, RESTMethod.FORM, formData, null, headers, onCompleted).Send();
		}

		public static void PUT(string path, Dictionary<string, object> extraParams = null, string data = null, Dictionary<string, string> headers = null, OnRESTRequestCompleted onCompleted = null)
		{
			CreateRequest(path, RESTMethod.PUT, extraParams, data, headers, onCompleted).Send();
		}

		public static void DELETE(string path, Dictionary<string, object> extraParams = null, string data = null, Dictionary<string, string> headers = null, OnRESTRequestCompleted onCompleted = null)
		{
			CreateRequest(path, RESTMethod.DELETE, extraParams, data, headers, onCompleted).Send();
		}
	}

	public class RESTClientResponse
	{
		private RESTClientResponse(RESTClientRequest request, HTTPClient.ResponseData response)
		{
			Request = request;
			Response = response;
			// The result is fixed at construction, so the Is* checks below all compare against one
			// stored code.
			Result = CreateResult(response);
		}

		public RESTClientRequest Request { get; private set; }
		public HTTPClient.ResponseData Response { get; private set; }
		public ResultCode Result { get; private set; }

		/// <summary>
		/// A response without an error gets SUCCESS (-1), so every other check is false for it.
		/// </summary>
		public bool IsSuccess { get { return CheckResult(RESTClient.SUCCESS); } }
		public bool IsNotFound { get { return CheckResult(RESTClient.NOT_FOUND); } }
		public bool IsInvalidToken { get { return CheckResult(RESTClient.UNAUTHORIZED); } }
		public bool IsInvalidArguments { get { return CheckResult(RESTClient.INVALID_ARGUMENTS); } }
		public bool IsInsufficientCoins { get { return CheckResult(RESTClient.INSUFFICIENT_CURRENCY); } }

		/// <summary>
		/// Resends the same request object, which keeps its URL, parameters, headers and callback.
		/// </summary>
		public void Retry()
		{
			Request.Send();
		}

		/// <summary>
		/// Both error getters return null on success, so a caller can test for a non-empty error to
		/// detect failure.
		/// </summary>
		public string GetError() { return IsSuccess ? null : Result.Message; }
		public string GetErrorType() { return IsSuccess ? null : Result.Type; }

		/// <summary>
		/// These return null when the response carries no data, even when the call succeeded.
		/// </summary>
		public Hashtable GetResultHash() { return Response.HasData ? Response.GetResultHash() : null; }
		public ArrayList GetResultArray() { return Response.HasData ? Response.GetResultArray() : null; }
		public string GetResultString() { return Response.HasData ? Response.GetResultString() : null; }

		public bool CheckResult(long resultCode) { return Result.Code == resultCode; }


		public static RESTClientResponse CreateResponse(RESTClientRequest request, HTTPClient.ResponseData response)
		{
			return new RESTClientResponse(request, response);
		}

		public static ResultCode CreateResult(HTTPClient.ResponseData response)
		{
			var resultData = response.GetResultHash();
			if (response.HasError) {
				// Each error field falls back when the body lacks it: errorCode to UNKNOWN,
				// errorType to "UNKOWN", and message to response.Error, since HasError is true in
				// this branch.
				return new ResultCode(resultData.Get("errorCode", RESTClient.UNKNOWN), resultData.Get("errorType", RESTClient.UNKOWN_ERROR), resultData.Get("message", !response.HasError ? string.Empty : response.Error));
			}
			// Without an error, the body is not read for a code and the result is always SUCCESS.
			return new ResultCode(RESTClient.SUCCESS, null, null);
		}
	}

	public static class RESTClient
	{
		public const string UNKOWN_ERROR = "UNKOWN";

		public const string API_ROOT = "api";

		/// <summary>
		/// The static constructor fills this set with the six built-in codes, so a new code must
		/// avoid -1 to 4; for example, RegisterResultCode(3) throws RESTResultDuplicated.
		/// </summary>
		private static HashSet<long> knownResults = new HashSet<long>();

		public const long SUCCESS = -1;
		public const long NOT_FOUND = 0;
		public const long UNAUTHORIZED = 1;
		public const long UNKNOWN = 2;
		public const long INVALID_ARGUMENTS = 3;
		public const long INSUFFICIENT_CURRENCY = 4;

		static RESTClient()
		{
			RegisterResultCode(SUCCESS);
			RegisterResultCode(NOT_FOUND);
			RegisterResultCode(UNAUTHORIZED);
			RegisterResultCode(UNKNOWN);
			RegisterResultCode(INVALID_ARGUMENTS);
			RegisterResultCode(INSUFFICIENT_CURRENCY);
		}

		public static ITokenProvider TokenProvider { get; set; }

		public static void RegisterResultCode(long code)
		{
			if (knownResults.Contains(code))
				throw new RESTResultDuplicated(code);
			knownResults.Add(code);
		}

		public static void Get(string path, Dictionary<string, object> extraParams = null, Dictionary<string, string> headers = null, RESTClientRequest.OnRESTRequestCompleted onCompleted = null)
		{
			RESTClientRequest.GET(path, extraParams, headers, onCompleted);
		}

		public static void Post(string path, Dictionary<string, object> extraParams = null, string data = null, Dictionary<string, string> headers = null, RESTClientRequest.OnRESTRequestCompleted onCompleted = null)
		{
			RESTClientRequest.POST(path, extraParams, data, headers, onCompleted);
		}

		public static void Form(string path, Dictionary<string, object> formData = null, Dictionary<string, string> headers = null, RESTClientRequest.OnRESTRequestCompleted onCompleted = null)
		{
			RESTClientRequest.FORM(path, formData, headers, onCompleted);
		}

		/// <summary>
		/// Put and Delete take no body parameter, so their requests carry no Data.
		/// </summary>
		public static void Put(string path, Dictionary<string, object> extraParams = null, Dictionary<string, string> headers = null, RESTClientRequest.OnRESTRequestCompleted onCompleted = null)
		{
			RESTClientRequest.PUT(path, extraParams, headers: headers, onCompleted: onCompleted);
		}

		public static void Delete(string path, Dictionary<string, object> extraParams = null, Dictionary<string, string> headers = null, RESTClientRequest.OnRESTRequestCompleted onCompleted = null)
		{
			RESTClientRequest.DELETE(path, extraParams, headers: headers, onCompleted: onCompleted);
		}


		public static string GetTalsavikToken()
		{
			return PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.TalsavikToken;
		}

		/// <summary>
		/// The four overloads differ only in what success passes on: the result string, nothing,
		/// the result Hashtable or the result ArrayList. Failure always passes GetError's message.
		/// </summary>
		public static void LegacyResponse(RESTClientResponse response, Action<string> onSuccess, Action<string> onError)
		{
			if (response.IsSuccess)
				onSuccess.SafeInvoke(response.GetResultString());
			else
				onError.SafeInvoke(response.GetError());
		}

		public static void LegacyResponse(RESTClientResponse response, Action onSuccess, Action<string> onError)
		{
			if (response.IsSuccess)
				onSuccess.SafeInvoke();
			else
				onError.SafeInvoke(response.GetError());
		}

		public static void LegacyResponse(RESTClientResponse response, Action<Hashtable> onSuccess, Action<string> onError)
		{
			if (response.IsSuccess)
				onSuccess.SafeInvoke(response.GetResultHash());
			else
				onError.SafeInvoke(response.GetError());
		}

		public static void LegacyResponse(RESTClientResponse response, Action<ArrayList> onSuccess, Action<string> onError)
		{
			if (response.IsSuccess)
				onSuccess.SafeInvoke(response.GetResultArray());
			else
				onError.SafeInvoke(response.GetError());
		}
	}
}
