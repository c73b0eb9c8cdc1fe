/*
 * Shows a touchable room cover that picks one of two child layouts by room type. BINGO and TOMBOLA
 * rooms use the 90-ball layout, and BINGO75 rooms use the 75-ball layout. The room and bestRoom go
 * to the visible layout. The game object is renamed after the room, and the button is enabled only
 * when settings exist for that room name and are enabled.
 */
using TaldaRio;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio.Extensions;

public class RoomCoverWidget : Button {
    private Bingo90RoomCoverWidget bingo90Layout;
    private Bingo75RoomCoverWidget bingo75Layout;

    public BingoRoom Room { get; private set; }

    protected override void OnAwake() {
        base.OnAwake();
        bingo90Layout = GetChildWidget<Bingo90RoomCoverWidget>("Bingo90Layout");
        bingo75Layout = GetChildWidget<Bingo75RoomCoverWidget>("Bingo75Layout");
    }

    public void UpdateCoverWidget(BingoRoom room, string bestRoom) {
        Room = room;
        gameObject.name = room.RoomName;
        // Any other game mode leaves both layouts' visibility and content unchanged.
        switch (Room.GetRoomType()) {
            case BingoGameClient.BingoGameMode.BINGO:
            case BingoGameClient.BingoGameMode.TOMBOLA:
                bingo90Layout.SetActive(true);
                bingo75Layout.SetActive(false);
                bingo90Layout.UpdateCoverWidget(Room, bestRoom);
                break;
            case BingoGameClient.BingoGameMode.BINGO75:
                bingo90Layout.SetActive(false);
                bingo75Layout.SetActive(true);
                bingo75Layout.UpdateCoverWidget(Room, bestRoom);
                break;
        }

        var roomSettings = Bingo.Settings.RoomSettings.GetRoomByName(Room.RoomName);
        Enable(roomSettings != null && roomSettings.Enabled);
    }
}
