/*
 * Declares account matching after login, reporting a merge flag, next action and result.
 */
using TaldaRio.Connection.Account;

namespace TaldaRio.Connection.Match
{
    /// <summary>
    /// The handler receives the merge flag together with the next step and the server's
    /// UserExistsResponse.
    /// </summary>
    public delegate void AccountMatchHandler(bool accountsMerged, MatchAction nextAction, UserExistsResponse mergeResult);

    public interface IAccountMatcher
    {
        void MatchAccount(TalsavikCredentials credentials, AccountMatchHandler Callback);
    }

    public enum MatchAction
    {
        STAYS_IN_CURRENT_ACCOUNT,
        WILL_SWITCH_ACCOUNT
    }
}
