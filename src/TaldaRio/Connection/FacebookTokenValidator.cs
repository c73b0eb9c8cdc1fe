/*
 * Checks the result of a Facebook SDK token refresh and turns it into an IFacebookAccessToken or
 * into one of the exception types declared alongside it. Callers tell the outcomes apart by
 * exception type. TokenResultValidationError carries a credentials error to forward, and
 * ResultIsNotTokenRefreshResult is answered by FacebookServerAuthentication with another refresh.
 * MaxAuthenticationTriesLimitError reports an exhausted retry budget.
 */
using System;
using Facebook.Unity;
using TaldaRio.Extensions;

namespace TaldaRio.Connection
{
    public class FacebookTokenValidator
    {
        public IFacebookAccessToken ValidateTokenRefreshResult(IAccessTokenRefreshResult fbresult)
        {
            PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Validating facebook token result."));

            if (fbresult.Cancelled)
            {
                throw new TokenResultValidationError(TalsavikCredentials.Error.Cancelled("Login cancelled"));
            }

            if (fbresult == null)
            {
                throw new ResultIsNotTokenRefreshResult(fbresult);
            }
            
            // A result without a token is reported as a platform error carrying the SDK's error
            // text.
            if (fbresult.AccessToken == null)
            {
                throw new TokenResultValidationError(TalsavikCredentials.Error.PlatformError(fbresult.Error));
            }

            var newToken = new FaceebookAccessTokenWrapper(fbresult.AccessToken);

            PSLog.L(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Token expiration date: {0}", newToken.ExpirationDate));

            // IsValid needs more than five minutes left or no expiration, so a token close to
            // expiry fails with the same platform error as a missing one.
            if (newToken.IsValid())
            {
                return newToken;
            }

            throw new TokenResultValidationError(TalsavikCredentials.Error.PlatformError(fbresult.Error));
        }                
    }

    public class ResultIsNotTokenRefreshResult : Exception
    {
        public ResultIsNotTokenRefreshResult(IResult result) : base(string.Format("Token refresh error: result is not a IAccessTokenRefreshResult, but a {0}", result.GetType()))
        {
        }
    }

    public class MaxAuthenticationTriesLimitError : Exception
    {
        public MaxAuthenticationTriesLimitError(int currentTry) : base( string.Format("Authentication retry limit exceeded: {0}", currentTry )  )
        {
            // Holds the counter value that went over the limit, which is 3 when the limit is 2.
            Retries = currentTry;
        }

        public int Retries { get; private set; }
    }

    public class TokenResultValidationError : Exception
    {
        public TokenResultValidationError(TalsavikCredentials.Error innerError) : base(string.Format("Token validation error: {0}", innerError.ErrorMessage))
        {
            InnerError = innerError;
        }

        public TalsavikCredentials.Error InnerError { get; private set; }
    }
}
