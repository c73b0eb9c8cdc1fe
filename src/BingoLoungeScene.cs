/*
 * Shows the bingo rooms as a scrollable grid of covers and lets the player join or unlock them. A
 * "room.list" event is filtered and sorted in OnReceivedRoomList, then UpdateRooms stores it in
 * RoomList; the grid builds cells from that list once, and later lists only refresh matching
 * cells. OnUpdate requests a new list whenever roomRefreshDelta reaches the settings interval, and
 * errors, unlocks, logins and purchases force the next request by setting that counter to the
 * interval. Touching a joinable cover blocks input until the join fails or errors out. Travel to
 * this scene completes only after a non-empty list has arrived.
 */
using Bingo;
using Bingo.Settings;
using Facebook.MiniJSON;
using TaldaRio;
using TaldaRio.Analytics;
using TaldaRio.Extensions;
using Sfs2X;
using Sfs2X.Entities.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BingoLoungeScene : BaseLobbyScene
{
    /// <summary>
    /// Replaced wholesale by UpdateRooms; grid cell positions index into it.
    /// </summary>
    public List<BingoRoom> RoomList { get; private set; }

    private BingoGameClient bingoGameClient;
    private bool hasReceivedRooms = false;
    private bool waitingForRoomJoin = false;

    private float ROOM_UPDATE_INTERVAL_S;
    /// <summary>
    /// Seconds since the last list request; setting it to ROOM_UPDATE_INTERVAL_S makes the next
    /// OnUpdate request at once.
    /// </summary>
    private float roomRefreshDelta = 0;

    public Shader StencilContentShader;

    public string ScrollToRoom = string.Empty;
    private string oldScrollToRoom = string.Empty;

    public RowContainer RoomContainer { get; private set; }

    /// <summary>
    /// Room name from the server's "bestRoomToJoin", used both for sorting and by every cover.
    /// </summary>
    string bestRoom;

    protected override void OnAwake()
    {
        base.OnAwake();
        RoomList = new List<BingoRoom>();
        ROOM_UPDATE_INTERVAL_S = TaldaRio.Settings.SettingsGroup<BingoGameServerSettings, BingoGameServerSettingsChangedEvent>.Instance.RoomsListRequestTime;

        bingoGameClient = gameClient as BingoGameClient;

        Button b = GetChildButton("ButtonBackToLobby");
        b.OnTouched = (obj) => { OnBackButtonPressed(); };

        RoomContainer = GetChildWidget<RowContainer>("RowContainer");
    }

    public override bool OnBackButtonPressed()
    {
        string lobbyName = TaldaRio.BaseSettings<ProjectSettings>.GetInstance().SceneSettings.LobbySceneName;
        TravelToScene(!string.IsNullOrEmpty(lobbyName) ? lobbyName : "LobbyScene");
        return true;
    }

    protected override void OnStart()
    {
        base.OnStart();

        // The grid calls OnCellInit for each cell with its position in RoomList, and
        // OnInitFinished once it has built them.
        RoomContainer.OnCellInit = OnCellInit;
        RoomContainer.OnInitFinished = OnInitFinished;

        RoomContainer.SpawnRate = 0;

        // Removing before adding keeps a single subscription if OnStart runs again.
        GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
        GameController.Instance.OnLoginCompleted += OnLoginCompleted;

        if (bingoGameClient != null)
            bingoGameClient.RequestRoomList();
    }

    protected override void OnDie()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
        }
        base.OnDie();
    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        this.SubscribeToServerEvent("room.list", OnReceivedRoomList);
        this.SubscribeToServerEvent("room.unlock", OnReceivedRoomUnlock);

        SubscribeToServerExtension("store.buy", OnReceivedBuy);

        this.SubscribeToServerExtension("lobby.onRewardAction", OnReceivedRewardAction);
    }

    /// <summary>
    /// Ends only when RoomList holds at least one room, so a server answer whose rooms are all
    /// filtered out keeps travel completion waiting.
    /// </summary>
    protected virtual IEnumerator WaitForRoomList()
    {
        while (RoomList == null || RoomList.Count == 0)
        {
            yield return null;
        }
    }

    protected override List<IEnumerator> GetTravelCompleteTasks()
    {
        List<IEnumerator> tasks = base.GetTravelCompleteTasks();
        tasks.Add(WaitForRoomList());
        return tasks;
    }

    private void OnLoginCompleted()
    {
        // Makes OnUpdate request a fresh list on the next frame after login.
        roomRefreshDelta = ROOM_UPDATE_INTERVAL_S;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        roomRefreshDelta += Time.deltaTime;

        // With an interval of 10 s at 60 fps this fires about every 600 frames, then restarts the
        // count from zero; nothing is requested while there is no bingo client.
        if (roomRefreshDelta >= ROOM_UPDATE_INTERVAL_S && bingoGameClient)
        {
            bingoGameClient.RequestRoomList();
            roomRefreshDelta = 0;
        }
    }

    public void RefreshRoomList()
    {
        roomRefreshDelta = ROOM_UPDATE_INTERVAL_S;
    }

    #region smartfox callbacks

    private void OnReceivedRewardAction(ISFSObject obj)
    {
        bingoGameClient.RequestRoomList();
    }

    #endregion

    #region rooms grid

    private void OnCellInit(GameObject cellContent, int col, int row, int pos)
    {
        RoomCoverWidget roomCover = cellContent.GetComponent<RoomCoverWidget>();

        if (roomCover)
        {
            // pos is valid because the grid was built with RoomList.Count cells.
            roomCover.UpdateCoverWidget(RoomList[pos], bestRoom);
            roomCover.OnTouched = (x) => { OnRoomCoverTouched(x as RoomCoverWidget); };
        }
    }

    private void OnInitFinished()
    {
        // Only the first finished build scrolls back to the start.
        if (!hasReceivedRooms)
        {
            hasReceivedRooms = true;
            RoomContainer.ScrollTo(0);
        }
    }

    private void RefreshRooms()
    {
        // Pairs every cell with every room of the same name; a cell whose room is missing from the
        // new list keeps its old data, and a new room gets no cell because the grid is not
        // rebuilt.
        var cellRooms =
                from c in RoomContainer.Cells.Select(cell => cell.GetComponent<RoomCoverWidget>())
                from r in RoomList
                where c.Room.RoomName == r.RoomName
                select new { Cell = c, Room = r };

        foreach (var cellRoom in cellRooms)
        {
            cellRoom.Cell.UpdateCoverWidget(cellRoom.Room, bestRoom);
        }
    }

    private void UpdateRooms(List<BingoRoom> rooms)
    {
        // Decided on the old list before it is replaced, so the grid is built from the first
        // list's count only.
        bool firstTime = RoomList.Count == 0;

        RoomList = rooms;

        if (firstTime)
        {
            RoomContainer.BuildGrid(RoomList.Count);
        }

        RefreshRooms();
    }

    private void MoveToRoom(string roomName)
    {
        PSLog.L(BingoLogCategories.Lounge).Invoke(PSLog.Format(BingoLogCategories.Lounge, "Moving to room: ", roomName));
        roomName = roomName.ToLower();
        for (int i = 0; i < RoomList.Count; i++)
        {
            if (roomName.Equals(RoomList[i].RoomName))
            {
                RoomContainer.ScrollTo(i);
                break;
            }
        }
    }

    #endregion

    #region smartfox callbacks

    protected override void OnRoomJoinError(ServerCommand command)
    {
        base.OnRoomJoinError(command);

        // Both failures force a list refresh and release the input lock so another cover can be
        // touched.
        RefreshRoomList();
        waitingForRoomJoin = false;
        UnblockInputMutex();
    }

    protected override void OnReceivedError(ServerCommand command)
    {
        base.OnReceivedError(command);

        RefreshRoomList();
        waitingForRoomJoin = false;
        UnblockInputMutex();
    }

    protected virtual void OnReceivedRoomList(ServerCommand command)
    {
        Sfs2X.Core.BaseEvent baseEvent = command.SmartFoxEvent;
        // The extension payload sits under the "params" key of the event.
        SFSObject obj = (SFSObject)baseEvent.Params["params"];

        ISFSArray roomList = obj.GetArray("rooms", null);

        bestRoom = obj.GetString("bestRoomToJoin", string.Empty);

        if (roomList != null)
        {
            var rooms = SFSObjectWrapper<BingoRoom>.EnumerateFromArray(roomList)
                .Where(r => r.GetRoomType() != BingoGameClient.BingoGameMode.NONE && r.IsValid && r.IsActive).ToList();
            rooms.Sort(BingoRoom.PreferedSort(bestRoom));
            UpdateRooms(rooms);

        }
    }

    private void OnReceivedBuy(ISFSObject obj)
    {
        int id = obj.GetInt("id");

        // Only the purchase of item 3736 refreshes the rooms and shows the confirmation popup;
        // other ids are ignored.
        if (id == 3736)
        {
            bingoGameClient.RequestRoomList();

            this.OpenPopup<PopupError>((p) => 
            {
                p.SetText(Locales.GetInstance().Get("PopupBingoBuyVIP.confirm"));
                p.SetFeedback(PopupError.FeedbackType.Ok);
            }, null, "PurchaseConfirm");
        }
    }

    protected override void OnReceivedItemsByEquipmentType(ISFSObject obj)
    {
        string zone = obj.GetString("zone", null);

        // Searches the "vip" items for id 3736 and opens the buy popup with that item's costs and
        // level; the loop stops at the first match.
        if (zone.Equals("vip"))
        {
            ISFSArray items = obj.GetSFSArray("items");
            int id = 0, costCredits = 0, costCoins = 0, requiredLevel = 99;

            foreach (SFSObject item in items)
            {
                id = item.GetInt("id", 0);

                if (id == 3736)
                {
                    costCredits = item.GetInt("costCredits");
                    costCoins = item.GetInt("costCoins");
                    requiredLevel = item.GetInt("requiredLevel");
                    OpenPopup<PopupBingoBuyVIP>("Bingo/Prefabs/Popups", (p) =>
                    {
                        p.Init(costCredits, costCoins, id, requiredLevel);
                    });
                    break;
                }
            }
        }
    }

    protected virtual void OnReceivedRoomUnlock(ServerCommand command)
    {
        RefreshRoomList();
    }

    #endregion

    #region callbacks

    private void OnRoomCoverTouched(RoomCoverWidget roomCover)
    {
        BingoRoom room = roomCover.Room;
        SendRoomWidgetEvent(room);

        if (!room.IsJoinable)
        {
            // A room locked by the VIP item opens its purchase popup when the "vip" items arrive;
            // any other locked room is asked to unlock, and the room.unlock answer refreshes the list.
            if (room.UnlockTypeDef == BingoRoom.UnlockTypeDefEnum.ITEM)
                gameClient.RequestItemsByEquipmentType("vip", "vip");
            else
                bingoGameClient.RequestRoomUnlock(room);
        }
        else if (!waitingForRoomJoin)
        {
            // Input stays locked until the room opens or the join is refused.
            waitingForRoomJoin = true;
            BlockInputMutex();
            // The room name is stored on the client before the join request is sent.
            bingoGameClient.RoomNameToJoin = room.RoomName;
            bingoGameClient.RequestRoomJoin(room);
        }
    }

    #endregion

    private void SendRoomWidgetEvent(BingoRoom room)
    {
        // Records a click on the room button with the room name as object id.
        UIAnalyticsEvent roomWidget = new UIAnalyticsEventBuilder()
            .SetUIAction(UIAction.CLICK)
            .SetUIType(UIType.BUTTON)
            .SetWidgetName("room")
            .SetObjectId(room.RoomName)
            .Build();
        TalsavikAnalytics.Instance.RegisterUIEvent(roomWidget);
    }
}
