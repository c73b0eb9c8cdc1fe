/*
 * Shows the local player's nickname and avatar image, polling each frame once a room has been
 * joined. Both are refreshed only when the nickname differs from the last one displayed; SetAvatar
 * is virtual so subclasses can change how the image is loaded.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;


/// <summary>
/// Show the main info of the user: avatar, name
/// </summary>
public class UserAvatarWidget : WidgetContainer
{
    protected Avatar AvatarThumb;
    protected tk2dTextMesh AvatarName;

    /// <summary>
    /// Starts empty, so the first poll with a non-empty nickname fills the label and loads the
    /// avatar.
    /// </summary>
    protected string prevName = string.Empty;

    protected override void OnStart()
    {
        base.OnStart();

        AvatarThumb = GetAvatar("ImagePlayerAvatar");
        AvatarName = GetLabel("LabelPlayerName");
    }


    protected override void OnUpdate()
    {
        if (gameClient.GetLastJoinedRoom() == null)
            return;

        bool nameChange = prevName != gameClient.Player.UserVariables.NickName;

        if (nameChange)
        {
            if (AvatarName)
            {
                AvatarName.text = gameClient.Player.UserVariables.NickName;
            }

            if (AvatarThumb)
            {
                SetAvatar();
            }

            prevName = gameClient.Player.UserVariables.NickName;
        }
    }

    protected virtual void SetAvatar()
    {
        float x;
        var bounds = AvatarThumb.GetComponent<Renderer>().bounds;
        x = bounds.size.x;
        float y = AvatarThumb.GetComponent<Renderer>().bounds.size.y;

        // The offset is 5% of the avatar renderer's width and 5.5% of its height, and the image
        // draws one sorting order below that renderer.
        AvatarThumb.InitImage(GameController.GetInstance().Client.GetPlayerTalsavikId(),
            0.56f,
            0.56f,
            0, new Vector3(x * 0.050f, y * 0.055f, 0),
            "UI",
            AvatarThumb.GetComponent<Renderer>().sortingOrder - 1
        );
    }
}
