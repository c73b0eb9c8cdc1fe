/*
 * Shows a user's avatar in a circle. It loads the remote avatar for the given user id and hides
 * the default image once the load succeeds. With UseLocalPlayerAvatar set, OnStart does this for
 * the local player.
 */
using TaldaRio;
using UnityEngine;

public class WidgetUserCircleAvatar : Node
{
    #region Editor vars

    public bool UseLocalPlayerAvatar;

    #endregion

    #region Protected methods

    protected override void OnStart()
    {
        base.OnStart();

        if (UseLocalPlayerAvatar)
        {
            Init(gameClient.GetPlayerTalsavikId());
        }
    }
    
    #endregion
    
    #region Public methods

    public void Init(long userId)
    {
        GameObject userAvatar = GetChildGameObject("SpriteRemoteUserAvatar");
        if (userAvatar) {
            AvatarRemoteSprite userAvatarRemoteSprite = userAvatar.GetComponent<AvatarRemoteSprite>();
            // Without an avatar component, nothing is loaded and the default image remains.
            if (userAvatarRemoteSprite != null) {
                userAvatarRemoteSprite.SetAvatarSprite(userId, AvatarRemoteSprite.AvatarType.MediumAvatar, success =>
                {
                    // On failure, the default avatar stays visible.
                    if (success)
                    {
                        GameObject defaultUserAvatar = GetChildGameObject("DefaultUserAvatar");
                        if (defaultUserAvatar) {
                            defaultUserAvatar.SetActive(false);
                        }
                    }
                });
            }
        }
    }
    #endregion
	
}
