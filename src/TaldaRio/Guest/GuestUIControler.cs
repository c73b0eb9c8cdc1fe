/*
 * Enforces guest-account limits in the UI and runs the guest and Facebook login flows.
 * RegisterUIHooks subscribes three handlers to the global event manager. Button clicks and chat
 * sends are validated against GuestLoginSettings, and a refused action opens a login reminder.
 * Waking widgets are shown or hidden by the same settings. Reminders and advice go through
 * ShowGuestMessage, which either opens a localized popup at once or first offers the moment to a
 * campaign decision point, falling back to the popup if that isn't processed. Login, Retry and
 * BackToGuest wrap connection retries in the loading popup.
 */
using UnityEngine;
using System.Collections;
using TaldaRio.UI.Events;
using TaldaRio.UI;
using TaldaRio.Events;
using TaldaRio.Guest.Settings;
using TaldaRio.Extensions;

namespace TaldaRio.Guest
{
    public static class GuestUIControler
    {
        public const string GUEST_TITLE = "GuestLogin.DialogTitle";
        /// <summary>
        /// Filled by GetLocalKey with the text StringUtils.ToSafeString gives for a GuestUIMessages
        /// value, so renaming an enum member changes the localization key that is looked up.
        /// </summary>
        public const string LOCAL_KEY_TPL = "GuestLogin.{0}";
        public const string BUTTON_LOCAL_KEY_TPL = "GuestLogin.Buttons.{0}";
        /// <summary>
        /// Key under which the blocked action's path is stored in the clientData table handed to
        /// the GUEST_FORBIDDEN_ACTION decision point.
        /// </summary>
        public const string CLIENT_DATA_PATH_KEY = "path";
        public const string CLIENT_DATA_PATH_CHAT = "chatmessage";

        public enum GuestUIMessages { LoginReminder, ChatReminder, BenefitReminder, FacebookMergeAdvice, FacebookUserExists };
        public enum GuestUIButtons { ProceedWithGuest, ProceedWithFacebook };

        /// <summary>
        /// Cached so that UnRegisterUIHooks passes RemoveListener the same delegate instances that
        /// RegisterUIHooks added, rather than new lambdas.
        /// </summary>
        private static EventDelegate<ButtonClickValidateEvent> ButtonValidationDelegate;
        private static EventDelegate<ChatSendValidateEvent> ChatSendValidationDelegate;
        private static EventDelegate<OnWidgetAwakeEvent> OnWidgetAwakeDelegate;

        public static void RegisterUIHooks()
        {
            if (ButtonValidationDelegate == null)
            {
                ButtonValidationDelegate = (ButtonClickValidateEvent e) => ButtonClickValidator(e);
            }
            PersistentEventManager<GlobalEventManager>.AddListener(ButtonValidationDelegate);

            if (ChatSendValidationDelegate == null)
            {
                ChatSendValidationDelegate =  (ChatSendValidateEvent e) => ChatSendValidator(e);
            }
            PersistentEventManager<GlobalEventManager>.AddListener(ChatSendValidationDelegate);

            if (OnWidgetAwakeDelegate == null)
            {
                OnWidgetAwakeDelegate = (OnWidgetAwakeEvent e) => OnWidgetAwake(e);
            }
            PersistentEventManager<GlobalEventManager>.AddListener(OnWidgetAwakeDelegate);
        }

        /// <summary>
        /// Creates any delegate that is still null before removing it, so RemoveListener never
        /// receives null even if hooks were never registered.
        /// </summary>
        public static void UnRegisterUIHooks()
        {
            if (ButtonValidationDelegate == null)
            {
                ButtonValidationDelegate = (ButtonClickValidateEvent e) => ButtonClickValidator(e);
            }
            PersistentEventManager<GlobalEventManager>.RemoveListener(ButtonValidationDelegate);

            if (ChatSendValidationDelegate == null)
            {
                ChatSendValidationDelegate = (ChatSendValidateEvent e) => ChatSendValidator(e);
            }
            PersistentEventManager<GlobalEventManager>.RemoveListener(ChatSendValidationDelegate);

            if (OnWidgetAwakeDelegate == null)
            {
                OnWidgetAwakeDelegate = (OnWidgetAwakeEvent e) => OnWidgetAwake(e);
            }
            PersistentEventManager<GlobalEventManager>.RemoveListener(OnWidgetAwakeDelegate);
        }

