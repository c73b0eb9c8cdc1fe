/*
 * A button in game scenes that opens the mini-game popup named by MiniGameUid, one at a time. On
 * awake it shows itself only when the scene has a minislots button. When the server options hide
 * buttons for rookies, it must also not be in a rookie room.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Scripts.Popups;
using UnityEngine;
using Settings = TaldaRio.Settings;

public class IngameMinislotsWidget : Button {

  public string MiniGameUid = "minislots";

  /// <summary>
  /// Set before the popup opens and cleared by the popup's OnClosed, so touches while it is open
  /// are ignored.
  /// </summary>
  protected bool opened;

  protected override void OnAwake() {
    base.OnAwake();
    if (CheckRoomSettings()) {
      Show();
    } else {
      Hide();
    }
  }

  private bool CheckRoomSettings() {
    var scene = (Node.CurrentScene as BaseGameScene);
    var hideMinislots = Settings.DefaultGameServerSettings.Options.RookieHideButtons;

    // Hide in rookie rooms
    if (hideMinislots) {
      var roomVariables = gameClient.GetRoomVariables("r");
      // Missing room variables count as a non-rookie room.
      var isRookieRoom = roomVariables != null && roomVariables.GetBool("rookie");
      return scene != null && scene.HasMinislotsButton && !isRookieRoom;
    }

    return scene != null && scene.HasMinislotsButton;
  }

  protected virtual void OpenMinislots(Button b) {
    if (opened) {
      return;
    }
    opened = true;

    OpenPopup<PopupMiniGame>(delegate (PopupMiniGame popup) {
      popup.Init(MiniGameUid, string.Empty);

      popup.OnClosed += delegate { opened = false; };
    });
  }

  public void Hide() {
    ShowNode(false, SCALE_DOWN_TIME, null, null);
  }

  public void Show() {
    // Removing the handler before adding it keeps a single subscription when Show runs more than
    // once.
    OnTouched -= OpenMinislots;
    OnTouched += OpenMinislots;

    ShowNode(true, SCALE_DOWN_TIME, null, null);
  }

} 
