/*
 * Popup shown while a Bingo room is full and the player waits in its queue. Init shows the unlock
 * credits, the room cover and an animated dots label, wires the buttons, and leaves the queue on
 * close. Queue position updates arrive through room.queueStatus.
 */
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupBingoRoomFull : Popup {
    private BingoGameClient bingoGameClient;
    private UnityEngine.GameObject coverImageHolder;

    protected override void RegisterServerCommands() {
        base.RegisterServerCommands();

        this.SubscribeToServerExtension("room.queueStatus", OnReceivedQueueStatus);
    }

    void OnReceivedQueueStatus(ISFSObject obj) {
        var position = obj.GetInt("pos");
        var messageLabel = this.GetChildLabel("LabelMessage1");

        // Position 1 uses the single key. Any other value, such as 3, uses message1 with the
        // position as the format argument.
        messageLabel.text = Locales.Instance.Get(position != 1 ? "PopupBingoRoomFull.message1" : "PopupBingoRoomFull.message1single", position);
    }

    protected override void OnAwake() {
        base.OnAwake();
        this.bingoGameClient = this.gameClient as BingoGameClient;
    }

    /// <summary>
    /// {0} is the project's parent name and {1} is the room name.
    /// </summary>
    const string REMOTE_URL_COVER = "graphicsResources/mobile/{0}/rooms/{1}/game-covers";

    public void Init(BingoRoom room) {

        var roomCredits = room.GetUnlockGlobalUsersCredits();
        this.GetChildLabel("LabelCredits").text = roomCredits.ToString();


        UserVariables userVars = this.gameClient.Player.UserVariables;

        Button closeButton = GetChildButton("ButtonClose");
        if ((bool)closeButton) {
            closeButton.OnTouched = (_) => { Close(); };
        }

        Button button1 = GetChildButton("ButtonBuy");

        button1.OnTouched = (_) => {
            // Without enough credits the touch does nothing and the popup stays open.
            if (userVars.Credits >= roomCredits) {
                this.bingoGameClient.RequestRoomJoin(room.RoomName, null, true);
            }
        };

        // Added on each Init, so every close path leaves the queue; a second Init would add a
        // second handler.
        OnClosed += (_) => { this.bingoGameClient.RequestQueueExit(room.RoomName); };

        coverImageHolder = GetChildGameObject("SpriteRoom");
        var removeUrl = string.Format(REMOTE_URL_COVER, ProjectSettings.GetParentName(), room.RoomName);
        coverImageHolder.GetComponent<RemoteSprite>().SetSprite(removeUrl, (success) => OnCoverImageDownloadCompleted(success, this.coverImageHolder));

        // Six text frames cycled in order, returning to the first after the empty one.
        var queuText = LoopQueue<string>.FromArray(".", "..", "...", "..", ".", string.Empty);


        var animatedLabel = this.GetChildLabel("LabelAnimatedFeedback");

        // Each pass sets the next frame and then waits 0.5 seconds; the delay node is set to
        // repeat without ping-pong.
        NodeActionSequence sm = NodeActionSequence.Create(
                NodeActionInvoke.Create(() => {
                    animatedLabel.text = queuText.Next();
                }),
                NodeActionDelay.Create(0.5f).Repeat(true).SetPingPong(false)
        );

        animatedLabel.GetOrAddComponent<Node>().RunAction(sm);

    }

    private void OnCoverImageDownloadCompleted(bool successful, UnityEngine.GameObject image) {
        if (image != null) {
            if (successful) {
                // Fix image positioning
                float parentWidth = image.transform.parent.GetComponent<tk2dBaseSprite>().GetBounds().size.x;
                var texture = image.GetComponent<RemoteSprite>().RemoteTexture;
                var renderer = image.GetComponent<RemoteSprite>().RemoteRenderer;

                float scaleOffset = renderer.transform.localScale.x;
                // Centers the image horizontally. For example, a parent 400 wide and a texture 200
                // wide at scale 1 give x = (400 - 200) / 2 = 100, while an invalid texture gives x
                // = parentWidth / 2.
                float xOffset = (texture.IsValid() ? texture.Pointee.Data.width * scaleOffset : 0);

                renderer.transform.localPosition = new UnityEngine.Vector2((parentWidth - xOffset) / 2, 0);
            } else {
                UnityEngine.Debug.LogWarning($"Download error with {name}", image);
            }
        }
    }

    private void OnSpriteStickerDownloadCompleted(bool successful, UnityEngine.GameObject image) {
        if (image != null) {
            if (successful) {
                // A loaded sticker hides the room text label; a failed one shows it again.
                this.GetChildLabel("LabelRoom").SetActive(false);
            } else {
                UnityEngine.Debug.LogWarning($"Download error with {name}", image);
                this.GetChildLabel("LabelRoom").SetActive(true);
            }
        }
    }
}
