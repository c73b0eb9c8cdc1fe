/*
 * Declares REST response handlers that hand out string callbacks, and a generic callback type.
 */
using System;

namespace TaldaRio.REST.Minigames
{
    public interface IResponseHandler
    {
        Action<string> GetSuccessHandler();

        Action<string> GetErrorHandler();
    }

    /// <summary>
    /// The callback carries a success flag together with a typed response.
    /// </summary>
    public delegate void RestAPiCallback<T>(bool success, T response);
}
