/*
 * Advises a guest about logging in, offers Facebook or guest login through GuestUIControler.Retry
 * and passes the result to the callback given to Init.
 */
using TaldaRio.Extensions;
using TaldaRio.Events;
using TaldaRio.Guest;
using UnityEngine;

namespace TaldaRio.Popups.Guest
{
    public class PopupLoginGuestAdvice : Popup
    {
        public tk2dTextMesh LabelFbReward;

        private System.Action<bool> onLogin;

        protected override void OnAwake()
        {
            base.OnAwake();

            gameObject.SetSortingLayerRecursively("UI");

            Closable = true;

            GetChildButton("ButtonFbLogin").Map(b => b.OnTouched = _ => Login(TalsavikConnection.LoginType.Facebook));
            GetChildButton("ButtonGuestLogin").Map(b => b.OnTouched = _ => Login(TalsavikConnection.LoginType.Guest));

            // The popup closes on the next frontend error; the listener is registered to fire
            // once.
            PersistentEventManager<GlobalEventManager>.AddListenerOnce<FrontendErrorEvent>(OnFrontendError);
        }

        /// <summary>
        /// A null callback leaves in place any callback set earlier.
        /// </summary>
        public void Init(System.Action<bool> Callback = null)
        {
            if(Callback != null)
            {
                onLogin = Callback;
            }
        }

        private void OnFrontendError(FrontendErrorEvent e)
        {
            Close();
        }

        private void Login(TalsavikConnection.LoginType provider)
        {
            GuestUIControler.Retry(provider, (success) =>
            {
                onLogin.SafeInvoke(success);
            });
        }
    }
}
