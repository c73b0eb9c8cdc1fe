// Stand-in for Facebook Account Kit's native login, which the game's AccountKit bridge hands the player's phone number or e-mail to:
// it sends no SMS or mail; the player confirms at once and the login answers an authorization code for that value, or cancelled without one.
using System;

namespace FacebookAccountKit
{
	public static class AccountKitSdk
	{
		public static void Init(Action<bool> callback)
		{
			callback(true);
		}

		public static void Login(bool phone, string initialValue, Action<string> onCode, Action<string> onError, Action onCancelled)
		{
			if (string.IsNullOrEmpty(initialValue)) onCancelled();
			else onCode((phone ? "ak-phone-" : "ak-mail-") + initialValue);
		}
	}
}
