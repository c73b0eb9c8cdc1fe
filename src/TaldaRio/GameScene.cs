/*
 * Runs one multiplayer table-game scene driven by SmartFox server events for up to four seats.
 * OnAwake collects the four player boxes by seat index, and OnRoomJoin calls InitGame(4), which
 * rebuilds PlayerList and shows a waiting popup through TryToStartGame until StartGame marks the
 * game as running. Server commands for player status, user exits and lobby user variables keep
 * playerBoxes, PlayerList and numPlayersGame in step and fire the public delegates. OnUpdate
 * compares turnTimeGoal with the clock to play countdown sounds and to end the local turn once.
 * Changes to the "increaseBet" room variable drive the increase-bet button and its toasts.
 */
using TalsaVik;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using TaldaRio.Widgets.Toasts;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static TaldaRio.Popup;

namespace TaldaRio
{
    /// <summary>
    /// Seats 0 to 3 index playerBoxes, playerBoxesComponents and PlayerList in the same way, and
    /// each box's TablePosition is its seat relative to the local player.
    /// </summary>
    public class GameScene : BaseGameScene
    {
        // =======================
        //  Events
        // =======================

        public delegate void OnPlayerListUpdatedEvent(List<UserVariables> playerList);

        /// <summary>
        /// Position is the server seat index, 0 to 3, of the player the variables belong to.
        /// </summary>
        public delegate void OnPlayerEvent(UserVariables userVars, int position);

        /// <summary>
        /// Each event starts as an empty delegate, so it can be invoked with no subscribers. The
        /// null checks before the calls only matter if a subscriber assigns null.
        /// </summary>
        public OnPlayerListUpdatedEvent OnPlayerListUpdated = delegate { };
        public OnPlayerEvent OnPlayerUserVariables = delegate { };
        public OnPlayerEvent OnPlayerRemoved = delegate { };

        // =======================

        protected List<int> playCountDownAt = new List<int>( 5 );

        // 0, 1, 2, 3 
        protected List<GameObject> playerBoxes = new List<GameObject>( 4 );
        /// <summary>
        /// Parallel to playerBoxes. An entry is null when its PlayerBox object was not found, so
        /// the index still matches the seat.
        /// </summary>
        protected List<WidgetPlayerBox> playerBoxesComponents = new List<WidgetPlayerBox>( 4 );

        private PopupLoading loadingGameDataPopup;

        #region Waiting Users variables
        public bool FeaturesAusentMode = true;
        /// <summary>
        /// ClosePopups clears this at once when no waiting popup was open. Otherwise it stays true
        /// until OnDuelPopupFinished.
        /// </summary>
        public bool IsWaitingForUsers = true;
        private PopupWaitingUsers waitingUsersPopup;
        #endregion

        /** Updated with the results of the last game round. Used to update displayed points.*/
        public int[] FinalPoints { get; protected set; }

        private bool hasReceivedRoomJoin;

        /// <summary>
        /// Set when the waiting popup closes into a duel popup. The next RestartCounter then delays
        /// the countdown by 2 s, adds 4000 ms to the deadline and clears the flag.
        /// </summary>
        private bool firstTurnGameDuelExtraSeconds;

        #region Chat
        private Button buttonChat;
        #endregion

        #region Unread
        private Node unreadNotification;
        private tk2dTextMesh labelUnread;
        private int oldUnreadMessages;
        private Vector3 initialNotificationPos = new Vector3();
        #endregion

        /// <summary>
        /// Returns null while PlayerPosition is negative or past the last box, for example before
        /// any player status for the local user has arrived.
        /// </summary>
        public WidgetPlayerBox LocalPlayerBox => PlayerPosition < 0 || PlayerPosition >= playerBoxesComponents.Count ? null : playerBoxesComponents[PlayerPosition];

        #region Abandon
        public bool ManualAbsentActive = false;

        /// <summary>
        /// Read in OnStart from the room variable object "r". In OnUpdate it turns a timed-out turn
        /// into a warning dialog and a new deadline, instead of a turn-end request.
        /// </summary>
        protected bool isRookie = false;
        #endregion

        #region Buttons
        public GameObject PrefabWidgetButtonAway;
        public GameObject PrefabWidgetButtonChat;
        #endregion

        // Ranking
        public bool FeaturesGameRanking;
        public bool HasInvertedRankingSort;

        // Room Variable "increaseBet"
        private Button increaseBetButton = null;

        /// <summary>
        /// Limits the decision toast to one per increase-bet proposal, because the room variable
        /// can change again while the proposal is still waiting. Accept and reject both set it back
        /// to true.
        /// </summary>
        private bool increaseBetFirstCall = true;

