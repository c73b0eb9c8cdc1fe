// Stand-in for the Facebook SDK for Unity's result interfaces (Facebook.Unity.IResult and kin) and one result class behind them all.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IAccessTokenRefreshResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppRequestResult : IResult { IEnumerable<string> To { get; } }
    public interface IAppLinkResult : IResult { string Url { get; } }

    /// <summary>
    /// One class answers every call, so each result carries all six interfaces' members; the SDK
    /// has a class per result.
    /// </summary>
    class StandInResult : ILoginResult, IAccessTokenRefreshResult, IGraphResult, IShareResult, IAppRequestResult, IAppLinkResult
    {
        public StandInResult(string raw, string error)
        {
            RawResult = raw ?? string.Empty;
            Error = error;
            ResultDictionary = (raw != null ? Json.Deserialize(raw) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
            Cancelled = ResultDictionary.ContainsKey("cancelled");
        }

        public static StandInResult Cancel() { return new StandInResult("{\"cancelled\":true}", null); }

        public static StandInResult Token(AccessToken token)
        {
            var raw = new Dictionary<string, object> {
                { "user_id", token.UserId }, { "access_token", token.TokenString },
                { "expiration_timestamp", new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds() },
                { "granted_permissions", token.Permissions.ToList() } };
            // The token object is attached as is, where the SDK's login result parses it back from
            // the answer's fields.
            return new StandInResult(Newtonsoft.Json.JsonConvert.SerializeObject(raw), null) { AccessToken = token };
        }

        public string Error { get; private set; }
        public IEnumerable<string> To => ResultDictionary.TryGetValue("to", out object to) && to is IEnumerable<object> list ? list.Select(o => o.ToString()) : Enumerable.Empty<string>();
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
        public AccessToken AccessToken { get; private set; }
        public string Url { get { return ResultDictionary.TryGetValue("url", out var url) ? url as string : null; } }
    }
}
