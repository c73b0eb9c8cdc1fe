/*
 * Opens the minislots popup for the current bingo room; opened blocks a second popup until the
 * first one closes.
 */
using TaldaRio;
using TaldaRio.Scripts.Popups;

public class IngameBingoMinislotsWidget : IngameMinislotsWidget {

  protected override void OpenMinislots(Button b) {

    if (opened) return;
    opened = true;
    BingoGameClient client = gameClient as BingoGameClient;
    this.OpenPopup<PopupMiniGame>(popup => {
      popup.Init("minislots_v2", client.GetRoomName());
      popup.OnClosed += _ => opened = false;
    });
  }
}