        protected override void OnAwake()
        {
            base.OnAwake();

            // Seats 0 to 3 map to objects named PlayerBox0 to PlayerBox3. Each found box is
            // initialised and then hidden until a player status activates it.
            for (int i = 0; i < 4; i++)
            {
                GameObject go = GameObject.Find( "PlayerBox" + i );
                WidgetPlayerBox comp = null;

                if (go)
                {
                    comp = go.GetComponent<WidgetPlayerBox>();
                    comp.Init( this );
                    go.SetActive( false );
                }
                else
                {
                    Debug.LogError ( "GameScene might be broken! Failed to find PlayerBox" + i );
                }

                // Null is added for a missing box so that list indices stay equal to seat numbers.
                playerBoxes.Add ( go );
                playerBoxesComponents.Add ( comp );
            }

            increaseBetButton = GetChildButton("ButtonIncreaseBet");

            // Default turn length in seconds, used until UpdateRoomVariables reads "timeTurn" from
            // the room.
            roomTimeTurn = 10f;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The "r" object can be absent, so it is checked before GetBool; without it isRookie
            // stays false.
            if (gameClient != null && gameClient.GetRoomVariables("r") != null)
            {
                isRookie = gameClient.GetRoomVariables("r").GetBool("rookie", false);
            }
            CheckForChatAndAbsentButtons();
        }

