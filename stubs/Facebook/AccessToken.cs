// Stand-in for the Facebook SDK for Unity's Facebook.Unity.AccessToken.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public class AccessToken
    {
        /// <summary>
        /// The SDK throws on an empty token, user ID or permissions; nothing here checks them.
        /// </summary>
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh, string graphDomain)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions;
            LastRefresh = lastRefresh;
            GraphDomain = graphDomain;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
        public DateTime? LastRefresh { get; private set; }
        public string GraphDomain { get; private set; }
    }
}
