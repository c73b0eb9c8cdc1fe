/*
 * Shows one friend in the create-game popup and picks the action that fits their state: a join
 * checkbox, a change-room button or an invite button. Init stores the friend, subscribes to the
 * player's friends-updated event and draws the widget. On that event the friend is found again by
 * TalsavikId and the widget is redrawn. Taps call either a host migration or an invitation, and
 * OnDie removes the subscription.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class CreateGameFriendWidget : Node
{
    Friend friend;
    CheckBox joinCheckBox;
    Button buttonAction;
    tk2dTextMesh labelAction;
    int widgetZ;

    protected override void OnAwake()
    {
        base.OnAwake();

        joinCheckBox = GetChildCheckBox("CheckBoxJoin");
        buttonAction = GetChildButton("ButtonAction");
        labelAction = GetChildLabel("LabelAction");
    }

    public void Init(Friend friend, int _widgetZ, bool shouldCheckInviteBox = false)
    {
        // Removing the handler before adding it keeps a second Init call from subscribing twice,
        // which would redraw twice per update.
        gameClient.Player.OnFriendsUpdated -= OnFriendsUpdated;
        gameClient.Player.OnFriendsUpdated += OnFriendsUpdated;

        this.friend = friend;
        widgetZ = _widgetZ;
        UpdateWidget(shouldCheckInviteBox);
    }

    protected override void OnDie()
    {
        base.OnDie();
        gameClient.Player.OnFriendsUpdated -= OnFriendsUpdated;
    }

    /// <summary>
    /// Online friends in a room get the checkbox; online friends with no room get an orange
    /// change-room button; offline friends get a blue invite button.
    /// </summary>
    void UpdateWidget(bool shouldCheckInviteBox = false)
    {
        GetChildSprite("ImageOnline").SetSprite(friend.Online == true ? "create_game-connected" : "create_game-disconnected");

        GetChildAvatar("ImageAvatar").InitImage(friend.TalsavikId, .4f, .4f, 0, Vector3.zero, "Game popups", widgetZ + 2);
        GetChildLabel("LabelNickname").text = friend.GetDisplayName();
        CustomShader buttonActionShader = buttonAction.GetComponent<CustomShader>();
        
        if (friend.Online)
        {
            if (friend.Room != null)
            {
                joinCheckBox.SetActive(true);
                buttonAction.SetActive(false);
                // A pre-checked box also has its input turned off, so the player cannot untick
                // that friend.
                if (shouldCheckInviteBox == true)
                {
                    joinCheckBox.Check();
                    joinCheckBox.HasInput = false;
                }
            }
            else
            {
                joinCheckBox.SetActive(false);
                buttonAction.SetActive(true);
                labelAction.text = Locales.Instance.Get("PopupCreateGame.changeRoom");

                ShaderPreset changeRoomPreset = ShaderPreset.LoadOrNull("Buttons/SimpleButtonRoundOrange");
                // If the preset fails to load, the button keeps whatever shader preset it already
                // had.
                if (changeRoomPreset != null)
                    buttonActionShader.SetPreset(changeRoomPreset);
                // OnTouched is assigned rather than added to, so each redraw replaces the old
                // handler instead of stacking a second one.
                buttonAction.OnTouched = delegate (Button _)
                {
                    RequestRoomChange();
                };
            }
        }
        else
        {
            joinCheckBox.SetActive(false);
            buttonAction.SetActive(true);
            labelAction.text = Locales.Instance.Get("PopupCreateGame.invite");

            ShaderPreset changeRoomPreset = ShaderPreset.LoadOrNull("Buttons/SimpleButtonRoundBlue");
            if (changeRoomPreset != null)
                buttonActionShader.SetPreset(changeRoomPreset);

            buttonAction.OnTouched = delegate (Button _)
            {
                RequestInvite();
            };
        }
    }

    public bool IsSelected()
    {
        return joinCheckBox.IsChecked();
    }

    public string GetNickname()
    {
        return friend.Nickname;
    }
    
    private void OnFriendsUpdated()
    {
        // The handler unsubscribes itself and nothing here adds it back, so only the first friends
        // update after Init is applied.
        gameClient.Player.OnFriendsUpdated -= OnFriendsUpdated;

        // Friends are matched by TalsavikId; if none matches, the old Friend object is kept and
        // redrawn.
        for (int i = 0; i < gameClient.Player.Friends.Count; i++)
        {
            Friend updatedFriend = gameClient.Player.Friends[i];
            if (updatedFriend.TalsavikId == friend.TalsavikId)
            {
                friend = updatedFriend;
                break;
            }
        }

        // Called with no argument, so a redraw never checks or locks the box again.
        UpdateWidget();
    }

    void RequestInvite()
    {
        // The friend's PlatformId is the only recipient, and the result passed to the callback is
        // ignored.
        PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.GetInstance().FBController.SendInvitation(Locales.Instance.Get("Facebook.Invitation"), new string[] { friend.PlatformId.ToString() },
            delegate(bool res){
            });
    }

    void RequestRoomChange()
    {
        // Online is checked again here because the stored friend can be replaced by
        // OnFriendsUpdated after the button was set up.
        if (friend != null && friend.Online == true)
        {
            // The friend's Server value is looked up among the known hosts; a friend on the
            // player's current host gets a neutral message instead of a migration.
            HostItem host = gameClient.FindHostWithId(friend.Server);
            if (host != null)
            {
                if (!host.IsCurrentHost())
                {
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.MigrateHost(host, null);
                }
                else
                {
                    ShowErrorMessage("RankingPlayerWidget.AlreadyInSameRoom", PopupError.FeedbackType.Neutral);
                }
            }
            else
            {
                ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error);
            }
        }
        else
        {
            ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error);
        }
    }
}
