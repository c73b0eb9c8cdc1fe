using TaldaRio;

/// <summary>
/// Lets the player pick a new nickname; uses is how many changes the item allows (-1 when the
/// change is open to everyone).
/// </summary>
public class PopupChangeNick : Popup
{
    public void Init(int uses)
    {
        TextField nickField = GetChildWidget<TextField>("TextFieldNick");
        nickField.SetText(gameClient.Player.UserVariables.NickName);

        tk2dTextMesh labelUses = GetChildLabel("LabelUses");
        labelUses.gameObject.SetActive(uses >= 0);
        labelUses.text = uses.ToString();

        GetChildButton("ButtonAccept").OnTouched = _ =>
        {
            string nick = nickField.GetText().Trim();
            if (nick.Length > 0)
            {
                gameClient.RequestChangeNickName(nick);
                Close();
            }
        };
        GetChildButton("ButtonClose").OnTouched = _ => Close();
    }
}
