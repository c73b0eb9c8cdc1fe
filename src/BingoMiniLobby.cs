/*
 * Runs a slide-in panel of small room covers for rooms other than the one the player is in, plus a
 * ticker that cycles through those covers. RequestRooms asks for both "bingo" and "tombola" lists;
 * each "room.list" answer outside the "tournaments" zone goes through UpdateRooms, which adds a
 * cover for a new room or updates the existing one. The first answer that produces covers starts
 * MoveInfoLabel, which reschedules itself at the end of every run. OnUpdate polls on refreshTimer,
 * which RequestRooms and UpdateRooms reset. The panel opens and closes from the show button; a
 * touch outside it, or most popups appearing, hides it.
 */
using System.Collections.Generic;
using TaldaRio.UI;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using System.Linq;

public class BingoMiniLobby : WidgetContainer
{
    public GameObject MiniCoverWidget;
    private BingoGameClient bingoGameClient;
    private string bestRoom;
    private float refreshTimer;
    private float refreshTime;
    private List<BingoRoom> roomsList;
    private List<MiniCoverWidget> coversList;
    private bool shown;
    private Vector3 shownPosition;
    private Vector3 hiddenPosition;
    private Button showButton;
    private TaldaRio.GridLayout grid;
    private tk2dTextMesh labelFastBuy;
    private tk2dTextMesh labelInfoPot;
    private tk2dTextMesh labelInfoRoom;
    private Node ballAnim;
    private tk2dSpriteAnimator animationFire;
    private tk2dSprite infoCoin;
    private Node infoContent;
    private bool shouldUpdateEvenIfNotVisible;
    private ScrollPanel scroll;

    protected override void OnAwake()
    {
        base.OnAwake();
        // A positive MinilobbyRefreshTime makes the panel poll at that rate even while hidden;
        // otherwise it polls every 14 s and only while shown.
        shouldUpdateEvenIfNotVisible = TaldaRio.Settings.DefaultGameServerSettings.Options.MinilobbyRefreshTime > 0;
        refreshTime = shouldUpdateEvenIfNotVisible ? TaldaRio.Settings.DefaultGameServerSettings.Options.MinilobbyRefreshTime : 14.0f;
        showButton = GetChildButton("ShowButton");
        labelFastBuy = GetChildLabel("LabelFastBuy");
        labelInfoPot = GetChildLabel("Info/LabelPot");
        labelInfoRoom = GetChildLabel("Info/LabelRoom");
        animationFire = GetChildWidget<tk2dSpriteAnimator>("InfoAnimationFire");
        ballAnim = GetChildNode("InfoBall");
        infoContent = GetChildNode("InfoContent");
        infoCoin = GetChildSprite("InfoCoin");
        scroll = GetChildWidget<ScrollPanel>("Content");
        roomsList = new List<BingoRoom>();
        coversList = new List<MiniCoverWidget>();
        bingoGameClient = gameClient as BingoGameClient;
        // The panel starts hidden with input disabled; ShowMiniLobby enables it.
        EatInput = true;
        AlwaysOnTop = true;
        grid = GetChildWidget<TaldaRio.GridLayout>("Content");
        EnableInput(false);
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Open and closed positions come from two marker transforms.
        shownPosition = GetChildTransform("ShownVP").position;
        hiddenPosition = GetChildTransform("HiddenVP").position;
        showButton.OnTouched = (Button button) => {
            if(!shown)
            {
                ShowMiniLobby();
            }
            else
            {
                HideMiniLobby();
            }
        };

        RequestRooms();
        TaldaRio.Node.OnPopupVisibilityChanged -= OnPopupNewVisibilityChanged;
        TaldaRio.Node.OnPopupVisibilityChanged += OnPopupNewVisibilityChanged;
        scroll.SetActive(false);
    }

