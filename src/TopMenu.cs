/*
 * Lays out the player boxes and versus icons across the top of the game screen and shows team
 * scores in pairs games. OnAwake collects four "PlayerBox" children in index order; OnStart
 * initializes each box with the current GameScene, records box 0's starting local position as a
 * shared parking spot, hides turn markers and pair labels, and collects three VS sprites. Init
 * must therefore come after OnStart: it stores the pairs, communityBoard and inverse flags and
 * then places the boxes, and those flags also drive how UpdatePoints sums scores. ResetPositions,
 * used before every layout and by ClearGameState, moves all boxes and icons back to the parking
 * spot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using static TaldaRio.UI.UITypes;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class TopMenu : Node
{
    /// <summary>
    /// Set to true once at least one active box has been positioned; nothing in this class sets it
    /// back to false.
    /// </summary>
    public bool PlayerBoxesInited;
    bool pairs;
    
    bool communityBoard;
    bool inverse;
    

    private List<GameObject> playerBoxes;
    private List<tk2dSprite> duelIcons;

    private Vector3 originalOffScreenPosition;

    protected override void OnAwake()
    {
        playerBoxes = new List<GameObject>();
        duelIcons = new List<tk2dSprite>();

        // List index equals the child suffix 0 to 3, which is the position that ShowTurnFeedback,
        // UpdatePlayerBoxes and UpdatePotPlayer use.
        for (int i = 0; i < 4; i++)
        {
            playerBoxes.Add(GetChildGameObject("PlayerBox" + i));
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        for (int i = 0; i < 4; i++)
        {
            playerBoxes[i].GetComponent<WidgetSmallPlayerBox>().Init(GameController.Instance.CurrentScene as GameScene);
        }

        // Read before any layout moves box 0, so it holds the box's authored position;
        // ResetPositions parks every box and VS icon there.
        originalOffScreenPosition = playerBoxes[0].transform.localPosition;

        foreach (var playerBox in playerBoxes)
        {
            var box = playerBox.GetComponent<WidgetSmallPlayerBox>();
            box.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(false);
        }
        
        for (int i = 0; i < 2; i++)
        {
            GetChildLabel("LabelNumPointsPair" + i).gameObject.SetActive(false);
        }
        for (int i = 0; i < 3; i++)
        {
            duelIcons.Add(GetSprite("VS" + i));
        }

        // Shifts the whole hierarchy by the scene's top-menu base; UpdatePlayerBoxes later draws
        // box contents one below that base.
        gameObject.IncSortingOrderRecursively(CurrentScene.TopMenuBaseSortingLayer);
    }

    public void Init(int numPlayersGame, bool rankingDesdendentOrder, bool isCommunityBoard, bool roomFast, bool roomPairs, long roomBagCoins, bool roomInverse = false)
    {

        communityBoard = isCommunityBoard;
        pairs = roomPairs;

        inverse = roomInverse;
        InitTopMenuPlayerBoxesPositions(numPlayersGame, roomPairs);
    }

    public void UpdatePoints(int[] finalPoints)
    {
        tk2dTextMesh LabelPoints0 = GetChildLabel("LabelNumPointsPair0");
        tk2dTextMesh LabelPoints1 = GetChildLabel("LabelNumPointsPair1");

        if (LabelPoints0 == null || LabelPoints1 == null)
            return;
        // Outside pairs mode both labels keep their text. Without a community board seats 0 and 2
        // form one team and 1 and 3 the other: points {5,3,7,2} give 12 and 5, or 5 and 12 when
        // inverse is set. With a community board only entries 0 and 1 are read, as team totals.
        if (pairs)
        {
            if (!communityBoard)
            {
                LabelPoints0.text = !inverse ? (finalPoints[0] + finalPoints[2]).ToString() : (finalPoints[1] + finalPoints[3]).ToString();
                LabelPoints1.text = !inverse ? (finalPoints[1] + finalPoints[3]).ToString() : (finalPoints[0] + finalPoints[2]).ToString();
            }
            else
            {
                LabelPoints0.text = !inverse ? finalPoints[0].ToString() : finalPoints[1].ToString();
                LabelPoints1.text = !inverse ? finalPoints[1].ToString() : finalPoints[0].ToString();
            }
        }
    }

    public void ShowTurnFeedback(int boxTurn)
    {
        for (int i = 0; i < playerBoxes.Count; i++)
        {
            var playerBox = playerBoxes[i].GetComponent<WidgetSmallPlayerBox>();
            playerBox.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(i == boxTurn);
        }
    }

    void ResetPositions()
    {
        foreach (var playerBox in playerBoxes)
        {
            playerBox.transform.localPosition = originalOffScreenPosition;
        }
        for (int i = 0; i < duelIcons.Count(); i++)
        {
            duelIcons[i].transform.localPosition = originalOffScreenPosition;
            duelIcons[i].SetActive(false);
        }
    }
    public void InitTopMenuPlayerBoxesPositions(int numPlayersGame, bool roomPairs)
    {
        ResetPositions();
        for (int i = 0; i < 2; i++)
        {
            GetChildLabel("LabelNumPointsPair" + i).gameObject.SetActive(pairs);
        }

        // Chooses the anchor set under "Settings", for example "3P" for three players, or "4PPair"
        // in pairs mode whatever the player count; this reads the pairs field from Init, not the
        // roomPairs argument.
        Transform positions = !pairs ? GetTransform("Settings").transform.Find(numPlayersGame + "P") : GetTransform("Settings").transform.Find("4PPair");

        int i2 = 0;
        // Only active boxes are placed. Without pairs they take PositionP0, PositionP1 and so on
        // in list order, so inactive boxes stay parked; in pairs mode each box goes to its own
        // TablePosition and hides its individual points label.
        foreach (var box in playerBoxes.Where(box => box.gameObject.activeSelf))
        {
            PlayerBoxesInited = true;
            var smallPlayerBox = box.GetComponent<WidgetSmallPlayerBox>();
            int tablePosition = !pairs ? i2 : smallPlayerBox.TablePosition;
            var pos = positions.transform.Find("PositionP" + tablePosition);
            box.transform.localPosition = pos.transform.localPosition;
            smallPlayerBox.GetChildLabel("LabelNumPoints").gameObject.SetActive(!pairs);
            i2++;
        }

        // Shows numPlayersGame minus one VS icons, e.g. VS0 and VS1 for three players; with
        // roomPairs the loop stops after VS0. Only three icons exist, so numPlayersGame must be at
        // most 4.
        for (int i = 0; i < numPlayersGame - 1; i++)
        {
            duelIcons[i].SetActive(true);
            duelIcons[i].transform.localPosition = positions.transform.Find("PositionVS" + i).transform.localPosition;

            if (roomPairs) break;
        }
    }

    public void UpdatePlayerBoxes(UserVariables userVars, int pos)
    {
        if (pos >= 0 && pos < playerBoxes.Count)
        {
            var playerBox = playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>();
            // This local shadows the field and comes from the client's room rather than from Init;
            // it is false without a client.
            bool pairs = gameClient != null && gameClient.GetRoomPairs();

            // One below the top-menu base order, or -1 when there is no scene.
            var sortingOrder = CurrentScene != null ? CurrentScene.TopMenuBaseSortingLayer -1 : -1;

            playerBox.UpdateUserVariables(userVars, pairs, sortingOrder);
        }
    }

    public void UpdatePotPlayer(int pos, bool hasPot)
    {
        // Positions at or beyond the box count are ignored.
        if (playerBoxes.Count > pos && playerBoxes[pos] != null)
        {
            playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>().UpdatePot(hasPot);
        }
    }

    /// <summary>
    /// Clears each box's game state, then parks the boxes and hides the VS icons; the pair score
    /// labels are left as they are.
    /// </summary>
    public void ClearGameState()
    {
        foreach (var playerBox in playerBoxes)
        {
            playerBox.GetComponent<WidgetSmallPlayerBox>().ClearGameState();
        }

        ResetPositions();
    }
}
