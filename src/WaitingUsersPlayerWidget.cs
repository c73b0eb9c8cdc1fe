/*
 * Creates the seat boxes of a waiting room and routes player data, host and partner selection into
 * them. OnAwake creates the box list, and InitWidget then fills it with maxUsers boxes under the
 * anchors "VirtualPositionPlayer1" onward. The other methods index boxes up to maxUsers, so they
 * need InitWidget to have run first. Two-player rooms pack the real players into the first boxes,
 * while larger rooms place each player by its Z seat index.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
public class WaitingUsersPlayerWidget : TaldaRio.Node
{
  public GameObject WaitingUsersPlayerBoxWidget;


  private int maxUsers;

  private List<WaitingUsersPlayerBoxWidget> playerBoxes;

  protected override void OnAwake()
  {
    base.OnAwake();
    this.playerBoxes = new List<WaitingUsersPlayerBoxWidget>();
  }
  public void InitWidget(int maxUsers, int defaultZ)
  {
    this.maxUsers = maxUsers;
    this.defaultZ = defaultZ;
    for (int i = 0; i < maxUsers; i++)
    {
      // Anchor names are 1-based: box 0 goes under "VirtualPositionPlayer1".
      GameObject position = this.GetChildGameObject("VirtualPositionPlayer" + (i + 1).ToString());
      
      WaitingUsersPlayerBoxWidget playerBox = this.InstantiateObject(this.WaitingUsersPlayerBoxWidget, position.transform).GetComponent<WaitingUsersPlayerBoxWidget>();
      playerBox.Init(defaultZ);
      playerBoxes.Add(playerBox);
    }
  }
  /// <summary>
  /// Drops entries with TalsavikId 0, keeping the order of the rest.
  /// </summary>
  private List<UserVariables> RealPlayers(List<UserVariables> playerList)
  {
    List<UserVariables> realPlayers = new List<UserVariables>();
    for (int i = 0; i < playerList.Count; i++)
    {
      if (playerList[i].TalsavikId != 0L)
      {
        realPlayers.Add(playerList[i]);
      }
    }
    return realPlayers;
  }
  public void UpdatePartner()
  {
    // Starts at 1, so the first box never gets the select control. Occupied boxes show it, and
    // every box except index 2 is set checked. With 4 boxes, 1 and 3 are checked and 2 is
    // unchecked.
    for (int i = 1; i < this.playerBoxes.Count; i++)
    {
      this.playerBoxes[i].ShowSelect(this.playerBoxes[i].GetTalsavikId() != 0L);
      this.playerBoxes[i].SelectPartner(i != 2);
    }
  }
  public void UpdatePlayers(List<UserVariables> playerList)
  {
    if (this.maxUsers == 2)
    {
      // For example, a list of [empty, B] puts B in box 0 and gives box 1 a fresh empty
      // UserVariables(0).
      List<UserVariables> realPlayers = this.RealPlayers(playerList);
      for (int i = 0; i < this.playerBoxes.Count; i++)
      {
        if (i < realPlayers.Count)
        {
          this.playerBoxes[i].SetPlayerData(realPlayers[i]);
        }
        else
        {
          this.playerBoxes[i].SetPlayerData(new UserVariables(0));
        }
      }
    }
    else
    {
      for (int j = 0; j < playerList.Count; j++)
      {
        // A Z value at or beyond the box count is skipped instead of indexing past the list. Boxes
        // that no player maps to keep their earlier data.
        if (playerList[j].Z < playerBoxes.Count)
        {
          WaitingUsersPlayerBoxWidget playerBox = this.playerBoxes[playerList[j].Z];
          // Unity's bool conversion also skips a box whose GameObject has been destroyed.
          if (playerBox)
          {
            playerBox.SetPlayerData(playerList[j]);
          }
        }
      }
    }
  }
  public int GetNumPlayers()
  {
    int numPlayers = 0;
    for (int i = 0; i < this.maxUsers; i++)
    {
      WaitingUsersPlayerBoxWidget playerBox = this.playerBoxes[i];
      if (playerBox && playerBox.IsUser())
      {
        numPlayers++;
      }
    }
    return numPlayers;
  }
  public void UpdateHost(int host)
  {
    for (int i = 0; i < this.maxUsers; i++)
    {
      WaitingUsersPlayerBoxWidget playerBox = this.playerBoxes[i];
      if (playerBox)
      {
        // The host is matched against PlayerId, not TalsavikId.
        playerBox.SetHost(playerBox.GetPlayerId() == host);
      }
    }
  }
}
