/*
 * Classifies login errors for the UI. Each test has an overload for a nullable Error, where null
 * stands for "no response" and is treated as a network failure. IsNetworkError relies on ErrorCode
 * order: every code from HTTPError (14) upward, including ParseError, PlatformError, Cancelled and
 * Unknown, counts as a network failure. A maintenance error covers Maintenance plus every network
 * failure. Invalid-password and invalid-token checks are false for null. Locale keys fall back to
 * the no-network popup for null or network errors, and otherwise embed the numeric code, e.g.
 * InvalidUserPassword gives "PSLoginError.error6".
 */
namespace TaldaRio
{
    public static class TalsavikCredentialsErrorExt
    {
        public static bool IsNetworkError(this TalsavikCredentials.Error? error)
        {
            return error == null || error.Value.IsNetworkError();
        }

        public static bool IsNetworkError(this TalsavikCredentials.Error error)
        {
            return error.ErrorCode >= TalsavikCredentials.ErrorCode.HTTPError;
        }

        public static bool IsMaintenanceError(this TalsavikCredentials.Error? error)
        {
            return error == null || error.Value.IsMaintenanceError();
        }

        public static bool IsMaintenanceError(this TalsavikCredentials.Error error)
        {
            return error.ErrorCode == TalsavikCredentials.ErrorCode.Maintenance || error.IsNetworkError();
        }

        public static bool IsInvalidPassword(this TalsavikCredentials.Error? error)
        {
            return error != null && error.Value.IsInvalidPassword();
        }

        public static bool IsInvalidPassword(this TalsavikCredentials.Error error)
        {
            return error.ErrorCode == TalsavikCredentials.ErrorCode.InvalidUserPassword;
        }

        public static bool IsInvalidToken(this TalsavikCredentials.Error? error)
        {
            return error != null && error.Value.IsInvalidToken();
        }

        public static bool IsInvalidToken(this TalsavikCredentials.Error error)
        {
            // An expired token is treated like an invalid one.
            return error.ErrorCode == TalsavikCredentials.ErrorCode.InvalidToken || error.ErrorCode == TalsavikCredentials.ErrorCode.ExpiredToken;
        }

        public static string GetLocaleKey(this TalsavikCredentials.Error? error)
        {
            if (error == null)
            {
                return "PopupError.NoNetworkConnection";
            }

            return error.Value.GetLocaleKey();
        }

        public static string GetLocaleKey(this TalsavikCredentials.Error error)
        {
            if (error.IsNetworkError())
            {
                return "PopupError.NoNetworkConnection";
            }

            return $"PSLoginError.error{(int)error.ErrorCode}";
        }

        public static string DebugText(this TalsavikCredentials.Error? error)
        {
            if (error == null)
            {
                return "NetworkError";
            }

            return error.Value.DebugText();
        }

        public static string DebugText(this TalsavikCredentials.Error error)
        {
            return $"{error.ErrorMessage} ({error.ErrorCode})";
        }
    }
}