        /// <summary>
        /// The click is validated with the permission result before any popup opens.
        /// ShowLoginReminder only shows something for guests, so a refused click by a non-guest is
        /// blocked silently.
        /// </summary>
        private static void ButtonClickValidator(ButtonClickValidateEvent e)
        {
            bool value = GuestLoginSettings.IsButtonPermitted(e.Widget);
            e.Validate(value);
            if (!value)
            {
                ShowLoginReminder(e.Widget.Path);
            }
        }

        private static void ChatSendValidator(ChatSendValidateEvent e)
        {
            bool value = GuestLoginSettings.IsChatAvailable;
            e.Validate(value);
            if (!value)
            {
                ShowLoginReminder(CLIENT_DATA_PATH_CHAT, GuestUIMessages.ChatReminder);
            }
        }

        private static string GetLocalKey(GuestUIMessages message)
        {
            return LOCAL_KEY_TPL.Fmt(StringUtils.ToSafeString(message));
        }

        private static string GetButtonLocalKey(GuestUIButtons button)
        {
            return BUTTON_LOCAL_KEY_TPL.Fmt(StringUtils.ToSafeString(button));
        }

        /// <summary>
        /// Opens the popup through WithAnyScene. Only the accept flag reaches onAccept, and the
        /// popup's second callback argument is dropped. cancelable controls only the close button.
        /// </summary>
        private static void ShowDefaultGuestMessage(GuestUIMessages message, System.Action<bool> onAccept = null, bool cancelable = true)
        {
            GameController.Instance.WithAnyScene(scene =>
            {
                scene.OpenPopup<PopupSystem>(p =>
                {
                    p.Init(Locales.Instance.Get(GetLocalKey(message)),
                        PopupSystem.CustomType.GuestLoginAdvice,
                        Locales.Instance.Get(GUEST_TITLE),
                        false,
                        (accept, remember) => { onAccept.SafeInvoke(accept); },
                        true,
                        null,
                        false,
                        /*close button*/ cancelable);
                });
            });
        }

        /// <summary>
        /// Returns true when the player is a guest and the message flow has started, and false,
        /// showing nothing, otherwise. Accepting starts Facebook account matching. The path is
        /// forwarded as client data for the decision point.
        /// </summary>
        public static bool ShowLoginReminder(string path, GuestUIMessages message = GuestUIMessages.LoginReminder)
        {
            if (GameClient.Instance.IsGuest())
            {
                ShowGuestMessage(message, accept =>
                {
                    if (accept)
                    {
                        GameController.Instance.Connection.MatchFacebookAccount();
                    }
                },
                true,
                new Hashtable()
                {
                    { CLIENT_DATA_PATH_KEY, path }
                });
                return true;
            }
            return false;
        }

