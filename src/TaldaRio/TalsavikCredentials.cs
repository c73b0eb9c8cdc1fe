/*
 * Turns a login or status response hashtable into either an error or a validated set of account
 * credentials. Parse first checks for a null table or an errorCode entry. Server codes 1 to 13
 * keep their meaning, and any other or unreadable code becomes Unknown. Otherwise the private
 * constructor reads every field and reports through ok whether the required ones are present and
 * positive. A table that fails that check, or that throws while being read, gives ParseError
 * rather than partial credentials.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class TalsavikCredentials
    {
        public struct Error
        {
            public readonly ErrorCode ErrorCode;
            public readonly string ErrorMessage;

            internal Error(ErrorCode errorCode, string errorMessage)
            {
                ErrorCode = errorCode;
                ErrorMessage = errorMessage;
            }

            public static Error ParseError() => new Error(ErrorCode.ParseError, "Error parsing credentials json");
            public static Error HTTPError(string msg) => new Error(ErrorCode.HTTPError, msg);
            public static Error PlatformError(string msg) => new Error(ErrorCode.PlatformError, msg);
            public static Error Cancelled(string msg = "Login cancelled") => new Error(ErrorCode.Cancelled, msg);

            /// <summary>
            /// Declared with new, so this text is used only when called through a variable typed
            /// Error. String interpolation or a call through object uses the inherited ToString
            /// instead.
            /// </summary>
            public new string ToString() => $"<ConnectionError:{ErrorCode};{ErrorMessage}>";
        }

        /// <summary>
        /// The server can only send codes 1 to 13, as mapped in GetError. Codes 14 and up are
        /// created on the client, and IsNetworkError relies on that order.
        /// </summary>
        public enum ErrorCode
        {
            ExpiredToken = 1,
            InvalidToken = 2,
            UserCreationError = 3,
            Maintenance = 4,
            ExternalApiError = 5,
            InvalidUserPassword = 6,
            InvalidSession = 7,
            RepeatedEmail = 8,
            InvalidRegistrationData = 9,
            AlreadyLogged = 10,
            InstallNotAllowed = 11,
            BlockedGuest = 12,
            InvalidDevice = 13,
            HTTPError = 14,
            ParseError = 15,
            PlatformError = 16,
            Cancelled = 17,
            Unknown = 18,
        }

        public readonly string Username;
        public readonly string Password;
        public readonly long IdUser;
        public readonly int IdVideoGame;
        public readonly bool ShowPubli;
        public readonly bool ShowRewards;
        public readonly bool ShowOfferwalls;
        public readonly string Environment;
        public readonly string Locale;
        public readonly string AuthType;
        public readonly string TalsavikToken;
        public readonly string GuestToken;

        /// <summary>
        /// ok reports validity because a constructor cannot return a failure.
        /// </summary>
        private TalsavikCredentials(Hashtable parsed, out bool ok)
        {
            try
            {
                Username = parsed["username"] as string;
                Password = parsed["password"] as string;
                IdUser = Convert.ToInt64(parsed["idUser"]);
                IdVideoGame = Convert.ToInt32(parsed["idVideoGame"]);
                // A missing showPubli converts from null to false. The two flags below default to
                // true when their keys are missing.
                ShowPubli = Convert.ToBoolean(parsed["showPubli"]);
                ShowRewards = !parsed.ContainsKey("showIncentivate") || Convert.ToBoolean(parsed["showIncentivate"]);
                ShowOfferwalls = !parsed.ContainsKey("showOfferWall") || Convert.ToBoolean(parsed["showOfferWall"]);
                Environment = parsed["environment"] as string;
                Locale = parsed["locale"] as string;
                // A missing authType returns null from the Hashtable indexer, so ToString throws.
                // The catch below turns that into ok = false.
                AuthType = parsed["authType"].ToString();
                // An absent token becomes an empty string, and an empty talsavik token fails the
                // check below.
                TalsavikToken = !parsed.ContainsKey("talsavikToken") ? string.Empty : parsed["talsavikToken"] as string;
                // The guest token is optional and is not part of the validity check.
                GuestToken = !parsed.ContainsKey("guestToken") ? string.Empty : parsed["guestToken"] as string;
                // Convert.ToInt64 and ToInt32 give 0 for a missing id, so the > 0 checks also
                // reject absent ids.
                ok = !String.IsNullOrEmpty(Username) && !String.IsNullOrEmpty(Password) && IdUser > 0 && IdVideoGame > 0 && !String.IsNullOrEmpty(Environment) && !String.IsNullOrEmpty(Locale) && !String.IsNullOrEmpty(AuthType) && !string.IsNullOrEmpty(TalsavikToken);
                BaseAuthentication.LogSecret(CommonLogCategories.Credentials, $"Credentials parsed: ok:{ok}", $"Username:{Username}, Password:{Password}, IdUser:{IdUser}, IdVideoGame:{IdVideoGame}, Environment:{Environment}, Locale:{Locale}, AuthType:{AuthType}: TalsavikToken:{TalsavikToken}, GuestToken:{GuestToken} => ok:{ok}");
            }
            catch (Exception e)
            {
                PSLog.E(CommonLogCategories.Credentials).Invoke(PSLog.Format("TalsavikCredentials parse error:" + e));
                ok = false;
            }
        }

        private static Error? GetError(Hashtable parsed)
        {
            if (parsed == null)
            {
                return Error.ParseError();
            }

            if (parsed.ContainsKey("errorCode"))
            {
                var msg = !parsed.ContainsKey("error") ? string.Empty : parsed["error"].ToString();
                try
                {
                    var code = Convert.ToInt32(parsed["errorCode"]);
                    // Example: code 6 stays InvalidUserPassword, while code 14 or 99 becomes
                    // Unknown, so the client-side codes cannot be forced from the response.
                    var errorCode = code >= (int)ErrorCode.ExpiredToken && code <= (int)ErrorCode.InvalidDevice ? (ErrorCode)code : ErrorCode.Unknown;
                    return new Error(errorCode, msg);
                }
                catch
                {
                }

                // Reached only when the errorCode value cannot be converted to an int.
                return new Error(ErrorCode.Unknown, msg);
            }

            return null;
        }

        public static Error? GetError(HTTPClient.ResponseData respone) => GetError(respone.GetResultHash());

        public static Either<Error, TalsavikCredentials> Parse(Hashtable parsed)
        {
            var error = GetError(parsed);
            if (error != null)
            {
                return Either<Error, TalsavikCredentials>.Left(error.Value);
            }

            var ok = false;
            var credentials = new TalsavikCredentials(parsed, out ok);
            // Field validation failure is reported as ParseError, just like a null table.
            return !ok ? Either<Error, TalsavikCredentials>.Left(Error.ParseError()) : Either<Error, TalsavikCredentials>.Right(credentials);
        }
    }
}