    /// <summary>
    /// Index of the cover the ticker shows next; it moves forward in the show step.
    /// </summary>
    int listCount = 0;
    /// <summary>
    /// Runs hide, show, a 1 s slide in, a 4 s wait and a 1 s slide out, then calls itself again.
    /// With 3 covers: an initial run shows only the fast-buy label, the next three runs show covers
    /// 0, 1 and 2, listCount reaches 3 and resets to 0, and the next run is initial again.
    /// </summary>
    private void MoveInfoLabel(bool initialMove)
    {
        // If there is no cover at listCount the chain stops; it restarts only from a first-time
        // room list.
        if (coversList == null || coversList.Count < (listCount+1))
            return;
        NodeActionInvoke hide = NodeActionInvoke.Create(() =>
        {
            labelInfoPot.text = coversList[listCount].labelPot.text;
            labelInfoRoom.text = coversList[listCount].Room.PrettyName;
            ballAnim.SetActive(!initialMove);
            infoCoin.SetActive(!initialMove);
            labelFastBuy.SetActive(initialMove);
            labelInfoPot.SetActive(!initialMove);
            labelInfoRoom.SetActive(!initialMove);
        });

        NodeActionInvoke show = NodeActionInvoke.Create(() =>
        {
            if (!initialMove)
            {
                Bounds nodeBounds = GetChildGameObject("Info").GetMaxBounds();
                // The ball goes 30 units left of the Info bounds and the coin 20 units right.
                ballAnim.transform.position = new Vector3
                (
                    nodeBounds.min.x - 30,
                    ballAnim.transform.position.y,
                    0
                );

                infoCoin.transform.position = new Vector3
                (
                    nodeBounds.max.x + 20,
                    infoCoin.transform.position.y,
                    0
                );

                animationFire.SetActive(coversList[listCount].animationFire.gameObject.activeInHierarchy);
                ballAnim.GetChildLabel("InfoLabelBall").text = coversList[listCount].Room.GetSuperBingoBall().ToString();
                listCount++;
            }

            // Places the content one combined half-width to the right, so moving to zero slides it
            // in and moving to the negative offset slides it out.
            infoContent.transform.localPosition = new Vector2(this.GetMaxBounds().extents.x + infoContent.GetMaxBounds().extents.x, 0);
        });

        NodeActionMoveTo moveToShow = NodeActionMoveTo.Create(
            1.0f, 
            Vector2.zero, 
            false, 
            Interpolator.Elastic07OutInst);

        NodeActionDelay waiting = NodeActionDelay.Create(4.0f);
        NodeActionMoveTo moveToHide = NodeActionMoveTo.Create(
            1.0f, 
            new Vector2(-this.GetMaxBounds().extents.x - infoContent.GetMaxBounds().extents.x, 0.0f), 
            false, 
            Interpolator.Elastic07InInst);

        NodeActionSequence seq = NodeActionSequence.Create(hide, show, moveToShow, waiting, moveToHide);


        seq.OnFinish((NodeAction a) => {
            bool resetSnow = false;
            if(listCount >= coversList.Count)
            {
                listCount = 0;
                resetSnow = true;
            }
            MoveInfoLabel(resetSnow);
        });

        infoContent.RunAction(seq);
    }

    protected override void OnDie()
    {
        base.OnDie();
        Node.OnPopupVisibilityChanged -= OnPopupNewVisibilityChanged;
    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerEvent("room.list", OnReceivedRoomList);
    }

    protected virtual void OnReceivedRoomList(ServerCommand command)
    {
        Sfs2X.Core.BaseEvent baseEvent = command.SmartFoxEvent;
        Sfs2X.Entities.Data.SFSObject obj = (Sfs2X.Entities.Data.SFSObject)baseEvent.Params["params"];
        string zone = obj.GetString("zone", string.Empty);

        if (!zone.Equals("tournaments"))
        {
            // Judged before this answer adds covers, so an empty first answer leaves the next one
            // counted as first as well.
            bool firstTime = coversList.Count == 0;

            Sfs2X.Entities.Data.ISFSArray roomList = obj.GetArray("rooms", null);

            bestRoom = obj.GetString("bestRoomToJoin", string.Empty);

            if (roomList != null)
            {
                var rooms = SFSObjectWrapper<BingoRoom>.EnumerateFromArray(roomList)
                        .Where(r => r.GetRoomType() != BingoGameClient.BingoGameMode.NONE && r.IsValid && r.IsActive)
                        .ToList();
                rooms.Sort(BingoRoom.PreferedSort(bestRoom));
                UpdateRooms(rooms);


                if (firstTime)
                {
                    MoveInfoLabel(firstTime);
                }
            }
        }
    }

