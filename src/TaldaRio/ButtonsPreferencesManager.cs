/*
 * Turns the raw preferences hash from ButtonsPreferencesApiRequests into a ButtonsConfiguration
 * and hands it to the caller. On failure the error text is passed to the caller's callback and
 * also logged under the HTTP log category. The method is static, so it can be called without the
 * singleton instance.
 */
using System;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class ButtonsPreferencesManager : SingletonDefault<ButtonsPreferencesManager>
    {
        public ButtonsPreferencesManager()
        {
        }

        public static void GetButtonsConfiguration (Action<ButtonsConfiguration> onSuccess, Action<string> onError)
        {
            ButtonsPreferencesApiRequests.GetPreferences( 
                preferences =>
                    {
                        var buttonsConfiguration = SFSObjectWrapper<ButtonsConfiguration>.CreateOrNull (preferences);
                        // SafeInvoke is used for both callbacks, so the caller may pass them as
                        // null.
                        onSuccess.SafeInvoke(buttonsConfiguration);
                    },
                e =>
                    {
                        // The caller is notified before the error is logged.
                        onError.SafeInvoke(e);
                        PSLog.E(CommonLogCategories.HTTP, true)(PSLog.Format("Error receiving ButtonsConfiguration: {0}", e));
                    });
        }
    }
}
