using TaldaRio.Extensions;
using TaldaRio.Guest;
using TaldaRio.Popups;

namespace TaldaRio
{
    /// <summary>
    /// The scene the Entry scene travels to when there is no auto-login: once shown it offers the
    /// login choices (PopupLoginSelector: Facebook, guest, mail or phone) and any error kept for it, its buttons open them
    /// again or the mail login and sign-up popups, and Login connects with the chosen provider.
    /// </summary>
    public class LoginScene : Scene
    {
        public override SceneType GetSceneType()
        {
            return SceneType.Login;
        }

        protected override void OnStart()
        {
            base.OnStart();

            GetChildButton("ButtonLoginSelector").Map(b => b.OnTouched = _ => OpenPopupUnique<PopupLoginSelector>());
            GetChildButton("ButtonLogin").Map(b => b.OnTouched = _ => OpenPopupUnique<PopupLogin>());
            GetChildButton("ButtonSignUp").Map(b => b.OnTouched = _ => OpenPopupUnique<PopupSignUp>());
        }

        public override void TravelTransitionFinished()
        {
            base.TravelTransitionFinished();
            OpenPopupUnique<PopupLoginSelector>();
            // An error kept for the way back to login (ConnectionUI) is shown over the choices.
            CheckForFrontendError();
        }

        public void Login(TalsavikConnection.LoginType provider)
        {
            GuestUIControler.Login(provider);
        }

        // Once logged in, the server puts the player in the lobby (or back in a game room).
        protected override void OnLobbyJoin()
        {
            base.OnLobbyJoin();
            GoToLobby();
        }

        protected override void OnRoomJoin()
        {
            base.OnRoomJoin();
            GoToGame();
        }
    }
}
