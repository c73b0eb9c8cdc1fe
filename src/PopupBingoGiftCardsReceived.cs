/*
 * Popup announcing received gift cards. Init fills the sender, room and amount from a Gift. The
 * accept button then accepts the gift, asks the Bingo client for the gifted card count and closes.
 * The two download callbacks at the end set the popup sorting layer or the room label's visibility
 * depending on success.
 */
using System;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupBingoGiftCardsReceived : Popup {
    private Avatar userAvatar;
    private BingoGameClient bingoGameClient;
    private UnityEngine.GameObject coverQuad;

    public PopupBingoGiftCardsReceived() {
    }

    protected override void OnAwake() {
        base.OnAwake();
        // Cast with as, so the field is null when the game client is of another type.
        this.bingoGameClient = this.gameClient as BingoGameClient;
    }

    public void Init(Gift gift) {
        RankExtract sender = gift.GetSender();
        int amount = gift.GetAmount();
        long globalId;
        WidgetUserCircleAvatar avatarNonUser;
        WidgetUserCircleAvatar avatar;

        if (sender != null) {
            globalId = gift.GetSender().GlobalId;
            this.GetChildLabel("LabelUserName").text = (gift.GetSender().Nickname);
            avatar = this.GetChildWidget<WidgetUserCircleAvatar>("WidgetUserCircleAvatar");

            // A sender with a global id of 0 or less gets no avatar.
            if (globalId > 0L) {
                avatar.Init(globalId);
            } else {
                avatar.SetActive(false);
            }
        } else {
            // With no sender the avatar is hidden and a fixed display name is shown.
            avatarNonUser = this.GetChildWidget<WidgetUserCircleAvatar>("WidgetUserCircleAvatar");
            avatarNonUser.SetActive(false);
            this.GetChildLabel("LabelUserName").text = ("Talsavik");
        }

        // Reads gift.b.item.equipmentTypes. For example, a first entry of giftcardgold becomes
        // gold, giving the key Bingo.Room.gold.
        string[] equipments = (gift.GetObject("b", new SFSObject()) as ISFSObject).NullChain((a) => a.GetObject("item", new SFSObject()).GetStringArray("equipmentTypes"));

        // Only the first entry is used; a missing array gives an empty name, so the key becomes
        // just Bingo.Room.
        string roomName = (equipments == null) ? string.Empty : equipments[0];
        roomName = roomName.Replace("giftcard", string.Empty);

        this.GetChildLabel("LabelRoomName").text = Locales.Instance.Get("Bingo.Room." + roomName);
        this.GetChildLabel("LabelAmount").text = amount.ToString();

        GridLayout gridComponent = this.GetChildWidget<GridLayout>("Grid");

        if ((bool)gridComponent) {
            gridComponent.LayoutLater();
        }

        this.GetChildButton("ButtonAccept").OnTouched = (b) => {
            // The steps run in order: accept the gift, refresh the gifted card count through the
            // Bingo client, then close.
            gift.Accept();
            this.bingoGameClient.RequestNumberGiftedcards();
            this.Close();
        };
    }

    private void UpdateSortingLayer(bool success, UnityEngine.GameObject image) {
        if (success) {
            image.SetSortingLayer("Game popups");
        } else {
            UnityEngine.Debug.LogWarning($"Download error with {image.name}", image);
        }
    }

    private void OnSpriteStickerDownloadCompleted(bool successful, UnityEngine.GameObject image) {
        if (successful) {
            this.GetChildLabel("LabelRoomName").SetActive(false);
        } else {
            UnityEngine.Debug.LogWarning($"Download error with {name}", image);
            this.GetChildLabel("LabelRoomName").SetActive(true);
        }
    }

}
