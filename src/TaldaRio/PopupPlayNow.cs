using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Quick play: one button per game mode; the chosen mode is requested at once and, with the
    /// remember box checked, kept in "lobby.playnow.remember" so later requests skip this popup.
    /// </summary>
    public class PopupPlayNow : Popup
    {
        public Button ButtonModePrefab;

        [SerializeField] CheckBox remember;
        [SerializeField] GridLayout modes;
        [SerializeField] Button buttonClose;

        public void Init()
        {

            foreach (GameMode mode in gameClient.GameModes)
            {
                GameMode gameMode = mode;
                Button button = InstantiateObject(ButtonModePrefab.gameObject, modes.transform).GetComponent<Button>();
                button.SetLabel(Locales.Instance.Get(gameMode.LocaleKey));
                button.OnTouched = _ =>
                {
                    if (remember.IsChecked())
                    {
                        PlayerPrefs.SetString("lobby.playnow.remember", gameMode.Name);
                    }
                    gameClient.RequestPlayNow(gameMode);
                    Close();
                };
            }
            modes.Layout();

            buttonClose.OnTouched = _ => Close();
        }
    }
}
