/*
 * Holds a Facebook access token as its string plus a long expiration value, built either from an
 * SDK AccessToken or from stored values, and answers whether the token can still be used.
 */
using System;
using Facebook.Unity;
using TaldaRio.Extensions;

namespace TaldaRio.Connection
{
    public class FaceebookAccessTokenWrapper : IFacebookAccessToken, IAuthenticationCredential
    {
        public FaceebookAccessTokenWrapper(AccessToken accesToken)
        {
            Token = accesToken.TokenString;
            ExpirationDate = GetExpirationDate(accesToken);
        }

        public FaceebookAccessTokenWrapper(string token, long expirationDate)
        {
            Token = token;
            ExpirationDate = expirationDate;
        }

        public string Token { get; private set; }

        public long ExpirationDate { get; private set; }

        public static long GetExpirationDate(AccessToken token)
        {
            DateTime expirationTime = token.ExpirationTime;

            // An expiration in year 9999 is stored as long.MaxValue, which IsValid treats as never
            // expiring.
            return expirationTime.Year != 9999 ? expirationTime.GetStraightOuttaComptom() : long.MaxValue;
        }

        public bool IsValid()
        {
            if (ExpirationDate == long.MaxValue) return true;
            var expireTime = ExpirationDate.DateTimeFromUnixTimestampSeconds();
            // ExpirationDate is read as Unix seconds; a token is usable only with more than five
            // minutes to go.
            return expireTime > DateTime.UtcNow + 5.Minutes();
        }
    }
}
