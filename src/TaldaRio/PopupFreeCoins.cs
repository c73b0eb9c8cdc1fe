/*
 * Wires the three buttons once on awake; each closes the popup before its action, either a
 * Facebook login check that leads to inviting friends or a request for coin packs.
 */
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Ways to get free coins: inviting Facebook friends, or the coin store.
    /// </summary>
    public class PopupFreeCoins : Popup
    {
        [SerializeField] Button buttonClose;
        [SerializeField] Button buttonInvite;
        [SerializeField] Button buttonStore;

        protected override void OnAwake()
        {
            base.OnAwake();

            buttonClose.OnTouched = _ => Close();
            buttonInvite.OnTouched = _ =>
            {
                Close();
                // EnsureLoggedIn gets the invite popup as its callback, opened on whichever scene
                // is current at that time.
                FacebookSDK.FacebookController.EnsureLoggedIn(() => CurrentScene.OpenPopup<PopupInviteFriends>(p => p.Init()), "facebook.loginreminder", "PopupSystem.FacebookLoginReminder", false);
            };
            buttonStore.OnTouched = _ =>
            {
                Close();
                gameClient.RequestCurrencyPacks(CurrencyType.Coins);
            };
        }
    }
}
