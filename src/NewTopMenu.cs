/*
 * Positions the player avatars, duel badges and pair score labels at the top of a game room, and
 * forwards points and player data to the ranking and info widgets. OnAwake caches the four player
 * boxes, the three VS sprites and an off-screen parking position. Init stores the player count and
 * room flags, which ShowPlayerBoxes and ShowVSBadges read to pick a layout child and copy its
 * PositionP and PositionVS anchors. Each relayout first parks every box and badge off screen, so
 * boxes that are not active stay out of view. UpdatePlayerBoxes and UpdatePoints are the per-event
 * entry points used after Init.
 */
using UnityEngine;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;


/// <summary>
/// Top frame logic for game rooms
/// </summary>
public class NewTopMenu : Node {

    #region Private Fields

    // Numer of players in game
    private int numPlayersGame;
    // True if in game room of pairs
    private bool roomPairs;
    // True if in a community board (more than 2 couple per team)
    private bool communityBoard;
    // Avatars of players
    private readonly WidgetSmallPlayerBox[] playerBoxes = new WidgetSmallPlayerBox[4];
    // Duel icons
    private readonly tk2dSprite[] duelIcons = new tk2dSprite[3];
    // Cached offscreen position
    private Vector3 avatarOffScreenPosition;
    private MiniGameRanking ranking;
    private MiniGameInfo info;

    #endregion

    #region Methods

