/*
 * Invite-friends popup that wires its three buttons once in OnAwake. Close shuts the popup, the
 * native button shares a game link through the plugin controller, and the Facebook button sends an
 * app request whose callback reports the outcome.
 */
using Bingo;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using PriroVio;

namespace Bingo {
    public class PopupBingoInviteFriends : Popup {
        public Button CloseButton;
        public Button FacebookButton;
        public Button NativeButton;

        protected override void OnAwake() {
            base.OnAwake();

            CloseButton.OnTouched = (b) => { Close(); };

            NativeButton.OnTouched = (b) => {
                PSPluginController.Instance.ShareController.ShareGameLink();
            };

            FacebookButton.OnTouched = (b) => {
                FBWrapper.AppRequest("Come play this great game!",
                    null,
                    null,
                    null,
                    null,
                    null,
                    null, (Facebook.Unity.IAppRequestResult result) => {
                        // The thank-you message appears only when the request wasn't cancelled and
                        // StringUtils.IsNotValid holds for the error text.
                        if (!result.Cancelled && StringUtils.IsNotValid(result.Error)) {
                            this.ShowMessage(Locales.Instance.Get("PopupBingoInviteFriends.Message"));
                        }

                        // Logged on every response, including cancelled and failed ones.
                        PSLog.L(CommonLogCategories.Facebook)(PSLog.Format("Facebook request response: {0}", result.RawResult));
                    });
            };
        }
    }
}
