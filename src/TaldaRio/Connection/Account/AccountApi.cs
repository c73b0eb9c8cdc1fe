/*
 * Declares the account server call that checks whether a user exists, and its listeners.
 */
using TaldaRio.REST;

namespace TaldaRio.Connection.Account
{
    public interface IAccountApi : IServerApi
    {
        void CheckUserExists(string token, IUserExistsListener listener);
    }

    /// <summary>
    /// Both listeners inherit OnError from IServerApiListener and add a success callback of their
    /// own.
    /// </summary>
    public interface IBasicServerApiListener : IServerApiListener
    {
        void OnSuccess();
    }

    public interface IUserExistsListener : IServerApiListener
    {
        void OnSuccess(UserExistsResponse response);
    }

    /// <summary>
    /// UserExistsResponse is the result handed to IUserExistsListener.OnSuccess.
    /// </summary>
    public enum UserExistsResponse
    {
        NOTHING_TO_MERGE,
        NEW_USER,
        EXIST_USER,
        EXIST_USER_VIDEOGAME,
        EXIST_USER_MERGED
    }
}