    protected override void OnAwake()
    {
        base.OnAwake();

        ranking = GetChildTransform("MiniGameRanking").GetComponent<MiniGameRanking>();
        info = GetChildTransform("MiniGameInfo").GetComponent<MiniGameInfo>();

        for (int i = 0; i < playerBoxes.Length; i++) {
            WidgetSmallPlayerBox playerBox = GetChildTransform("PlayerBox" + i).GetComponent<WidgetSmallPlayerBox>();
            // The current scene is cast with as, so a scene that is not a GameScene reaches each
            // box as null.
            playerBox.Init(GameController.Instance.CurrentScene as GameScene);
            // Turn highlights start hidden; ShowTurnFeedback later turns on at most one of them.
            playerBox.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(false);
            playerBoxes[i] = playerBox;
        }

        // The first box's editor position becomes the parking spot, so it must be read before any
        // relayout moves that box; ResetPositions sends every box and VS icon here.
        avatarOffScreenPosition = playerBoxes[0].transform.localPosition;

        // Pair totals stay hidden until ShowPlayerBoxes turns them on for pair rooms.
        for (int i = 0; i < 2; i++) {
            GetChildLabel("LabelNumPointsPair" + i).gameObject.SetActive(false);
        }

        for (int i = 0; i < duelIcons.Length; i++) {
            duelIcons[i] = GetSprite("VS" + i);
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Offsets the sorting order of this object and its children by the scene's
        // TopMenuBaseSortingLayer.
        gameObject.IncSortingOrderRecursively(CurrentScene.TopMenuBaseSortingLayer);
    }

    /// <summary>
    /// Inits the ranking and info widget
    /// </summary>
    /// <param name="numPlayersGame"></param>
    /// <param name="rankingDescendantOrder"></param>
    /// <param name="communityBoard"></param>
    /// <param name="roomFast"></param>
    /// <param name="roomPairs"></param>
    /// <param name="roomBagCoins"></param>
    public void Init(int numPlayersGame, bool rankingDescendantOrder, bool communityBoard, bool roomFast, bool roomPairs, long roomBagCoins)
    {
        this.numPlayersGame = numPlayersGame;
        this.communityBoard = communityBoard;
        this.roomPairs = roomPairs;

        // The fields must be set before ShowPlayerBoxes runs, because it and ShowVSBadges read
        // them to choose the layout.
        InitRanking(rankingDescendantOrder);
        InitInfo(roomFast, roomBagCoins);
        ShowPlayerBoxes();
    }

    /// <summary>
    /// Inits the ranking widget
    /// </summary>
    /// <param name="descendantOrder"></param>
    public void InitRanking(bool descendantOrder)
    {
    }

    /// <summary>
    /// Inits the table info widget
    /// </summary>
    /// <param name="roomFast"></param>
    /// <param name="roomBagCoins"></param>
    public void InitInfo(bool roomFast, long roomBagCoins)
    {
        ((Component)info).GetComponent<MiniGameInfo>().Map((i) => i.UpdateLabels(roomFast, roomPairs, roomBagCoins));
    }

    /// <summary>
    /// Updates points of players
    /// </summary>
    /// <param name="finalPoints"></param>
    public void UpdatePoints(int[] finalPoints)
    {
        ranking.Map((r) => r.UpdateData(finalPoints));

        // Outside pair rooms only the ranking widget shows points.
        if (!roomPairs) {
            return;
        }

        if (!communityBoard) {
            // Team totals add seats 0 and 2 against seats 1 and 3, so the array needs at least
            // four entries; for example points {5,3,2,4} show 7 and 7.
            GetChildLabel("LabelNumPointsPair0").text = (finalPoints[0] + finalPoints[2]) + "";
            GetChildLabel("LabelNumPointsPair1").text = (finalPoints[1] + finalPoints[3]) + "";
        }
        else {
            // On a community board, entry i is written to the label LabelNumPointsPair i, one
            // label per array entry; ShowPlayerBoxes only toggles labels 0 and 1.
            int pos = 0;

            while (pos < finalPoints.Length) {
                GetChildLabel("LabelNumPointsPair" + pos).Map((l) => l.text = finalPoints[pos] + "");
                pos++;
            }
        }
    }

    /// <summary>
    /// Show player boxes depending of the number of players in game
    /// </summary>
    public void ShowPlayerBoxes()
    {
        // Everything is parked off screen first, so boxes left out of the active list stay hidden.
        ResetPositions();

        for (int pos = 0; pos < 2; pos++) {
            GetChildLabel("LabelNumPointsPair" + pos).gameObject.SetActive(roomPairs);
        }

        // Pair rooms always use the "4PPair" layout; otherwise the child name comes from the
        // count, so 3 players gives "3P".
        Transform playerDefinitionsTransform = roomPairs ? GetChildTransform("4PPair") : GetChildTransform(numPlayersGame + "P");
        WidgetSmallPlayerBox[] activeBoxes = GetActiveBoxes();

        for (int i = 0; i < activeBoxes.Length; i++) {
            WidgetSmallPlayerBox box = activeBoxes[i];
            // In pair rooms the anchor follows the box's TablePosition, so a box keeps its seat;
            // otherwise active boxes fill PositionP0, PositionP1 and so on in array order.
            int pos = roomPairs ? box.TablePosition : i;
            Transform target = playerDefinitionsTransform.transform.Find("PositionP" + pos);

            target.Map((vp) => {
                var position = vp.localPosition;
                box.transform.localPosition = position;
                return position;
            });

            // Individual point labels are hidden in pair rooms, where the pair totals show
            // instead.
            box.GetChildLabel("LabelNumPoints").SetActive(!roomPairs);
        }

        ShowVSBadges();
    }

    /// <summary>
    /// Gets avatars of players that are in game
    /// </summary>
    /// <returns></returns>
    private WidgetSmallPlayerBox[] GetActiveBoxes()
    {
        List<WidgetSmallPlayerBox> activeBoxes = new List<WidgetSmallPlayerBox>();

        for (int i = 0; i < playerBoxes.Length; i++) {
            WidgetSmallPlayerBox playerBox = playerBoxes[i];
            // activeSelf checks only the box's own flag, not whether its parents are active.
            if (!playerBox.gameObject.activeSelf) {
                continue;
            }
            activeBoxes.Add(playerBox);
        }

        return activeBoxes.ToArray();
    }

    private void ShowVSBadges()
    {
        Transform playerDefinitionsTransform = roomPairs ? GetChildTransform("4PPair") : GetChildTransform(numPlayersGame + "P");

        // One badge sits between each neighbouring pair of players, so 3 players place VS0 and
        // VS1; in pair rooms the loop stops after VS0, so only one badge shows.
        for (int i = 0; i < numPlayersGame - 1; i++) {
            duelIcons[i].transform.localPosition = playerDefinitionsTransform.transform.Find("PositionVS" + i).localPosition;

            if (roomPairs) {
                break;
            }
        }
    }

    /// <summary>
    /// Reset players' avatar positions in table
    /// </summary>
    private void ResetPositions()
    {
        for (int i = 0; i < playerBoxes.Length; i++) {
            playerBoxes[i].transform.localPosition = avatarOffScreenPosition;
        }

        for (int i = 0; i < duelIcons.Length; i++) {
            duelIcons[i].transform.localPosition = avatarOffScreenPosition;
        }
    }

    /// <summary>
    /// Show turn feedback depending on players' position
    /// </summary>
    /// <param name="boxTurn"></param>
    public void ShowTurnFeedback(int boxTurn)
    {
        for (int i = 0; i < playerBoxes.Length; i++) {
            // boxTurn indexes playerBoxes directly, so a value outside 0 to 3 hides every
            // highlight.
            playerBoxes[i].GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(i == boxTurn);
        }
    }

    /// <summary>
    /// Updates avatar data
    /// </summary>
    /// <param name="userVars"></param>
    /// <param name="pos"></param>
    public void UpdatePlayerBoxes(UserVariables userVars, int pos)
    {
        // Seats outside the four boxes are ignored.
        if (pos < 0 || pos >= playerBoxes.Length) {
            return;
        }

        WidgetSmallPlayerBox playerBox = playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>();
        // This local reads the pair flag from the game client, not from the field that Init set;
        // it is false when there is no client.
        bool roomPairs = gameClient != null && gameClient.GetRoomPairs();
        // Passes the scene's top menu base layer minus one, or -1 when there is no scene.
        int offset = CurrentScene == null ? -1 : CurrentScene.TopMenuBaseSortingLayer - 1;
        playerBox.UpdateUserVariables(userVars, roomPairs, offset);

        OnPlayerBoxesUpdated(pos);
    }

    private void OnPlayerBoxesUpdated(int pos)
    {
        // Every player update runs a full relayout before the ranking widget receives the updated
        // box.
        ShowPlayerBoxes();
        ranking.Map((r) => r.UpdatePlayerBoxesData(playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>(), pos));
    }

    /// <summary>
    /// Clears game variables
    /// </summary>
    public void ClearGameState()
    {
        ranking.ClearGameState();

        for (int i = 0; i < playerBoxes.Length; i++) {
            playerBoxes[i].ClearGameState();
        }

        // The menu is left with every box and badge parked; ShowPlayerBoxes must run again to
        // place them.
        ResetPositions();
    }

    #endregion

}
