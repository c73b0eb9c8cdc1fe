/*
 * Fills a welcome card with a friend's level, name and medium avatar, taken either from a Friend
 * object or from a raw level, nick and id. The child labels and the avatar are looked up on awake,
 * so Init must come after awake.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class WelcomeFriendWidget : Node
{
    tk2dTextMesh labelLevel;
    tk2dTextMesh labelName;
    AvatarRemoteSprite avatar;

    protected override void OnAwake()
    {
        base.OnAwake();
        labelLevel = GetChildLabel("LabelLevel");
        labelName = GetChildLabel("LabelName");
        avatar = GetChildSprite("Avatar").GetComponent<AvatarRemoteSprite>();
    }


#region init using Friend
    public void Init(Friend friend = null)
    {
        if (friend != null)
        {
            // Level 0 leaves the label empty and hides the star. A null friend leaves the card
            // unchanged.
            labelLevel.text = (friend.Level == 0) ? string.Empty : friend.Level.ToString();
            GetChildSprite("SpriteStar").SetVisible(friend.Level > 0);
            labelName.text = friend.GetDisplayName();

            if (avatar != null)
            {
                avatar.SetAvatarSprite(friend.TalsavikId, AvatarRemoteSprite.AvatarType.MediumAvatar, null);
            }
        }
    }
#endregion

#region init using id/nick

    public void Init(int level, string nick, long id)
    {
        // Unlike the Friend overload, level 0 shows "0" here and the star's visibility is not
        // touched.
        labelLevel.text = level.ToString();
        labelName.text = nick;

        if (avatar != null)
        {
            // Whether the load succeeded or not, the callback halves the remote renderer's scale
            // and moves it to (5, -5).
            avatar.SetAvatarSprite(id, AvatarRemoteSprite.AvatarType.MediumAvatar, delegate (bool success) {
                if (avatar.RemoteRenderer)
                {
                    avatar.RemoteRenderer.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                    avatar.RemoteRenderer.transform.localPosition = new Vector3(5f, -5f, 0f);
                }
            });
        }
    }
#endregion

}