        /// <summary>
        /// Each button prefab is instantiated only when the feature is on, the prefab is assigned
        /// and the scene has no child of that name yet, so calling this again creates no
        /// duplicates.
        /// </summary>
        protected virtual void CheckForChatAndAbsentButtons()
        {
            if (HasManualAbsent && PrefabWidgetButtonAway != null)
            {
                var buttonAbsent = GetChildWidget<WidgetButtonAway>("ButtonAway");
                if (!buttonAbsent)
                {
                    InstantiateObject(PrefabWidgetButtonAway, transform);
                }
            }

            if (HasChatButton && PrefabWidgetButtonChat != null)
            {
                var buttonChatRoll = GetChildWidget<WidgetButtonChat>("ChatRollButton");
                if (!buttonChatRoll)
                { 
                    InstantiateObject(PrefabWidgetButtonChat, transform);
                }
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            // The clock only runs between StartGame and the end or stop of the game. InitGame sets
            // gameStopped, so nothing counts down while players are still joining.
            if (gameStarted && !gameEnded && !gameStopped)
            {
                long timeBefore = TimeUtils.CurrentTimeMillis ();

                // Real countdown start
                turnTimeProgressLeft = turnTimeGoal - timeBefore;

                if (turnTimeProgressLeft >= 0L)
                {
                    // The whole remaining seconds, e.g. 3400 ms gives 3 and 64000 ms gives 64.
                    int seconds = (int)TimeSpan.FromMilliseconds(turnTimeProgressLeft).TotalSeconds;

                    // For example, 4999 ms left gives 4. If 4 is still in the list the sound plays
                    // and 4 is removed, so later frames that still read 4 stay silent.
                    if (playCountDownAt.Contains (seconds))
                    {
                        AudioManager.GetInstance().PlaySound("final-countdown");
                        playCountDownAt.Remove (seconds);
                    }
                }

                // Acts only on the local player's turn and only while no request is pending.
                // Setting requestActive stops a turn-end request from being sent on every frame
                // until PerformTurn or InitGame clears it.
                if ( turnTimeProgressLeft <= 0L && IsLocalPlayerTurn() && !requestActive)
                {
                    // Rookie rooms push the deadline roomTimeTurn seconds ahead rather than ending
                    // the turn, so the dialog comes back each time the new deadline passes. The
                    // countdown seconds already removed are not refilled here.
                    if (isRookie)
                    {
                        ShowDialog("RookieMessage.endTurnTitle", "RookieMessage.endTurn", (PopupGeneric.ResultCode res) =>
                        {
                            Debug.Log("Advertencia de turno terminado.");
                        }, false, true, "rookieMessage");
                        turnTimeGoal = TimeUtils.GetTargetTime(roomTimeTurn);
                    }
                    else 
                    {
                        requestActive = true;
                        gameClient.RequestTimeTurnEnd();
                    }
                    // Plays in both branches, whether the turn was extended or ended.
                    AudioManager.GetInstance().PlaySound("pass-turn");
                }
            }

            // Several PlayerList changes in one frame lead to a single OnPlayerListUpdated call on
            // the next OnUpdate.
            if (updatePlayersOnNextTick)
            {
                updatePlayersOnNextTick = false;

                if (OnPlayerListUpdated != null)
                {
                    OnPlayerListUpdated (PlayerList);
                }
            }
        }

        protected override void RegisterServerCommands ()
        {
            base.RegisterServerCommands ();

            SubscribeToServerEvent ( "game.manualAbsent", new Action<ServerCommand>(OnManualAbsent) );
            SubscribeToServerEvent ( "newPlayer", new Action<ServerCommand>(OnReceivedNewPlayer) );
            SubscribeToServerEvent ( "lobby.forcedexituser", new Action<ServerCommand>(OnReceivedForcedExitUser) );
            SubscribeToServerEvent ( SFSEvent.USER_EXIT_ROOM, new Action<ServerCommand>(OnReceivedUserExitRoom) );
            SubscribeToServerEvent ( "lobby.basicVariables", new Action<ServerCommand>(OnReceivedBasicVariables) );
            // new IncreaseBet
            SubscribeToServerExtension("game.increaseBet", OnReceivedIncreaseBet);
            SubscribeToServerExtension("game.increaseBetResponse", OnReceivedIncreaseBetResponse);
        }

        protected virtual void OnReceivedIncreaseBet(ISFSObject obj)
        {

        }

        protected virtual void OnReceivedIncreaseBetResponse(ISFSObject obj)
        {

        }

        // @Override
        protected override void OnRoomChangedVariable(RoomVariable var, string varName)
        {
            base.OnRoomChangedVariable(var, varName);

            // Changes are ignored when the scene has no ButtonIncreaseBet child, because every
            // branch below animates that button.
            if( varName.Equals( "increaseBet" ) && increaseBetButton != null )
            {
                var objs = var.GetSFSObjectValue();
                // Management increase bet
                IncreaseBetManagement(objs);
            }
        }

        // ======= Increase Bet Management =======
        private void IncreaseBetManagement(ISFSObject obj)
        {
            // Any open increase-bet popup is closed first, so the new state is shown only through
            // the button and the toasts.
            if (IsPopupOpen<PopupIncreaseBet>())
            {
                ClosePopup<PopupIncreaseBet>();
            }

            IncreaseBetContainer increaseBet = new IncreaseBetContainer(obj);
            string creatorNick = string.Empty;
            // Finds the proposer's nickname by matching TalsavikId across the seat boxes. It stays
            // empty when no box matches.
            foreach (var player in playerBoxesComponents)
            {
                if (player.UserVars.TalsavikId == increaseBet.Creator)
                {
                    creatorNick = player.UserVars.NickName;
                    break;
                }
            }

            // Waiting and Allowed means the proposal is still pending. Allowed without Waiting
            // means it was accepted. Any state that is not Allowed is handled as rejected.
            if (increaseBet.Waiting && increaseBet.Allowed)
            {
                WaitingForIncreaseBetResponse(increaseBet, creatorNick);
            }
            else if (!increaseBet.Waiting && increaseBet.Allowed)
            {
                IncreaseBetAccepted(increaseBet, creatorNick);
            }
            else
            {
                IncreaseBetRejected(increaseBet);
            }
        }

        private void WaitingForIncreaseBetResponse(IncreaseBetContainer increaseBet, string creatorNick)
        {
            // While a proposal is pending, the button shows the waiting animation and is disabled
            // for everyone.
            increaseBetButton.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ButtonNormalWaiting", true);
            increaseBetButton.Disable();

            // Only players other than the proposer get the decision toast, and only on the first
            // pending update.
            if (increaseBet.Creator != GameClient.Instance.IdUser && increaseBetFirstCall)
            {
                increaseBetFirstCall = false;
                long roomBetCoins = gameClient.GetRoomBetCoins();
                // The proposal doubles the current room bet. For example, a bet of 100 gives 200
                // in the toast text.
                long newBetValue = roomBetCoins * 2;

                // Accepting or declining the toast sends true or false through
                // RequestIncreaseBetResponse.
                var response = new DecisionToastData (Locales.Instance.Get
                    ("ToastIncreaseBet.MakeBet", new object[] { newBetValue, creatorNick }),
                    180f, 
                    () => { gameClient.RequestIncreaseBetResponse (true); }, 
                    () => { gameClient.RequestIncreaseBetResponse (false); });

                ToastManager.Instance.AddNewToastData(response);
            }
        }

        private void IncreaseBetAccepted(IncreaseBetContainer increaseBet, string creatorNick)
        {
            AudioManager.Instance.PlaySound("coinsAdded");

            // Players other than the proposer get the button back in its normal state. The
            // proposer's button is left in the used state and disabled.
            if (increaseBetButton && increaseBet.Creator != GameClient.Instance.IdUser)
            {
                increaseBetButton.Enable();
                increaseBetButton.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ButtonNormal", true);
            }
            else
            {
                increaseBetButton.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ButtonUsed", true);
                increaseBetButton.Disable();
            }

            long roomBetCoins = gameClient.GetRoomBetCoins();

            // The toast text uses the room bet as read at this point, together with the proposer's
            // nickname.
            ToastManager.FireInfoToast(string.Empty,
                    Locales.Instance.Get("ToastIncreaseBet.AcceptedBet", new object[] { roomBetCoins, creatorNick }));

            increaseBetFirstCall = true;
        }

        private void IncreaseBetRejected(IncreaseBetContainer increaseBet)
        {
            if (increaseBetButton && increaseBet.Creator != GameClient.Instance.IdUser)
            {
                increaseBetButton.Enable();
                increaseBetButton.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ButtonNormal", true);
            }
            else
            {
                increaseBetButton.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ButtonUsed", true);
                increaseBetButton.Disable();
            }

            string nickname = string.Empty;

            // The loop keeps the nickname of the last response marked Rejected. It stays empty
            // when no response is marked Rejected.
            foreach (IncreaseBetResponse response in increaseBet.Responses)
            {
                if (response.Accepted == IncreaseBetResponse.State.Rejected)
                {
                    nickname = response.Nickname;
                }
            }

            // Clears every pending toast, including the decision toast from
            // WaitingForIncreaseBetResponse.
            ToastManager.Instance.DismissAll();

            long roomBetCoins = gameClient.GetRoomBetCoins();
            // The rejected amount is shown as twice the current bet, the value that was proposed.
            // For example, 100 gives 200.
            long tempBitCoins = roomBetCoins * 2;  

            // An empty nickname selects the RejectedBet text, and a known nickname selects the
            // CanceledBet text.
            if (nickname.Equals(string.Empty))
            {
                ToastManager.FireErrorToast(string.Empty,
                    Locales.Instance.Get("ToastIncreaseBet.RejectedBet", new object[] { tempBitCoins, nickname }));
            }
            else
            {
                ToastManager.FireErrorToast(string.Empty,
                    Locales.Instance.Get("ToastIncreaseBet.CanceledBet", new object[] { tempBitCoins, nickname }));
            }
            // Re-arms the decision toast for the next proposal.
            increaseBetFirstCall = true;
            AudioManager.Instance.PlaySound("Chicken01");
        }

        // =======================

        // Override this function if you need extra handling of the RoomVariables update.
        protected override void OnRoomVariablesUpdate(ServerCommand command)
        {
            base.OnRoomVariablesUpdate(command);
        }

        private void OnManualAbsent(ServerCommand command)
        {
            ISFSObject parameters = (SFSObject)command.SmartFoxEvent.Params["params"];

            PSLog.D( CommonLogCategories.CoreGameplay, true )( PSLog.Format( "game.manualAbsent: {0}", new Func<object[]>(() =>
            {
                return new object[] { parameters.GetDump( true ) };
            } ) ) );

            long psId = parameters.GetLong ("psId");
            bool manualAbsent = parameters.GetBool ("manualAbsent");

            // Reacts only when the flag is set and the psId is the local user's TalsavikId.
            // Absences of other players are only logged.
            if (manualAbsent && psId == gameClient.Player.UserVariables.TalsavikId)
            {
                gameClient.ShowManualAbsentPopup ();
            }
        }

        private void OnReceivedUserExitRoom(ServerCommand command)
        {
            Room room = command.SmartFoxEvent.Params["room"] as Room;
            Sfs2X.Entities.User user = command.SmartFoxEvent.Params["user"] as Sfs2X.Entities.User;

            // The local user's own exit is ignored.
            if (user.IsItMe) return;

            PSLog.L( CommonLogCategories.CoreGameplay, true )( PSLog.Format( "User: {0} has just left the room {1}", new Func<object[]>(() =>
            {
                return new object[] { user.Name, room.Name };
            } ) ) );

            string gameStarted = gameClient.GetRoomGameStarted ();

            // We don't care when a user leaves the room once the game has started
            if ( this.gameStarted || (gameStarted != null && !gameStarted.Equals ( "NEW" )) )
            {
                return;
            }

            // Each active box whose PlayerId is no longer among the room's users is cleared. For
            // example, with boxes holding ids 5, 7 and 9 and a room list of {5, 9}, only seat 1
            // goes to OnExitPlayer.
            for (int i = 0; i < playerBoxes.Count; i++)
            {
                bool found = false;

                GameObject playerBox = playerBoxes[i];

                if (playerBox.activeSelf)
                {

                    int PlayerId = playerBox.GetComponent<WidgetPlayerBox>().UserVars.PlayerId;

                    for (int j = 0; j < room.UserList.Count; j++)
                    {
                        var roomUser = room.UserList[j];

                        if (roomUser.Id == PlayerId)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        OnExitPlayer((byte)i, room);
                    }
                }
            }
        }

        private void OnReceivedBasicVariables (ServerCommand command)
        {
            BaseEvent baseEvent = command.SmartFoxEvent;
            ISFSObject parameters = (SFSObject)baseEvent.Params ["params"];
            string nick = parameters.GetUtfString ("nickname");
            long idPSUser = parameters.GetLong ("id");

            WidgetEndGamePlayer[] widgetEndGamePlayers = FindObjectsOfType (typeof(WidgetEndGamePlayer)) as WidgetEndGamePlayer[];

            // Stops at the first end-game widget whose player has the given id. When none matches,
            // nothing changes.
            for (int i = 0; i < widgetEndGamePlayers.Length; i++)
            {
                if (widgetEndGamePlayers[i].Player.TalsavikId == idPSUser)
                {
                    widgetEndGamePlayers[i].SetNick (nick);
                    break;
                }
            }
        }

        protected virtual void OnReceivedForcedExitUser(ServerCommand command)
        {
            PSLog.L (CommonLogCategories.Core, true)(PSLog.Format ("On received forced exit user"));
            SetFrontendError (Locales.GetInstance ().Get ("KickMessage.msg"), -1,false,false);
        }

        protected virtual void ProcessPlayerStatus(ISFSObject player)
        {
            // Missing fields fall back to an empty nickname and level -1. Position must be 0 to 3,
            // because it indexes the four-entry playerBoxes list.
            int playerId = player.GetInt ("playerId");
            byte position = player.GetByte ("position");
            long talsaVikId = player.GetLong ("psId");
            string nickname = player.GetString ("nickname", string.Empty);
            short level = player.GetShort ("level", -1);


            // A status that belongs to the local user records its seat in playerPosition.
            // CalculeTablePositionByIndex and LocalPlayerBox depend on that value.
            if (playerId == gameClient.GetPlayerSmartFoxId ())
            {
                PSLog.L (CommonLogCategories.CoreGameplay, true)(PSLog.Format (" - player position: {0}", position));
                playerPosition = position;

                bool manualAbsent = player.GetBool ("manualAbsent", false);
                if (manualAbsent)
                {
                    gameClient.ShowManualAbsentPopup ();
                }
            }

            if (playerBoxes[position] != null)
            {
                playerBoxes[position].SetActive (true);
                playerBoxes[position].GetComponent<WidgetPlayerBox> ().UpdatePlayerStatusInfo (playerId, talsaVikId, position, nickname, level);
            }
            else
            {
                PSLog.E (CommonLogCategories.CoreGameplay, true)(PSLog.Format (" - No player box found for position: {0}", position));
            }

            // After the box is filled, the player count is refreshed, the waiting popup is updated
            // and this player's user variables are requested.
            OnPlayerStatus (talsaVikId, position);
        }

        protected virtual void OnReceivedNewPlayer(ServerCommand command)
        {
            // A single new player follows the same path as each entry of a full player-status
            // list.
            ProcessPlayerStatus ( (ISFSObject)command.SmartFoxEvent.Params["params"] );
        }
           

        protected override void OnReceivedPlayerStatus(ServerCommand command)
        {
            var parameters = (SFSObject)command.SmartFoxEvent.Params["params"];
            PSLog.L( CommonLogCategories.CoreGameplay, true )( PSLog.Format( "OnReceivedPlayerStatus => {0}", new Func<object[]>(delegate
            {
                return new object[]
                {
                    parameters.GetDump(true)
                };
            })));
            ISFSArray  playerStatusParams = parameters.GetSFSArray ( "players" );
            // Each entry of the "players" array is handled in order as one seat.
            for (int i = 0; i < playerStatusParams.Size(); i++)
            {
                ProcessPlayerStatus ( playerStatusParams.GetSFSObject ( i ) );
            }

                
            // Cleared after every entry has been processed.
            gameClient.CachedPlayerStatusCommand = null;
        }

        protected override void OnReceivedLobbyUserVariables(ServerCommand command)
        {
            base.OnReceivedLobbyUserVariables(command);

            // Z carries the seat index parsed from the command, and -1 means the user has no seat,
            // so the update is ignored.
            UserVariables userVars = new UserVariables(0);
            userVars.UpdateUser(command);

            if (userVars.Z == -1) return;

            // Player Box updates
            int position = userVars.Z;

            if (playerBoxes[position] != null)
            {
                // The box layer is set one below TopMenuBaseSortingLayer, so the player box draws
                // beneath the top menu.
                playerBoxes[position].GetComponent<WidgetPlayerBox>().UpdateUserVariables(userVars, gameClient.GetRoomPairs(), TopMenuBaseSortingLayer - 1);
            }
            else
            {
                Debug.LogError("Failed to update player box for position " + position);
            }

            // PlayerList updates
            if (userVars.PlayerId >= 0)
            {
                if (playerBoxes[position] != null)
                {
                    PlayerList[position].UpdateUser(command);
                }
                else
                {
                    Debug.LogError("Failed to update player list, no box for position " + position);
                }

                updatePlayersOnNextTick = true;
            }

            // Listen changes
            if (OnPlayerUserVariables != null)
            {
                OnPlayerUserVariables (userVars, position);
            }
        }

        public int SanitizePosition(int position)
        {
            // In a two-player game the seats are traced as follows: 0 stays 0, 1 becomes 2, and 2
            // or 3 become 0. With any other player count the position is returned unchanged.
            if (numPlayersGame == 2)
            {
                if (position == 1)
                {
                    position = 2;
                }
                else if (position != 0)
                {
                    position = 0;
                }
            }

            return position;
        }

        public int ToTablePosition(int position)
        {
            int toTablePossition;

            // Two-player games use only table spots 0 and 2. Spot 0 goes to the position for which
            // IsLocalPlayerTurn(position) holds.
            if (numPlayersGame == 2)
            {
                toTablePossition = IsLocalPlayerTurn(position) ? 0 : 2;
            }
            else
            {
                toTablePossition = CalculeTablePositionByIndex(position);
            }

            return toTablePossition;
        }

        protected virtual void UpdateTablePositions()
        {
            // Covers all four seats, including hidden boxes, so every entry of playerBoxes must
            // exist.
            for(int i = 0; i < 4; i++)
            {
                playerBoxes[i].GetComponent<WidgetPlayerBox>().TablePosition = ToTablePosition(i);
            }
        }

        private int CalculeTablePositionByIndex(int i)
        {
            // Rotates seats so that the local player's seat becomes 0. For example, with 4 players
            // and the local seat 2, seats 0, 1, 2 and 3 map to 2, 3, 0 and 1.
            int toTablePosition = i - playerPosition;
            if (toTablePosition < 0)
                toTablePosition += numPlayersGame;

            return toTablePosition;
        }

        private void OnExitPlayer(byte position, Room room)
        {
            int lastRoom = gameClient.GetLastJoinedRoom().Id;

            // The box is hidden only when the exit comes from the last joined room.
            if(room.Id == lastRoom) 
            {
                playerBoxes [position].SetActive (false);
            }

            // Recounting before TryToStartGame lets the waiting popup show the new, smaller count.
            UpdateNumPlayersGame ();
            TryToStartGame ();
            PlayerList [position].EmptyUser (position);
            updatePlayersOnNextTick = true;

            if (OnPlayerRemoved != null)
            {
                // The box still holds the leaving player's variables here, because only PlayerList
                // was emptied.
                UserVariables userVars = playerBoxes[position].GetComponent<WidgetPlayerBox>().UserVars;
                OnPlayerRemoved (userVars, position);
            }
        }

        private void OnPlayerStatus(long talsavikId, byte position)
        {
            UpdateNumPlayersGame ();
            TryToStartGame ();

            RequestUserVariablesForPlayer (talsavikId, position);
        }

        private void UpdateNumPlayersGame()
        {
            // Counts every user in the last joined room, not only those whose status has been
            // processed.
            numPlayersGame = gameClient.GetLastJoinedRoom().UserCount;
        }

        /// <summary>
        /// An id of 0 means no Talsavik id is known, so nothing is requested.
        /// </summary>
        private void RequestUserVariablesForPlayer(int playerId, byte position)
        {
            long talsaVikId = gameClient.GetTalsavikId(playerId);

            if(talsaVikId != 0L) 
            {
                RequestUserVariablesForPlayer (talsaVikId, position);
            }
        }

        /// <summary>
        /// The seat travels as text, so seat 2 is sent as "2".
        /// </summary>
        private void RequestUserVariablesForPlayer(long talsavikId, byte position)
        {
            gameClient.RequestUserVariables (talsavikId, position.ToString ());
        }

        private struct PlayerToAdd
        {
            public readonly int PlayerId;
            public readonly byte Position;
            public readonly bool AddPlayer;

            public PlayerToAdd(int pId, byte pos)
            {
                this.PlayerId = pId;
                this.Position = pos;
                this.AddPlayer = !(pId == -1);
            }
        }

        protected override void InitGame(int maxPlayers)
        {
            // InitGame leaves gameStopped true, so OnUpdate keeps the clock idle until StartGame
            // runs.
            base.InitGame (maxPlayers);

            CloseLoading ("PopupCreatingGame");

            UpdateNumPlayersGame ();

            maxPlayersGame = maxPlayers;
            this.gameStarted = false;
            gameStopped = true;
            gameEnded = false;

            // PlayerList is rebuilt with one empty entry per seat, four when called from
            // OnRoomJoin, so it can be indexed by seat.
            PlayerList.Clear ();

            for (int i = 0; i < maxPlayersGame; i++)
            {
                PlayerList.Add ( new UserVariables (i) );
            }

            string gameStarted = gameClient.GetRoomGameStarted ();

            // The game has not started. Players are probably loading in
            if ( gameStarted == null || gameStarted.Equals ( "NEW" ) )
            {
                TryToStartGame ();
            }
            else
            {
                // Joining a game that is already running shows the loading popup. StartGame closes
                // it through ClosePopups.
                ShowLoadingGameDataPopup ();
            }

            // Passes true so the active boxes stop their counters in their initial state.
            StopAllPlayerCounters(true);

            playCountDownAt.Clear ();

            for (int i = 0; i <= 4; i++)
            {
                playCountDownAt.Add (i);
            }

            // Provisional 10 s deadline. StartGame and RestartCounter replace it with one based on
            // roomTimeTurn.
            turnTimeGoal = TimeUtils.CurrentTimeMillis () + 10 * 1000L;
            requestActive = false;

            UpdateRoomVariables();
        }

        protected virtual void PerformTurn ()
        {
            // Clearing the flag lets the next timeout in OnUpdate send a turn-end request again.
            requestActive = false;
        }

        protected void UpdateRoomVariables()
        {
            var room = gameClient.GetLastJoinedRoom ();

            // Without a joined room the current roomTimeTurn is kept.
            if (room == null)
            {
                return;
            }

            RoomVariable roomTimeTurn = room.GetVariable( "timeTurn" );
            if( roomTimeTurn != null )
            {
                // The room value is in milliseconds and is scaled to seconds. For example, 15000
                // gives 15f.
                this.roomTimeTurn = roomTimeTurn.GetInt (10 * 1000) * 0.001f;
            }      
        }

        private void TryToStartGame()
        {
            string gameStarted = gameClient.GetRoomGameStarted ();
            // Don't try to start an already started game
            if ( this.gameStarted || ( gameStarted != null && !gameStarted.Equals ( "NEW" ) ) )
            {
                return;
            }

            // Despite the method's name, it only opens or refreshes the waiting popup. Its loading
            // state is true once the room is full, for example 4 of 4 users, and false for 3 of 4.
            int maxPlayersInRoom = gameClient.GetMaxPlayersInRoom ();

            ShowWaitingUsersPopup(numPlayersGame == maxPlayersInRoom);

        }

        protected virtual void StartGame()
        {
            // The deadline is set before popups close, so the first turn already has a deadline.
            turnTimeGoal = TimeUtils.GetTargetTime ( roomTimeTurn );

            // Closing the waiting popup here is what opens the duel popup and arms the first-turn
            // extra seconds.
            ClosePopups ();
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.CloseManualAbsentPopup();

            this.gameStarted = true;
            gameStopped = false;
            gameEnded = false;

            RoomVariable roundResults = gameClient.GetRoomRoundResults ();

            if (roundResults != null)
            {
                // The base SetRoundPoints returns null, so FinalPoints is null when round results
                // exist and the method is not overridden. Without results FinalPoints is two
                // zeros.
                this.FinalPoints = SetRoundPoints (roundResults);
            }
            else
            {
                this.FinalPoints = new int[2];
            }

            gameClient.IsNewPlayer = false;
            // Needs playerPosition from the local player's status to rotate the seats correctly.
            UpdateTablePositions ();
            RoomVariable gameId = gameClient.GetRoomVariableByName ("idGame");

            if (gameId != null)
            {
                GetChildLabel ("LabelGameId").Map ( l => l.text = $"id: {gameId.Value}" );
            }
        }

        protected virtual void InitialStartGame()
        {
        }

        public virtual void ClosePopups()
        {
            CloseLoadingGameDataPopup ();
            // IsWaitingForUsers is cleared at once only when no waiting popup was open. Otherwise
            // the duel popup clears it later through OnDuelPopupFinished.
            if (!CloseWaitingUsersPopup())
            {
                IsWaitingForUsers = false;
            }
        }

        protected virtual int[] SetRoundPoints(RoomVariable roundResults)
        {
            return null;
        }

        protected virtual void ShowWaitingUsersPopup(bool isLoading)
        {
            // waitingUsersPopup is only assigned in the open callback, so this check stops a
            // second popup from being opened while the first is still being created.
            if ( IsPopupLoading<PopupWaitingUsers>() )
            {
                return;
            }

            if (waitingUsersPopup == null)
            {
                ISFSObject rookieVariables = gameClient.GetRoomVariables("r");
                bool rookieRoom = rookieVariables != null && rookieVariables.GetBool("rookie", false);
                bool rookieShowWaiting = DefaultGameServerSettings.Options.RookieShowWaiting;

                // Rookie rooms show the waiting popup only when the server settings allow it.
                bool canShowWaiting = !rookieRoom || rookieShowWaiting;

                if (!gameStarted && canShowWaiting )
                {
                    this.OpenPopupUnique<PopupWaitingUsers> ( (popup) =>
                    {
                        waitingUsersPopup = popup;
                        waitingUsersPopup.Init (gameClient.GetMaxPlayersInRoom (), gameClient.GetRoomPairs (),
                            gameClient.GetRoomFast(),
                            gameClient.GetRoomRounds(),
                            gameClient.GetRoomMaxPoints(),
                            gameClient.GetRoomBetCoins());
                        waitingUsersPopup.SetLoadingGame ( isLoading );
                    } );
                }
            }
            else if (gameStarted)
            {
                CloseWaitingUsersPopup ();
            }
            else if (waitingUsersPopup != null)
            {
                waitingUsersPopup.SetLoadingGame ( isLoading );
            }
        }

        protected virtual bool CloseWaitingUsersPopup()
        {
            bool isPopupOpen = false;

            // Only a popup that was actually open leads to the duel popup, the first-turn bonus
            // and the InitialStartGame hook.
            if ( IsPopupOpen<PopupWaitingUsers>() )
            {
                ShowGameDuelPopup ();
                firstTurnGameDuelExtraSeconds = true;
                InitialStartGame ();
                isPopupOpen = true;
            }

            ClosePopup<PopupWaitingUsers>();
            // The reference is cleared in every case, so the next ShowWaitingUsersPopup call
            // creates a new popup.
            waitingUsersPopup = null;

            return isPopupOpen;
        }

        private void ShowGameDuelPopup()
        {
            // Two and three players get their own duel popup. Any other count picks the pairs
            // popup or the four-player popup depending on the room's pairs setting.
            if (numPlayersGame == 2)
            {
                this.OpenPopup<PopupGameDuelVs2> ((p) =>
                {
                    p.Init (playerBoxes);
                }, null, null, null);
            }
            else if (numPlayersGame == 3)
            {
                this.OpenPopup<PopupGameDuelVs3> ((p) =>
                {
                    p.Init (playerBoxes);
                }, null, null, null);

            }
            else
            {
                bool isTeamsGame = gameClient.GetRoomPairs();
                if (!isTeamsGame)
                {
                    this.OpenPopup<PopupGameDuelVs4> ((p) =>
                    {
                        p.Init ( playerBoxes );
                    }, null, null, null );
                }
                else
                {
                    this.OpenPopup<PopupGameDuelVsPairs> ((p) =>
                    {
                        p.Init ( playerBoxes );
                    }, null, null, null );
                }

            }
        }

        public virtual void OnDuelPopupFinished()
        {
            IsWaitingForUsers = false;
        }

        protected virtual void ShowLoadingGameDataPopup()
        {
            // Uses the same "LoadingGameDataPopup" id as CloseLoadingGameDataPopup, so the two
            // calls pair up.
            ShowLoading ("PopupLoading.loadingGameData", "LoadingGameDataPopup", null, null, null, true);
        }

        protected void CloseLoadingGameDataPopup()
        {
            CloseLoading("LoadingGameDataPopup");
        }

        // @Override
        protected override void OnRoomJoin()
        {
            base.OnRoomJoin();
            // The scene always sets up four seats, whatever the room's own maximum.
            InitGame(4);
        }

        // ===============================================

        protected void RestartCounter(float elapsedTime)
        {
            RestartCounter<WidgetTimerPlayerBox> (elapsedTime);
        }

        /// <summary>
        /// Each call resets the sounded seconds and the deadline, stops every counter and then
        /// starts the counter of the box at currentTurn. That box must have a T component.
        /// </summary>
        protected virtual void RestartCounter<T>(float elapsedTime) where T : WidgetTimerPlayerBox
        {
            playCountDownAt.Clear ();

            for (int i = 0; i <= 4; i++)
            {
                playCountDownAt.Add (i);
            }

            turnTimeStart = TimeUtils.CurrentTimeMillis ();
            turnTimeGoal = TimeUtils.GetTargetTime ( roomTimeTurn ); 

            StopAllPlayerCounters();

            // On the first turn after the duel popup, the countdown starts 2 s later and gets 4000
            // ms more. For example, a 10 s turn gets a 14 s deadline.
            if (firstTurnGameDuelExtraSeconds)
            {
                this.WaitForSecondAndExec (2f, (_) =>
                {
                    turnTimeGoal += 4 * 1000;
                    firstTurnGameDuelExtraSeconds = false;
                    T comp = playerBoxes [currentTurn].GetComponent<T> ();
                    comp.StartCountdown (true);

                });
                
            }
            else
            {
                T comp = playerBoxes [currentTurn].GetComponent<T> ();
                comp.StartCountdown (true);
            }
            
        }

        protected virtual void StopAllPlayerCounters(bool init = false)
        {
            // Missing and hidden boxes are skipped, so only seated players' counters are stopped.
            foreach (GameObject playerBox in playerBoxes.Where (player => player != null && player.activeSelf))
            {
                playerBox.GetComponent<WidgetPlayerBox>().StopCountdown(init);
            }
        }
    }
}
