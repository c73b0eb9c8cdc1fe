/*
 * Declares server API contracts for GET and POST requests, a shared listener error path and the
 * REST method kinds.
 */
using System.Collections.Generic;

namespace TaldaRio.REST
{
    public interface IGetServerApi : IServerApi
    {
        void Get(string url, IServerApiListener listener);
    }

    public interface IPostServerApi : IServerApi
    {
        /// <summary>
        /// The POST body is passed as string key/value pairs.
        /// </summary>
        void Post(string url, Dictionary<string, string> postData, IServerApiListener listener);
    }

    /// <summary>
    /// The base listener carries only OnError; each derived listener adds its own success method.
    /// </summary>
    public interface IServerApiListener
    {
        void OnError(ApiError error);
    }

    public enum RESTMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
        FORM
    }
}
