using TaldaRio.Extensions;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TaldaRio
{
	public static class TalsavikAuthentication
	{
		/// <summary>
		/// Gets the saved talsavik token.
		/// </summary>
		/// <returns>The saved talsavik token, returns empty if there is no token saved in the prefs.</returns>
		public static string GetSavedTalsavikToken()
		{
			// Returns empty, not null, when nothing is stored, so callers can test with
			// IsNullOrEmpty.
			return PlayerPrefs.GetString("talsavikToken", string.Empty);
		}

		/// <summary>
		/// Determines whether this instance has saved talsavik token.
		/// </summary>
		/// <returns><c>true</c> if this instance has saved talsavik token; otherwise, <c>false</c>.</returns>
		public static bool HasSavedTalsavikToken()
		{
			return !string.IsNullOrEmpty(GetSavedTalsavikToken());
		}

		public static void ClearToken()
		{
			// Clears by writing an empty string rather than deleting the key;
			// HasSavedTalsavikToken treats both as no token.
			PlayerPrefs.SetString("talsavikToken", string.Empty);
		}

		/// <summary>
		/// Determines whether token saved for talsavik is valid
		/// </summary>
		/// <param name="onSuccess">Called if token is valid</param>
		/// <param name="onError">Called when tokens cannot be validated</param>
		public static void Status(Action onSuccess, Action onError)
		{
			// Adapter that discards the credentials and error values.
			Status(_ => onSuccess(), __ => onError());
		}

		/// <summary>
		/// Determines whether token saved for talsavik is valid
		/// </summary>
		/// <param name="onSuccess">Called if token is valid</param>
		/// <param name="onError">Called when tokens cannot be validated</param>
		public static void Status(Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{

			var checker = new TaldaRio.Connection.TalsavikTokenStatusChecker();
			// A new checker is made per call. The token is read from prefs at call time and passed
			// on as is, empty when none is saved.
			checker.TokenStatus(GetSavedTalsavikToken(), onSuccess, onError);
		}

		/// <summary>
		/// Register the specified email, username, password and gender.
		/// </summary>
		/// <param name="email">Email.</param>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		/// <param name="gender">Gender.</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		public static void Register(string email, string username, string password, string gender, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			string game_host = GameController.Instance.GameHost;

			string url = string.Format("{0}/api/platform/register/{1}/{2}", game_host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device);

			var urlParams = new Dictionary<string, object>
			{
				{ "email", email },
				{ "username", username },
				{ "password", password },
				{ "gender", gender },
			};

			url = MiscExt.BuildURL(url, urlParams);
			url = BaseAuthentication.ExtraParams.AddToUrl(url);

			HTTPClient.Instance.Get(url, response =>
			{
				if (response.HasError)
				{
					onError(TalsavikCredentials.Error.HTTPError(response.Error));
				}
				else
				{
					TalsavikCredentials.Parse(response.GetResultHash()).Match(
						error =>
						{
							onError(error);
						},
						credentials =>
						{
							// Saved before onSuccess, so the callback already sees the new email,
							// password and token in prefs.
							Save(credentials, email, password);
							onSuccess(credentials);
						});
				}
			}, 30f);
		}

		/// <summary>
		/// Login using user's stored email and password, if user is not stored already, function will return false
		/// </summary>
		/// <param name="onSuccess"></param>
		/// <param name="onError"></param>
		/// <returns>If user was saved previously we call login with its stored email and password, otherwise nothing happens and we return false</returns>
		public static bool Login(Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			string email;
			string password;
			LoadSaves(out email, out password);

			// Both values must be non-empty. Otherwise no request is made and neither callback is
			// ever called.
			if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
			{
				Login(email, password, onSuccess, onError);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Performs the login with talsavik
		/// </summary>
		/// <param name="email">User email</param>
		/// <param name="password">User password</param>
		/// <param name="onSuccess">Action to be performed if login succeed</param>
		/// <param name="onError">Action to be performed in login fails</param>
		public static void Login(string email, string password, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			var game_host = GameController.Instance.GameHost;

			var url = string.Format("{0}/api/platform/login/{1}/{2}", game_host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device);

			var urlParams = new Dictionary<string, object>
			{
				{"email", email},
				{"password", password},
			};

			url = MiscExt.BuildURL(url, urlParams);
			url = BaseAuthentication.ExtraParams.AddToUrl(url);

			BaseAuthentication.LogSecret(CommonLogCategories.TalsavikAuth, "Login credentials", url);

			HTTPClient.Instance.Get(url, response =>
			{
				if (response.HasError)
				{
					onError(TalsavikCredentials.Error.HTTPError(response.Error));
				}
				else
				{
					TalsavikCredentials.Parse(response.GetResultHash()).Match(
						error =>
						{
							onError(error);
						},
						credentials =>
						{
							Save(credentials, email, password);
							onSuccess(credentials);
						});
				}
			}, 30f);
		}

		/// <summary>
		/// Logout user and clear saved shared preference variables
		/// </summary>
		public static void Logout(Action onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			// Return on guest logout
			if (TalsavikConnection.CurrentToken.LoginType == TalsavikConnection.LoginType.Guest)
			{
				onSuccess.SafeInvoke();
				return;
			}

			var game_host = GameController.Instance.GameHost;

			var url = string.Format("{0}/api/platform/logout", game_host);

			BaseAuthentication.LogSecret(CommonLogCategories.TalsavikAuth, "Logout", url);

			// Saved credentials are cleared before the request is sent, so they are gone even if
			// the server logout fails.
			ClearSaves();

			HTTPClient.Instance.Get(url, response =>
			{
				if (response.HasError)
				{
					onError(TalsavikCredentials.Error.HTTPError(response.Error));
				}
				else
				{
					// Succeeds when the response carries no error; no credentials are parsed.
					TalsavikCredentials.GetError(response).Match(
						()=> {onSuccess();},
						(TalsavikCredentials.Error error) =>
						{
							onError(error);
						}
					);
				}
			}, 30f);
		}

		/// <summary>
		/// Recover account password
		/// </summary>
		/// <param name="email"></param>
		/// <param name="onSuccess"></param>
		/// <param name="onError"></param>
		public static void Recover(string email, Action onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			var game_host = GameController.Instance.GameHost;

			var url = string.Format("{0}/api/platform/recover/{1}/{2}", game_host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device);

			var urlParams = new Dictionary<string, object>
			{
				{ "email", email },
			};

			url = MiscExt.BuildURL(url, urlParams);

			BaseAuthentication.LogSecret(CommonLogCategories.TalsavikAuth, "Recovery", url);

			HTTPClient.Instance.Get(url, response =>
			{
				if (response.HasError)
				{
					onError(TalsavikCredentials.Error.HTTPError(response.Error));
				}
				else
				{
					TalsavikCredentials.GetError(response).Match(
						() => { onSuccess(); },
						(TalsavikCredentials.Error error) =>
						{
							onError(error);
						}
					);
				}
			}, 30f);
		}

		static void LoadSaves(out string email, out string password)
		{
			email = PlayerPrefs.GetString("PlayerEmail", string.Empty);
			password = PlayerPrefs.GetString("PlayerPassword", string.Empty);
		}

		static void Save(TalsavikCredentials credentials, string email, string password)
		{
			PlayerPrefs.SetString("PlayerEmail", email);
			PlayerPrefs.SetString("PlayerPassword", password);
			// A null credentials object stores an empty token, which is how ClearSaves wipes it.
			PlayerPrefs.SetString("talsavikToken", credentials != null ? credentials.TalsavikToken : string.Empty);
		}

		static void ClearSaves()
		{
            // After this, LoadSaves returns empty strings, so the parameterless Login returns
            // false.
            Save(null, string.Empty, string.Empty);
        }
	}
}
