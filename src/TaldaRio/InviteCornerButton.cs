/*
 * After the base touch handling, ensures a Facebook login with reminder keys, then opens the
 * invite-friends popup in any scene.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using TaldaRio.MatchListing;

namespace TaldaRio {
  public class InviteCornerButton : CornerMenuButton {
    protected override void NotifyTouched() {
      base.NotifyTouched();
      FacebookController.EnsureLoggedIn(delegate { this.WithAnyScene(s => { s.OpenPopup<PopupInviteFriends>(p => p.Init()); }); },
          "facebook.loginreminder", "PopupSystem.FacebookLoginReminder", false);
    }
  }
}
