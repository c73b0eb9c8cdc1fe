namespace TaldaRio
{
    /// <summary>
    /// Ways to get free coins: inviting Facebook friends, or the coin store.
    /// </summary>
    public class PopupFreeCoins : Popup
    {
        protected override void OnAwake()
        {
            base.OnAwake();

            GetChildButton("ButtonClose").OnTouched = _ => Close();
            GetChildButton("ButtonInvite").OnTouched = _ =>
            {
                Close();
                FacebookSDK.FacebookController.EnsureLoggedIn(() => CurrentScene.OpenPopup<PopupInviteFriends>(p => p.Init()), "facebook.loginreminder", "PopupSystem.FacebookLoginReminder", false);
            };
            GetChildButton("ButtonStore").OnTouched = _ =>
            {
                Close();
                gameClient.RequestCurrencyPacks(CurrencyType.Coins);
            };
        }
    }
}
