/*
 * Saves an email or phone login value and asks the connection to retry with AccountKit login. A
 * phone value is first prefixed with the user's country code, which is fetched asynchronously. The
 * scene captured at construction shows a loading popup throughout and closes it once Retry has
 * been called or the country lookup fails.
 */
using UnityEngine;
using TaldaRio.Connection;

namespace TaldaRio
{
    public class LoginWithAccountKit
    {
        private string authData;
        private bool isPhone;
        private Scene scene;

        public LoginWithAccountKit(string authData, bool isPhone)
        {
            this.authData = authData;
            this.isPhone = isPhone;
            // The scene is captured once here, and Execute does nothing if there was none.
            this.scene = GameController.GetCurrentScene();
        }

        public void Execute()
        {
            if (this.scene == null) return;

            this.scene.ShowLoading("PopupLoading.connecting", "PopupLoginLoading");

            if (isPhone)
            {
                PhoneUtils.GetUsersCountryCode((error, countryCode) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        // On failure the loading popup is closed and the login is not retried.
                        this.scene.CloseLoading("PopupLoginLoading");
                        this.scene.ShowErrorMessage("PopupLoading.connecting", PopupError.FeedbackType.Error);
                        return;
                    }
                    // For example, country code 34 and value 600111222 give 34-600111222.
                    this.authData = string.Format("{0}-{1}", countryCode, this.authData);
                    LoginPlayer();
                });
            }
            else
            {
                LoginPlayer();
            }
        }

        private void LoginPlayer()
        {
            // The saved value and the phone flag are written before Retry is invoked.
            PlayerPrefs.SetString("savedEmailOrPhone", this.authData);
            PlayerPrefs.SetInt("savedIsPhone", this.isPhone ? 1 : 0);

			GameController.Instance.Connection.Retry( TalsavikConnection.LoginType.AccountKit );

            // The popup closes as soon as Retry returns, not when the login finishes.
            this.scene.CloseLoading("PopupLoginLoading");
        }
    }
}
