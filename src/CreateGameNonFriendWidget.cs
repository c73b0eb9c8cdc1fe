/*
 * Shows a player who is not a friend as a checked, locked entry with avatar and nickname; Init
 * looks up its own children and must be called before anything else.
 */
using UnityEngine;
using TaldaRio;

public class CreateGameNonFriendWidget : Node
{
    CheckBox joinCheckBox;
    Avatar avatar;
    tk2dTextMesh nicknameLabel;

	public void Init(long talsavikId, string nickname, int widgetZ)
    {
        joinCheckBox = GetChildCheckBox("CheckBoxJoin");
        avatar = GetChildAvatar("ImageAvatar");
        nicknameLabel = GetChildLabel("LabelNickname");

        avatar.InitImage(talsavikId, .4f, .4f, 0, Vector3.zero, "Game popups", widgetZ + 2);
        joinCheckBox.Check();
        joinCheckBox.HasInput = false;
        nicknameLabel.text = nickname;
	}
}
