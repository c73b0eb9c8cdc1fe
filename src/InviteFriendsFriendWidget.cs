/*
 * Shows one Facebook friend as a selectable entry and keeps the friend's selected flag in step
 * with taps on the checkbox.
 */
using UnityEngine;
using TaldaRio;


public class InviteFriendsFriendWidget : Node
{
    FacebookFriend friend;
    CheckBox checkBoxSelect;
    Avatar avatar;

    protected override void OnAwake()
    {
        base.OnAwake();

        checkBoxSelect = GetComponent<CheckBox>();
        avatar = GetChildAvatar("Avatar");

        // Each tap toggles the model's flag, so the selection stays on the FacebookFriend after
        // the widget is rebuilt.
        checkBoxSelect.OnTouched += delegate (Button CheckBox)
        {
            friend.ToggleSelected();
        };
    }

    /// <summary>
    /// The fields are set in OnAwake, so this must run after it. The checkbox starts from the
    /// friend's stored selected state.
    /// </summary>
    public void Init(FacebookFriend friend, int defaultZ, int pos)
    {
        this.friend = friend;

        avatar.InitImage(friend.urlImage, 1.15f, 1.15f, 0, Vector3.zero, "Game popups", defaultZ + 1, 100, pos);
        GetChildLabel("LabelName").text = friend.name;

        Select(friend.selected);
    }

    public bool IsSelected()
    {
        return checkBoxSelect.IsChecked();
    }

    public void Select(bool select)
    {
        if (select)
        {
            checkBoxSelect.Check();
        }
        else
        {
            checkBoxSelect.Uncheck();
        }
    }
}