    private void UpdateRooms(List<BingoRoom> rooms)
    {
        for (int i = 0; i < rooms.Count; i++)
        {
            // Only rooms marked MiniLobbyVisible that are not the current room get a cover; covers
            // are never removed, so rooms missing from later lists keep theirs.
            if (rooms[i].MiniLobbyVisible && !bingoGameClient.GetRoomName().Equals(rooms[i].RoomName))
            {
                // roomsList keeps the first BingoRoom seen for each name; later data updates only
                // the cover.
                BingoRoom roomFound = roomsList.Find((r) => { return r.RoomName.Equals(rooms[i].RoomName); });

                if (roomFound != null)
                {
                    MiniCoverWidget cover = coversList.Find((c) => { return roomFound.RoomName.Equals(c.Room.RoomName); });

                    if (cover != null)
                    {
                        cover.UpdateCover(rooms[i]);
                    }
                }
                else
                {
                    roomsList.Add(rooms[i]);
                    // If the prefab lacks a MiniCoverWidget, the room is still recorded but has no
                    // cover to update.
                    GameObject go = InstantiateObject(MiniCoverWidget, grid.transform);
                    MiniCoverWidget cover = go.GetComponent<MiniCoverWidget>();

                    if (cover != null)
                    {
                        cover.UpdateCover(rooms[i]);
                        coversList.Add(cover);
                    }
                }
            }
        }
        // Layout is deferred, and the poll timer restarts from this answer.
        grid.LayoutLater();
        refreshTimer = 0.0f;
    }

    private void OnPopupNewVisibilityChanged(Popup popup, bool visible)
    {
        // These three popup types leave the panel open; any other popup becoming visible hides it.
        if (popup.GetType() == typeof(PopupBingoOpenChest) || popup.GetType() == typeof(PopupLoading) || popup.GetType() == typeof(PopupBingoGameWinners)) return;
        if (shown)
        {
            if (visible)
            {
                HideMiniLobby();
            }
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        refreshTimer += Time.deltaTime;

        if (shouldUpdateEvenIfNotVisible)
        {
            if (refreshTimer >= refreshTime)
            {
                RequestRooms();
            }
        }
        else
        {
            if (refreshTimer >= refreshTime && shown)
            {
                RequestRooms();
            }
        }
    }

    private void RequestRooms()
    {
        // Two requests per poll; each answer arrives as its own "room.list" event and merges into
        // the same lists.
        bingoGameClient.RequestRoomList("bingo", null);
        bingoGameClient.RequestRoomList("tombola", null);
        refreshTimer = 0;
    }

    public void ShowMiniLobby()
    {
        StopAllActions();
        scroll.SetActive(true);
        EnableInput(true);
        NodeActionMoveTo moveTo = NodeActionMoveTo.Create(0.3f, shownPosition, true, Interpolator.LinearInst);
        shown = true;
        // The arrow turns to -90 when shown and to 90 when hidden.
        NodeActionRotateTo rotTo = NodeActionRotateTo.Create(0.3f, -90.0f);
        showButton.GetChildSprite("Arrow").GetOrAddComponent<Node>().RunAction(rotTo);
        RunAction(moveTo);
    }

    public void HideMiniLobby()
    {
        StopAllActions();
        EnableInput(false);
        NodeAction moveTo = NodeActionMoveTo.Create(0.3f, hiddenPosition, true, Interpolator.LinearInst).OnFinish((a) => {
            // The scroll panel is disabled only once the slide-out has finished, so its content
            // stays visible while moving.
            scroll.SetActive(false);
        });
        shown = false;
        NodeActionRotateTo rotTo = NodeActionRotateTo.Create(0.3f, 90.0f);
        showButton.GetChildSprite("Arrow").GetOrAddComponent<Node>().RunAction(rotTo);
        RunAction(moveTo);
    }

    protected override void OnTouchBegan(TaldaRio.UI.UITypes.InputData input)
    {
        base.OnTouchBegan(input);
        if (CheckOutside(input.TouchPos))
        {
            HideMiniLobby();
        }
    }

    /// <summary>
    /// Any point outside the "DimFade" bounds counts as outside.
    /// </summary>
    private bool CheckOutside(Vector2 pos)
    {
        Bounds bounds = this.GetMaxBounds("DimFade");
        return !bounds.Contains2D(pos);
    }
}
