/*
 * One seat box in a waiting room, showing either a player's details or a waiting placeholder. A
 * TalsavikId of 0 marks an empty seat. OnAwake caches the children, hides the select checkbox and
 * resets to an empty user before setting hasAwoken. Any SetPlayerData call made before that point
 * only stores the user and changes no labels. The select checkbox is shown only to the room owner,
 * and touching it asks the server for this player as a partner.
 */
using TaldaRio;
using TaldaRio.Extensions;

using UnityEngine;

public class WaitingUsersPlayerBoxWidget : TaldaRio.Node
{
  private UserVariables user;

  /// <summary>
  /// Gates every label update in SetPlayerData, so data can be stored before the child objects are
  /// cached.
  /// </summary>
  private bool hasAwoken;

  private TaldaRio.CheckBox checkBoxSelect;

  private GameObject playerInfo;

  private GameObject waitingPlayer;

  protected override void OnAwake()
  {
    base.OnAwake();
    this.playerInfo = this.GetChildGameObject("PlayerInfo");
    this.waitingPlayer = this.GetChildGameObject("WaitingPlayer");
    this.checkBoxSelect = this.GetChildCheckBox("CheckboxSelect");
    this.ShowSelect(false);
    this.user = new UserVariables(0);
    this.SetEmptyUser();
    // Set last, so the SetEmptyUser call above resets the stored user without touching any labels.
    this.hasAwoken = true;
  }
  protected override void OnStart()
  {
    base.OnStart();
    this.SetHost(false);
    // The callback is attached in OnStart, after OnAwake has cached checkBoxSelect.
    this.checkBoxSelect.OnTouched = delegate (TaldaRio.Button _)
    {
      this.RequestPartner();
    };
  }
  public void Init(int defaultZ)
  {
    this.defaultZ = defaultZ;
  }
  public void SetEmptyUser()
  {
    this.user.EmptyUser(0);
    this.SetPlayerData(this.user);
  }
  public void SetPlayerData(UserVariables user)
  {
    this.user = user;
    if (this.hasAwoken)
    {
      tk2dTextMesh labelLevel = this.GetChildLabel("LabelLevel");
      long level = user.Level;
      labelLevel.text = level.ToString();
      tk2dTextMesh labelNickname = this.GetChildLabel("LabelNickname");
      // In a room whose "rookie" variable is true, the real nickname is replaced by a localized
      // key, either "Parchis.PlayerBox.localPlayer" or "Parchis.PlayerBox.rival".
      if (this.gameClient.GetRoomVariables("r").GetBool("rookie", false))
      {
        labelNickname.text =TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.Instance.Get(TaldaRio.Extensions.MiscExt.Fmt("Parchis.PlayerBox.{0}", new object[]
          {
(!user.IsLocalPlayer) ? "rival" : "localPlayer"
          }), new object[0]);
      }
      else
      {
        labelNickname.text = this.gameClient.GetNickname(user.PlayerId);
      }
      // Uses integer division, so 7 won out of 9 played gives 700 / 9 = 77, shown as "77%". Zero
      // games played shows "0%" without dividing.
      this.GetChildLabel("LabelWinValue").text = ((user.GamesPlayed != 0) ? (user.GamesWon * 100 / user.GamesPlayed).ToString() : "0") + "%";
      this.GetChildLabel("LabelAchievementsValue").text = user.AchievementsWon.ToString() + "/" + user.AchievementsTotal.ToString();
      this.SetAvatar(user.TalsavikId);
      // A TalsavikId of 0 marks an empty seat, so the waiting placeholder replaces the player
      // info.
      this.ShowWaitingUser(user.TalsavikId == 0L);
    }
  }
  public void SetHost(bool isHost)
  {
    this.GetChildSprite("SpriteHost").gameObject.SetActive(isHost);
  }
  public void ShowSelect(bool canSelect)
  {
    // The checkbox is visible only when canSelect is true and the local user's id equals the room
    // owner's TalsavikId.
    this.checkBoxSelect.gameObject.SetActive(TaldaRio.PersistentSingleton<TaldaRio.GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance.GetTalsavikId(this.gameClient.GetRoomOwner()) == this.gameClient.IdUser && canSelect);
  }
  public void SelectPartner(bool select)
  {
    this.checkBoxSelect.SetChecked(select, true);
  }
  public int GetPlayerId()
  {
    return user.PlayerId;
  }
  public bool IsUser()
  {
    // GetNumPlayers in WaitingUsersPlayerWidget counts a seat as taken when this returns true.
    return user.PlayerId >= 0;
  }
  public void SetAvatar(long talsavikId)
  {
    // A zero id skips the avatar load, so the sprite keeps whatever it last showed.
    if (talsavikId != 0L)
    {
      TaldaRio.AvatarRemoteSprite avatar = this.GetChildSprite("RemoteAvatar").GetComponent<TaldaRio.AvatarRemoteSprite>();
      avatar.SetAvatarSprite(talsavikId, TaldaRio.AvatarRemoteSprite.AvatarType.MediumAvatar,null);
    }
  }

  private void RequestPartner()
  {
    // The request goes out only when the checkbox is visible and was unchecked. The box is cleared
    // in every case, so a touch never leaves it checked.
    if (this.checkBoxSelect.gameObject.activeSelf && !this.checkBoxSelect.Checked)
    {
      this.gameClient.RequestGamePartner(user.TalsavikId);
    }
    this.checkBoxSelect.Uncheck(true);
  }
  public long GetTalsavikId()
  {
    return user.TalsavikId;
  }
  private void ShowWaitingUser(bool show)
  {
    // The two objects are always toggled opposite each other, so exactly one of placeholder and
    // player info is active.
    this.waitingPlayer.SetActive(show);
    this.playerInfo.SetActive(!show);
  }
}