        private static void ShowGuestMessage(GuestUIMessages message, System.Action<bool> onAccept = null, bool cancelable = true, Hashtable clientData = null)
        {
            // Hides the loading popup first so the prompt or error that follows is not covered by
            // it.
            Traveler.Instance.HideLoadingPopup();
            if (message == GuestUIMessages.FacebookMergeAdvice)
            {
                ShowDefaultGuestMessage(message, onAccept, cancelable);
            }
            else if (message == GuestUIMessages.FacebookUserExists)
            {
                // Input stays blocked until the decision point calls back. It is unblocked before
                // the fallback popup so that the popup can be used.
                Scene.BlockInputStatic();
                CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.GUEST_CANT_MERGE, null, /*callback*/ (processed) =>
                {
                    Scene.UnblockInputStatic();
                    if (!processed)
                    {
                        ShowDefaultGuestMessage(GuestUIMessages.FacebookUserExists, onAccept, cancelable);
                    }
                });
            }
            else
            {
                // Any other message in a game scene only shows a fixed error message: no decision
                // point runs and onAccept is never called.
                var currentScene = GameController.GetCurrentScene();
                if (currentScene.IsGame)
                {
                    currentScene.ShowErrorMessage("GuestLogin.ActionForbiddenMergeNotInGame", PopupError.FeedbackType.Error);
                }
                else
                {
                    Scene.BlockInputStatic();
                    CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.GUEST_FORBIDDEN_ACTION, clientData, (processed) =>
                    {
                        Scene.UnblockInputStatic();
                        if (!processed)
                        {
                            ShowDefaultGuestMessage(message, onAccept, cancelable);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs on every widget awake, so a widget's visibility follows the settings at the moment
        /// it wakes.
        /// </summary>
        private static void OnWidgetAwake(OnWidgetAwakeEvent e)
        {
            e.Widget.SetActive(GuestLoginSettings.IsWidgetEnabled(e.Widget));
        }

        /// <summary>
        /// Not cancelable, and the callback ignores the accept flag: either answer clears
        /// ShouldAskForMerge, saves the guest info and then runs onAccept.
        /// </summary>
        public static void ShowMergeAdvice(System.Action onAccept)
        {
			ShowGuestMessage(GuestUIMessages.FacebookMergeAdvice,
                (accept) =>
                {
                    // The guest info is written as a fixed placeholder rather than its contents.
                    PSLog.E(CommonLogCategories.RESTClient, true)(PSLog.Format("ShowMergeAdvice --- CurrentGuestInfo: '{0}'", "<hidden>"));

                    TalsavikConnection.CurrentGuestInfo.ShouldAskForMerge = false;
                    TalsavikConnection.CurrentGuestInfo.Save();
                    onAccept.SafeInvoke();
                },
                false);
        }

        public static void ShowFacebookUserExistsAdvice(System.Action<bool> onAccept)
        {
            ShowGuestMessage(GuestUIMessages.FacebookUserExists, (accept) => onAccept.SafeInvoke(accept), true);
        }

        /// <summary>
        /// The guest confirmation popup appears only for the Guest provider when
        /// ShowInitialLoginConfirmation is on and auto-login with guest is off. Every other case
        /// goes straight to Retry.
        /// </summary>
        public static void Login(TalsavikConnection.LoginType provider, System.Action<bool> Callback = null)
        {
            if (provider == TalsavikConnection.LoginType.Guest && GuestLoginSettings.ShowInitialLoginConfirmation && !GuestLoginSettings.IsAutoLoginWithGuest())
            {
                GameClient.Instance.OpenPopupLoginGuestAdvice(Callback);
            }
            else
            {
                Retry(provider, Callback);
            }
        }

        /// <summary>
        /// The connection retry starts inside the loading popup's callback. Callback runs before
        /// the popup is hidden on failure. On success the popup is left open.
        /// </summary>
        public static void Retry(TalsavikConnection.LoginType provider, System.Action<bool> Callback = null)
        {
            Traveler.Instance.ShowLoadingPopup(() =>
            {
                GameController.Instance.Connection.Retry(provider, (success) =>
                {
                    Callback.SafeInvoke(success);
                    if (!success)
                    {
                        Traveler.Instance.HideLoadingPopup();
                    }
                });
            });
        }

        /// <summary>
        /// Disconnects first and logs in as a guest only if the disconnect succeeded. Both failure
        /// paths set the same frontend error, and every path ends with Scene.BackToLogin.
        /// </summary>
        public static void BackToGuest()
        {
            GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.None, (success) =>
            {
                if (success)
                {
                    Retry(TalsavikConnection.LoginType.Guest, (successGuest) =>
                    {
                        if (!successGuest)
                        {
                            GameController.Instance.WithAnyScene(s => s.SetFrontendError(Locales.Instance.Get("PSLoginError.error3"), -1, false, false));
                        }
                        Scene.BackToLogin();
                    });
                }
                else
                {
                    GameController.Instance.WithAnyScene(s => s.SetFrontendError(Locales.Instance.Get("PSLoginError.error3"), -1, false, false));
                    Scene.BackToLogin();
                }
            });
        }
    }
}
