/*
 * Toast payload naming a friend by numeric id and nickname; FriendLayout uses the id for the
 * avatar and the profile request.
 */
using UnityEngine;

namespace TaldaRio.Widgets.Toasts
{
    public class FriendToastData : ToastData
    {
        public long friendId;
        public string friendNickname;

        public FriendToastData(long id, string name, float delay = 3f, WidgetToast.OnManualDismissDelegate onManualDismiss = null) : base(delay, onManualDismiss)
        {
            this.friendId = id;
            this.friendNickname = name;
            this.OnManualDismiss = onManualDismiss;
        }
    }
}
