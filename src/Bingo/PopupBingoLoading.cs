/*
 * Loading popup that sets its optional message label to a tip once, right after the base awake.
 */
using TaldaRio;

namespace Bingo {
    public class PopupBingoLoading : PopupLoading {
        protected override void OnAwake() {
            base.OnAwake();
            this.SetTip();
        }

        private void SetTip() {
            // In the lobby scene the game tip is used; in any other scene the lobby tip is used.
            if (GameController.Instance.CurrentScene.IsLobby) {
                this.labelOptionalMessage.text = BingoTipsManager.Instance.GetGameTip();
            } else {
                this.labelOptionalMessage.text = BingoTipsManager.Instance.GetLobbyTip();
            }
        }
    }
}
