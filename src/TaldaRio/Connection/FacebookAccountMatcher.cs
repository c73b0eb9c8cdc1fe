/*
 * Links a Facebook login to the player's current account and reports through one
 * AccountMatchHandler whether the client will switch accounts. MatchAccount stores the callback
 * and credentials, blocks input and starts the Facebook login with this object as listener. On
 * success the token goes to the account API, and its answer, relayed by the nested
 * UserExistsListener, picks a route: merge after the player accepts, switch straight away, or ask
 * whether to switch. Callback, currentCredentials, facebookToken and userExistsResponse carry
 * state between these steps, so MatchAccount must run before any listener method.
 */
using TaldaRio.Connection.Account;
using TaldaRio.Connection.Match;
using TaldaRio.Guest;
using TaldaRio.REST;

namespace TaldaRio.Connection
{
    public class FacebookAccountMatcher : IAccountMatcher, IAuthenticationListener, IServerAuthenticationListener
    {
        private readonly IAuthenticationProvider facebookAuthenticationProvider;
        private readonly IFacebookServerAuthentication facebookAuthentication;

        private TalsavikCredentials currentCredentials;
        private IFacebookAccessToken facebookToken;

        /// <summary>
        /// Replaced on each MatchAccount call and invoked at the end of each route below, together
        /// with the last stored userExistsResponse.
        /// </summary>
        private AccountMatchHandler Callback;

        private IAccountApi accountApi;
        private IUserExistsListener userExistsListener;
        /// <summary>
        /// Stored by the existence check so later callbacks can report it; until a check completes
        /// it holds the enum's default value.
        /// </summary>
        private UserExistsResponse userExistsResponse;

        public FacebookAccountMatcher(IAuthenticationProvider facebookAuthenticationProvider, IFacebookServerAuthentication facebookAuthentication)
        {
            this.facebookAuthenticationProvider = facebookAuthenticationProvider;
            this.facebookAuthentication = facebookAuthentication;
            accountApi = new FacebookAccountApi();
            userExistsListener = new UserExistsListener(this);
        }

        public void MatchAccount(TalsavikCredentials credentials, AccountMatchHandler Callback)
        {
            this.Callback = Callback;

            currentCredentials = credentials;

            // Input stays blocked through the Facebook login and the existence check; each of
            // their outcome handlers unblocks it.
            Scene.BlockInputStatic();

            facebookAuthenticationProvider.Login(this);
        }

        // IAuthenticationListener
        public void OnSuccessfulAuthentication(IAuthenticationProvider provider, IAuthenticationCredential facebookCredential)
        {
            // Answers the Facebook provider's Login. The overload taking TalsavikCredentials comes
            // from a different interface and answers the server request made in
            // OnUserAcceptedMerge.
            PSLog.L(CommonLogCategories.FacebookAuth).Invoke("Successful Facebook authentication");
            // gets the token from facebook
            facebookToken = facebookCredential as IFacebookAccessToken;
            // check if the user exists

            accountApi.CheckUserExists(facebookToken.Token, userExistsListener);
        }

        public void OnAuthenticationError(IAuthenticationProvider provider, IAuthenticationError error)
        {
            PSLog.E(CommonLogCategories.FacebookAuth).Invoke(PSLog.Format("Facebook authentication error: {0}", error.Message));

            Scene.UnblockInputStatic();

            Callback(false, MatchAction.STAYS_IN_CURRENT_ACCOUNT, userExistsResponse);
        }

        private void OnSuccessfulCheckUserExists(UserExistsResponse response)
        {
            Scene.UnblockInputStatic();

            userExistsResponse = response;

            // Example: EXIST_USER shows the merge advice and continues only if the player accepts;
            // NOTHING_TO_MERGE switches at once with merged true; any other value asks whether to
            // switch.
            switch (response)
            {
                case UserExistsResponse.NEW_USER:
                case UserExistsResponse.EXIST_USER:
                    MergeAccounts();
                    break;
                case UserExistsResponse.NOTHING_TO_MERGE:
                    SwitchToFacebookAccount(true);
                    break;
                default:
                    SwitchAccount();
                    break;
            }
        }

        private void OnCheckUserExistsError(ApiError error)
        {
            Scene.UnblockInputStatic();

            // Paths that keep the current account log out of Facebook before reporting, except a
            // failed Facebook login itself.
            facebookAuthenticationProvider.Logout();
            Callback(false, MatchAction.STAYS_IN_CURRENT_ACCOUNT, userExistsResponse);
        }
        

        private void MergeAccounts()
        {
            GuestUIControler.ShowMergeAdvice(OnUserAcceptedMerge);
        }

        private void OnUserAcceptedMerge()
        {
            // Input is blocked again until either server authentication callback runs; the request
            // pairs the Facebook token with the current account's token and user id.
            Scene.BlockInputStatic();

            facebookAuthentication.RequestCredentials(facebookToken, currentCredentials.TalsavikToken, currentCredentials.IdUser, this);
        }

        //Server authentication callbacks
        public void OnSuccessfulAuthentication(TalsavikCredentials credentials)
        {
            Scene.UnblockInputStatic();

            Callback(true, MatchAction.WILL_SWITCH_ACCOUNT, userExistsResponse);
        }

        public void OnAuthenticationError(TalsavikCredentials.Error error)
        {
            Scene.UnblockInputStatic();

            facebookAuthenticationProvider.Logout();
            Callback(false, MatchAction.STAYS_IN_CURRENT_ACCOUNT, userExistsResponse);
        }

        private void SwitchAccount()
        {
            GuestUIControler.ShowFacebookUserExistsAdvice(OnUserAnsweredMergeAdvice);
        }

        /// <summary>
        /// True switches without merging (merged false); false logs out of Facebook and keeps the
        /// current account.
        /// </summary>
        private void OnUserAnsweredMergeAdvice(bool userWantsToSwitchToFacebook)
        {
            if ( userWantsToSwitchToFacebook )
            {
                SwitchToFacebookAccount(false);
            }
            else
            {
                ReturnToGuestAccount();
            }
        }

        private void SwitchToFacebookAccount(bool merged)
        {
            PSLog.E(CommonLogCategories.RESTClient).Invoke("SwitchToFacebookAccount");

            // Turns off later merge prompts and saves the guest info before the callback runs,
            // whether or not a merge happened.
            TalsavikConnection.CurrentGuestInfo.ShouldAskForMerge = false;
            TalsavikConnection.CurrentGuestInfo.Save();

            Callback(merged, MatchAction.WILL_SWITCH_ACCOUNT, userExistsResponse);
        }

        private void ReturnToGuestAccount()
        {
            facebookAuthenticationProvider.Logout();
            Callback(false, MatchAction.STAYS_IN_CURRENT_ACCOUNT, userExistsResponse);
        }

        /// <summary>
        /// Handed to the account API; forwards success and error to the matcher's private handlers,
        /// which therefore stay private.
        /// </summary>
        private class UserExistsListener : IUserExistsListener, IServerApiListener
        {
            private readonly FacebookAccountMatcher context;

            public UserExistsListener(FacebookAccountMatcher context)
            {
                this.context = context;
            }

            public void OnError(ApiError error)
            {
                context.OnCheckUserExistsError(error);
            }

            public void OnSuccess(UserExistsResponse response)
            {
                context.OnSuccessfulCheckUserExists(response);
            }
        }
    }
}
