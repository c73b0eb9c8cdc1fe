/*
 * Runs the pre-game waiting room for a multiplayer table and drives the start handshake with the
 * server. Init must run after OnAwake: it picks a player-layout prefab by seat count, fills the
 * game type, seat and bet labels, and resets the loading title. The game scene's player-list event
 * feeds UpdatePlayers, which refreshes the seats and decides which buttons the viewer sees.
 * Tapping start, the server's "game.start" and "game.startcancel" events, and the confirm popup
 * together form the start request and confirm flow. OnUpdate counts the loading label down once a
 * second while the loading title is shown.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;

using TaldaRio.Extensions;
using UnityEngine;

using TaldaRio;
using Settings = TaldaRio.Settings;

public class PopupWaitingUsers : Popup
{
    public GameObject WidgetWaitingUsersVs2;
    public GameObject WidgetWaitingUsersVs3;
    public GameObject WidgetWaitingUsersVs4;
    public GameObject WidgetWaitingUsersPairs;

    tk2dTextMesh labelWaitingUsersTitle;
    tk2dTextMesh labelLoadingGameTitle;
    tk2dTextMesh labelCountDown;
    WaitingUsersPlayerWidget widget;

    Button buttonExit;
    Button buttonStart;
    Button buttonInviteFriends;

    int currentSeconds;
    float counterTime;
    const int LOADING_TIME = 10;
    public bool HasStartNow = false;
    float maxPlayers;
    bool pairsGame;

    protected override void OnAwake()
    {
        base.OnAwake();

        this.Closable = false;

        var buttonClose = GetChildButton("ButtonClose");
        buttonClose.OnTouched += delegate {
            Exit();
        };

        buttonExit = GetChildButton("ButtonExit");
        buttonExit.OnTouched += delegate {
            Exit();
        };

        buttonStart = GetChildButton("ButtonStart");
        buttonStart.OnTouched += delegate {
            StartGame();
        };

        buttonInviteFriends = GetChildButton("ButtonInviteFriends");
        buttonInviteFriends.OnTouched += delegate {
            if (GameClient.Instance.FeaturesFriends())
                FriendListManager.Instance.WidgetFriendList.ShowWidget();
        };

        // In a room whose "r" variables mark it rookie, every exit, start, close and invite button
        // is hidden, so the player cannot leave or start from this popup.
        if(Settings.DefaultGameServerSettings.Options.RookieHideButtons)
        {
            var room = gameClient.GetRoomVariables("r");
            bool rookie = room != null && room.GetBool("rookie");
            buttonExit.SetActive(!rookie);
            buttonStart.SetActive(!rookie);
            buttonClose.SetActive(!rookie);
            buttonInviteFriends.SetActive(!rookie);
        }

        labelLoadingGameTitle = GetChildLabel("LabelLoadingGameTitle");
        labelWaitingUsersTitle = GetChildLabel("LabelWaitingUsersTitle");
        labelCountDown = GetChildLabel("LabelCountDown");
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // The loading title being active is the only switch for the countdown, which
        // SetLoadingGame turns on and off.
        if (labelLoadingGameTitle.gameObject.activeSelf)
        {
            counterTime += Time.deltaTime;
            if (counterTime >= 1)
            {
                // Subtracting one second instead of zeroing keeps the fraction, so ticks do not
                // drift. A single frame still moves at most one second: after a 2.5 s frame the
                // counter lags and catches up over the following frames.
                counterTime--;
                currentSeconds--;

                UpdateLoadingCounter();
            }
        }
    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerEvent("game.start", OnReceivedGameStartRequest);
        SubscribeToServerEvent("game.startcancel", OnReceivedGameStartCancelRequest);
    }

    public void Init(int maxNumPlayers, bool pairs, bool fast, int numRounds, int maxPoints, long bet)
    {
        currentSeconds = LOADING_TIME - 3;
        counterTime = 0;
        maxPlayers = maxNumPlayers;
        pairsGame = pairs;

        GameObject widgetWaitingUsers;
        // Only a seat count of 4 or more consults pairsGame, so a two-player pairs room still uses
        // the Vs2 layout.
        if (maxNumPlayers == 2)
            widgetWaitingUsers = InstantiateObject(WidgetWaitingUsersVs2);
        else if (maxNumPlayers == 3)
            widgetWaitingUsers = InstantiateObject(WidgetWaitingUsersVs3);
        else if (pairsGame)
            widgetWaitingUsers = InstantiateObject(WidgetWaitingUsersPairs);
        else
            widgetWaitingUsers = InstantiateObject(WidgetWaitingUsersVs4);

        // Start is offered only when HasStartNow is set and the game is not pairs.
        // UpdateNumPlayers later refines this once players are known.
        buttonStart.gameObject.SetActive(!pairsGame && HasStartNow);

        widget = widgetWaitingUsers.GetComponent<WaitingUsersPlayerWidget>();
        widget.InitWidget(maxNumPlayers, defaultZ);

        tk2dTextMesh labelType = GetChildLabel("LabelTypeValue");
        // Special rooms show a fixed label. Otherwise the parts are joined with spaces, and a part
        // is left out when it does not apply. For example, pairs, fast, 3 rounds and 0 points
        // gives the pairs text, then fast, then rounds(3); points are dropped because maxPoints <=
        // 0, and rounds would be dropped at 1 or fewer.
        if (gameClient.GetRoomSpecial())
        {
            labelType.text = Locales.Instance.Get("MiniGameInfo.Special");
        }
        else
        labelType.text = (pairs ? Locales.GetInstance().Get("PopupWaitingUsers.pairs") : Locales.GetInstance().Get("PopupWaitingUsers.individual"))
                    + (!fast ? string.Empty : " " + Locales.GetInstance().Get("PopupWaitingUsers.fast"))
                    + (numRounds <= 1 ? string.Empty : " " + Locales.GetInstance().Get("PopupWaitingUsers.rounds", numRounds))
                    + (maxPoints <= 0 ? string.Empty : " " + Locales.GetInstance().Get("PopupWaitingUsers.points", maxPoints));

        labelType.text = gameClient.InitGameModeText(labelType.text);

        tk2dTextMesh labelPlayers = GetChildLabel("LabelPlayersValue");
        labelPlayers.text = maxNumPlayers.ToString();

        tk2dTextMesh labelBet = GetChildLabel("LabelBetValue");
        labelBet.text = bet.ToStringLocale();

        // Passing false also sets currentSeconds back to LOADING_TIME (10) and clears the tick
        // accumulator.
        SetLoadingGame(false);

        this.GetChildWidget<GridLayout>("Buttons").Map(g => g.LayoutLater());
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    // Subscribe UI elements to game scene events
    protected override void RegisterDelegates()
    {
        base.RegisterDelegates();
        GameScene gameScene = GameController.GetCurrentScene() as GameScene;
        if (gameScene)
        {
            UpdatePlayers(gameScene.PlayerList);
            gameScene.OnPlayerListUpdated -= UpdatePlayers;
            gameScene.OnPlayerListUpdated += UpdatePlayers;
       }
    }

    protected override void UnregisterDelegates()
    {
        base.UnregisterDelegates();
        GameScene gameScene = GameController.GetCurrentScene() as GameScene;
        if (gameScene)
        {
            gameScene.OnPlayerListUpdated -= UpdatePlayers;
        }
    }

    public void UpdatePlayers(List<UserVariables> playerList)
    {
        int roomOwnerId = gameClient.GetRoomOwner();
        // Seats are refreshed before the host marker and the partner link, which are applied to
        // the seats just set.
        widget.UpdatePlayers(playerList);

        widget.UpdateHost(roomOwnerId);

        if (pairsGame)
            widget.UpdatePartner();

        // Any change to the player list dismisses a pending start request overlay or confirm
        // popup.
        CloseGameStartPopups();

        if (HasStartNow)
            UpdateNumPlayers();

        if (Settings.DefaultGameServerSettings.Options.RookieHideButtons)
        {
            var room = gameClient.GetRoomVariables("r");
            bool rookie = room != null && room.GetBool("rookie");

            // Only the room owner may invite friends, and in rookie rooms not even the owner can.
            buttonInviteFriends.SetActive(roomOwnerId == gameClient.Player.UserVariables.PlayerId && !rookie);
        }
        else
            buttonInviteFriends.SetActive(roomOwnerId == gameClient.Player.UserVariables.PlayerId);

        this.GetChildWidget<GridLayout>("Buttons").Map(g => g.LayoutLater());
    }

    void UpdateNumPlayers()
    {
        int numPlayers = widget.GetNumPlayers();

        // Start needs at least two players and a room that is not yet full. With maxPlayers 4,
        // three seated players show the button and four hide it. Layout() runs at once here, while
        // the other callers use LayoutLater.
        if (gameClient.IsPlayerRoomOwner() && numPlayers > 1 && numPlayers < maxPlayers && !pairsGame)
            buttonStart.gameObject.SetActive(true);
        else
            buttonStart.gameObject.SetActive(false);

        this.GetChildWidget<GridLayout>("Buttons").Map(g => g.Layout());
    }

    void Exit()
    {
        // The delegates are dropped right away so no late player-list event touches this popup
        // after the exit request.
        gameClient.RequestExitRoom(true);
        UnregisterDelegates();

        PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.LastGameResult = CampaignManager.DecisionPoint.GAME_EXIT_NOT_STARTED;
    }

    void StartGame()
    {
        gameClient.RequestGameStart();
        // The loading overlay is keyed "BeginGameRequest", the same key CloseGameStartPopups
        // closes.
        ShowBeginGameRequestPopup();
    }

    public void SetLoadingGame(bool load)
    {
        // The countdown restarts unless this call turns loading on while it is already on, so
        // repeated SetLoadingGame(true) calls leave the running count alone.
        if (!load || !labelLoadingGameTitle.gameObject.activeSelf)
        {
            currentSeconds = LOADING_TIME;
            counterTime = 0;
        }

        labelWaitingUsersTitle.gameObject.SetActive(!load);
        labelLoadingGameTitle.gameObject.SetActive(load);
    }

    void UpdateLoadingCounter()
    {
        // Values outside 0..LOADING_TIME are not written, so once the count goes below zero the
        // label stays at 0.
        if (currentSeconds >= 0 && currentSeconds <= LOADING_TIME)
            labelCountDown.text = currentSeconds.ToString();
    }

    #region BeginGame

    /// <summary>
    /// The server asks each player to confirm the start, and this popup answers through the confirm
    /// dialog.
    /// </summary>
    public void OnReceivedGameStartRequest(ServerCommand command)
    {
        ShowBeginGameResponsePopup();
    }

    void ShowBeginGameRequestPopup()
    {
        ShowLoading("PopupGeneric.BeginGameRequest", "BeginGameRequest", null);
    }

    public void ShowBeginGameResponsePopup()
    {
        OpenPopup<PopupGeneric>(p =>
        {
            // The dialog opens after a callback. If this popup began closing in the meantime, the
            // dialog is closed before it is used.
            if (this.IsClosing)
            {
                p.Close();
                return;
            }

            p.Init(Locales.GetInstance().Get("PopupGeneric.BeginGameResponseTitle"),
                   Locales.GetInstance().Get("PopupGeneric.BeginGameResponseDesc"));

            // Accepting shows the waiting overlay again before confirming. Cancel and the close
            // button both send a refusal.
            p.buttonAccept.OnTouched = delegate {
                ShowBeginGameRequestPopup();
                gameClient.RequestGameConfirm(true);
                p.Close();
            };
            p.buttonCancel.OnTouched = delegate {
                gameClient.RequestGameConfirm(false);
                p.Close();
            };
            p.buttonClose.OnTouched = delegate {
                gameClient.RequestGameConfirm(false);
                p.Close();
            };
        });
    }

    void CloseGameStartPopups()
    {
        // The overlay and any PopupGeneric are both closed, which covers whichever stage of the
        // handshake is open.
        CloseLoading("BeginGameRequest");
        ClosePopup<PopupGeneric>();
    }

    public void OnReceivedGameStartCancelRequest(ServerCommand command)
    {
        CloseGameStartPopups();
    }

    #endregion

    public override void Close()
    {
        // Start popups are closed and player-list events are detached here too, so closing by any
        // path leaves no dialog or subscription behind.
        base.Close();
        CloseGameStartPopups();
        UnregisterDelegates();
    }
}
