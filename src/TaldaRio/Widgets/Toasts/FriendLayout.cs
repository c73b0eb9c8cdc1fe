/*
 * Shows a friend's nickname and medium avatar in the toast's friend layout and hides its other
 * layouts. Touching either the avatar or the profile button asks the scene's GameClient for that
 * friend's profile.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Widgets.Toasts
{
    public class FriendLayout : ToastLayout
    {
        private const string FriendLayoutRoot = "LayoutFriend";

        public FriendLayout(WidgetToast toast) : base(toast) { }

        public override void Init()
        {
            Node layoutFriend = toast.transform.Find(FriendLayoutRoot).GetOrAddComponent<Node>();

            OnlyShow(layoutFriend.transform);

            var labelFriendName = layoutFriend.GetChildLabel("LabelFriendName");
            // The avatar object must also carry a Button, which serves as a second way to open the
            // profile.
            var spriteAvatarMedium = layoutFriend.GetChildTransform("SpriteRemoteUserAvatar").GetComponent<AvatarRemoteSprite>();
            var buttonProfile = layoutFriend.GetChildButton("ButtonProfile");

            var data = toast.Data as FriendToastData;

            labelFriendName.text = data.friendNickname;
            spriteAvatarMedium.SetAvatarSprite(data.friendId, AvatarRemoteSprite.AvatarType.MediumAvatar);;

            // Looked up by type in the scene once per Init and captured by both handlers.
            GameClient gameClient = Object.FindObjectOfType<GameClient>();
            
            spriteAvatarMedium.GetComponent<Button>().OnTouched = (_) =>
            {
                gameClient.RequestUserProfile(data.friendId);
            };

            buttonProfile.OnTouched = (_) =>
            {
                gameClient.RequestUserProfile(data.friendId);
            };
        }
    }

}
