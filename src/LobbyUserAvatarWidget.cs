/*
 * Loads the current player's avatar into the thumbnail with fixed size and position values, one
 * sorting order below the thumbnail's renderer.
 */
using TaldaRio;

public class LobbyUserAvatarWidget : UserAvatarWidget {
  protected override void SetAvatar() {
    AvatarThumb.InitImage(
        GameController.GetInstance().Client.GetPlayerTalsavikId(),
        0.75f, 0.75f, 0, new UnityEngine.Vector3(2.7f, 2.7f, 0),
        "Top",
        AvatarThumb.GetComponent<UnityEngine.Renderer>().sortingOrder - 1,
        null
    );
  }
}
