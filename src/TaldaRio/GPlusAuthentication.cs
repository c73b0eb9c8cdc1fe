using Facebook.MiniJSON;
using TaldaRio.Extensions;
using PriroVio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    public static class GPlusAuthentication
    {
		/// <summary>
		/// Created on first access and then reused. ServerClientId is therefore set only once, when
		/// the instance is first fetched, and later settings changes are not pushed to it.
		/// </summary>
		static AndroidJavaObject _gplusLogin;
		static AndroidJavaObject gplusLogin
		{
			get
			{
				if (_gplusLogin == null)
				{
					// The AndroidJavaClass is disposed right after GetInstance, while the returned
					// object stays held in _gplusLogin.
					using (var pluginClass = new AndroidJavaClass("unity.talsavik.com.psplugin.login.GooglePlusLogin"))
					{
						_gplusLogin = pluginClass.CallStatic <AndroidJavaObject>("GetInstance");
						_gplusLogin.SetStatic<string>("ServerClientId", ProjectSettings.GetInstance().GooglePlusSettings.ServerOAuthClientId);
					}
				}

				return _gplusLogin;
			}
		}

		public class GPlusCredentials
		{
			public string Scope;
			public string AccountId;
			public string AccountName;
			public string IdToken;
			public string Token;

		}


		/// <summary>
		/// Connect the specified silent and callback.
		/// </summary>
		/// <param name="silent">If set to <c>true</c> silent.</param>
		/// <param name="callback">Callback.</param>
		private static void Connect(bool silent, Action<GPlusCredentials> callback)
		{
			gplusLogin.Call("Connect", silent, PSPluginController.AddCallback((Hashtable response) =>
			{

				GPlusCredentials credentials = new GPlusCredentials();

				bool success = false;
				// Credentials are passed on only when success is true and all five fields are
				// present and non-empty. The && chain stops at the first failure, and any missing
				// or empty field yields null even when success is true.
				if (response.TryGet("success", ref success) && success == true
					&& response.TryGet("scope", ref credentials.Scope) && !string.IsNullOrEmpty(credentials.Scope)
					&& response.TryGet("accountId", ref credentials.AccountId) && !string.IsNullOrEmpty(credentials.AccountId)
					&& response.TryGet("accountName", ref credentials.AccountName) && !string.IsNullOrEmpty(credentials.AccountName)
					&& response.TryGet("idToken", ref credentials.IdToken) && !string.IsNullOrEmpty(credentials.IdToken)
					&& response.TryGet("token", ref credentials.Token) && !string.IsNullOrEmpty(credentials.Token))
				{
					callback(credentials);
				}
				else
				{
					callback(null);
				}
			}));
		}

		/// <summary>
		/// Convenience method to get credentials for the current logged in Google Plus Account, calls <see cref="Connect(bool, Action{GPlusCredentials})"/>, passing back the result
		/// </summary>
		/// <param name="onSuccess"></param>
		/// <param name="onError"></param>
		public static void WithLoggedInAccount(Action<GPlusCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			// Uses the non-silent connect, unlike Status, which connects silently.
			Connect(false, (GPlusCredentials res) =>
			{
				if (res != null)
				{
					onSuccess(res);
				}
				else
				{
					// Any null result, whatever its cause, becomes this one generic platform
					// error.
					onError(TalsavikCredentials.Error.PlatformError("GooglePlus error"));
				}

			});
		}

		/// <summary>
		/// Determines whether this instance is connected.
		/// </summary>
		/// <returns><c>true</c> if this instance is connected; otherwise, <c>false</c>.</returns>
		public static bool IsConnected()
		{
			return gplusLogin.Call<bool>("IsConnected");
		}

		/// <summary>
		/// Disconnects from google plus.
		/// </summary>
		public static void Disconnect()
		{
			gplusLogin.Call("Disconnect");
		}

		/// <summary>
		/// Determine if there there is a user already logged into google plus performing a silent connection.
		/// </summary>
		/// <returns>If the google plus user is already logged in, new credentials are retrieved without no prompt, if not, no credentials are provided and the callback shows a error message</returns>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		public static void Status(Action<GPlusCredentials> onSuccess, Action onError)
		{
			Connect(true, (GPlusCredentials res) =>
			{
				// A silent connect counts only if the plugin also reports connected. A non-null
				// result with IsConnected false still goes to onError.
				if (IsConnected() && res != null)
				{
					onSuccess(res);
				}
				else
				{
					onError();
				}
			});
		}

		/// <summary>
		/// Requests talsavik credentials.
		/// </summary>
		/// <param name="gpc">Google Plus Credentials.</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		public static void RequestCredentials(GPlusAuthentication.GPlusCredentials gpc, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			// Same server call as MatchGPlusAccount, but without a talsavik token.
			RequestCredentials(gpc, null, onSuccess, onError);
		}

		/// <summary>
		/// Matches the google account with and existing talsavik account.
		/// </summary>
		/// <param name="gpc">Google Plus Credentials.</param>
		/// <param name="talsavikToken">Talsavik token.</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error</param>
		/// This method could be used to log in the same account in different logins combinations, for example, talsavik token for
		/// normal login + google token for Google login
		public static void MatchGPlusAccount(GPlusAuthentication.GPlusCredentials gpc, string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			RequestCredentials(gpc, talsavikToken, onSuccess, onError);
		}

		/// <summary>
		/// Requests the credentials, gets the credentials after the google plus connection success, do it for the
		/// talsavik server.
		/// </summary>
		/// <param name="gpc">Google Play Credentials.</param>
		/// <param name="talsavikToken">Talsavik token.</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		private static void RequestCredentials(GPlusCredentials gpc, string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			var game_host = GameController.Instance.GameHost;

			// expires_at is two hours from now, which agrees with expires_in below: 7200 * 1000 =
			// 7,200,000 milliseconds.
			DateTime time = DateTime.Now.AddHours(2);

			long unixTime = TimeUtils.GetUnixTimestampMilliseconds(time);

			string url = string.Format("{0}/api/google/login/token/{1}/{2}/", game_host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Environment);

			BaseAuthentication.LogSecret(CommonLogCategories.GooglePlayAuth, "Credentials", url);

			var fields = new Dictionary<string, object> { 
				{ "id_token", gpc.IdToken },
				{ "access_token", gpc.Token},
				{ "token_type", "Bearer"},
				{ "expires_in", (7200 * 1000).ToString()},
				{ "expires_at", unixTime.ToString()},
				{ "scope", gpc.Scope},
			};

			// Add extra params
			foreach (var item in BaseAuthentication.ExtraParams.Dict)
			{
				// Extra params are copied after the fixed fields, so an extra key with the same
				// name overwrites that field.
				fields [item.Key] = item.Value;
			}

			// If talsavik token is not null
			if (!string.IsNullOrEmpty(talsavikToken))
			{
				// The token is added only when non-empty, and it is escaped with
				// Uri.EscapeUriString first.
				fields["talsavikToken"] = Uri.EscapeUriString(talsavikToken);
			}

			HTTPClient.Instance.SendForm(url, fields, null, delegate (HTTPClient.ResponseData response)
			{
				if (response.HasError)
				{
					// DisplayError is only logged; response.Error is what the caller receives.
					PSLog.L(CommonLogCategories.GooglePlayAuth)(PSLog.Format("Talsavik credentials error response: " + response.DisplayError));
					onError(TalsavikCredentials.Error.HTTPError(response.Error));
				}
				else
				{
					BaseAuthentication.LogSecret(CommonLogCategories.GooglePlayAuth, "Talsavik credentials", response.GetResultString());

					TalsavikCredentials.Parse(response.GetResultHash()).Match(
						error =>
						{
							onError(error);
						},
						credentials =>
						{
							onSuccess(credentials);
						});
				}
			}, 60f);
		}
	}
}
