using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Confirms leaving the game room; the exit tells the server whether a match was running.
    /// </summary>
    public class PopupExitGame : Popup
    {
        [SerializeField] tk2dTextMesh labelText;
        [SerializeField] Button buttonAccept;
        [SerializeField] Button buttonCancel;

        public void Init(bool gameStopped)
        {
            labelText.text = Locales.Instance.Get(gameStopped ? "PopupExitGame.Text" : "PopupExitGame.TextPlaying");

            buttonAccept.OnTouched = _ =>
            {
                gameClient.RequestExitRoom(gameStopped);
                Close();
            };
            buttonCancel.OnTouched = _ => Close();
        }
    }
}
