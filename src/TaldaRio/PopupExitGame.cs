namespace TaldaRio
{
    /// <summary>
    /// Confirms leaving the game room; the exit tells the server whether a match was running.
    /// </summary>
    public class PopupExitGame : Popup
    {
        public void Init(bool gameStopped)
        {
            GetChildLabel("LabelText").text = Locales.Instance.Get(gameStopped ? "PopupExitGame.Text" : "PopupExitGame.TextPlaying");

            GetChildButton("ButtonAccept").OnTouched = _ =>
            {
                gameClient.RequestExitRoom(gameStopped);
                Close();
            };
            GetChildButton("ButtonCancel").OnTouched = _ => Close();
        }
    }
}
