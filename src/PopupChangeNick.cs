using TaldaRio;
using UnityEngine;

/// <summary>
/// Lets the player pick a new nickname; uses is how many changes the item allows (-1 when the
/// change is open to everyone).
/// </summary>
public class PopupChangeNick : Popup
{
    [SerializeField] TextField nickField;
    [SerializeField] tk2dTextMesh labelUses;
    [SerializeField] Button buttonAccept;
    [SerializeField] Button buttonClose;

    public void Init(int uses)
    {
        nickField.SetText(gameClient.Player.UserVariables.NickName);

        labelUses.gameObject.SetActive(uses >= 0);
        labelUses.text = uses.ToString();

        buttonAccept.OnTouched = _ =>
        {
            string nick = nickField.GetText().Trim();
            if (nick.Length > 0)
            {
                gameClient.RequestChangeNickName(nick);
                Close();
            }
        };
        buttonClose.OnTouched = _ => Close();
    }
}
