/*
 * Runs the client side of a 75-ball bingo room. It reads room, next-game and playing-game status
 * from server room variables and command replies, and switches between a buy widget during store
 * time and a play widget during game time. Playing-game statuses are not applied when they arrive:
 * they are queued and flushed in OnUpdate, sorted by game id and then version, once room,
 * next-game and player status all exist. UpdateWidgetsGameStatus then derives IsStoreTime and
 * pushes the state to both widgets, the chat and the rookie tutorial. End-of-game popups are
 * chosen from the local player's prizes, and closing any of them returns to the buy widget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Bingo;
using Bingo.Settings;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using TaldaRio.Widgets.Toasts;
using PriroVio;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;
using UnityEngine.Purchasing;
using Object = UnityEngine.Object;

namespace TaldaRio.Bingo
{
    /// <summary>
    /// Lifecycle order matters. OnAwake spawns the widgets and adds the store/game-time and toast
    /// listeners. OnStart reads the current room variables. OnUpdate applies queued statuses each
    /// frame. OnDie removes the listeners that OnAwake added.
    /// </summary>
    public class Bingo75GameScene : BingoBaseGameScene
    {
        /// <summary>
        /// Set only through the spawn callback in OnAwake. UpdateWidgetsGameStatus logs and returns
        /// while it is still null.
        /// </summary>
        private Bingo75BuyWidget buyWidget;
        private Bingo75NextSpecialRoundWidget nextSpecialRoundWidget;
        private Bingo75PlayerStatus playerStatus;
        private Bingo75RoomStatus roomStatus;
        /// <summary>
        /// Number of winner groups already seen for normal winners. UpdateChatState compares it
        /// with the current list to find groups it has not yet posted, and UpdateWidgetsGameStatus
        /// refreshes it afterwards. The three fields below do the same for their own winner lists.
        /// </summary>
        private int NumWinner;
        private int NumWinnersSpecial;
        private int NumDoubleBingoWinners;
        private int NumJackpotBingoWinners;
        /// <summary>
        /// Set when the end-of-game popup coroutine starts so it starts only once per move into
        /// store time. Only ShowBuyWidget clears it.
        /// </summary>
        private bool isEndPopupOpening;
        /// <summary>
        /// Nullable so the first assignment to IsStoreTime always raises an event, even when the
        /// first value is false.
        /// </summary>
        private bool? isStoreTime;
        private tk2dTextMesh labelGameId;
        /// <summary>
        /// Player status taken from the client in OnStart. OnUpdate uses it only when no pending
        /// status is waiting, then clears it, so it is applied at most once.
        /// </summary>
        private Bingo75PlayerStatus initialPlayerStatus;
        
        /// <summary>
        /// Playing-game statuses received since the last flush. OnUpdate sorts, filters and clears
        /// it, so statuses rejected as stale are dropped for good.
        /// </summary>
        private List<Bingo75GameStatus> gameStatusQueue = new List<Bingo75GameStatus>();

        /// <summary>
        /// Thrown balls recorded at the last tutorial step. A step fires only when the current ball
        /// count differs from this list's count, which stops it from repeating on every status
        /// update.
        /// </summary>
        private List<int> cacheThrownBalls = new List<int>();
        
        /// <summary>
        /// The cast holds because CreateBingoStatistics always stores a Bingo75Statistics.
        /// </summary>
        public Bingo75Statistics CurrentRoom75Statistics => (Bingo75Statistics) CurrentRoomStatistics;

        public Bingo75PlayWidget playWidget { get; private set; }
        
        /// <summary>
        /// Replaced on every nextGameStatus room variable. playingGameStatus, by contrast, changes
        /// only when OnUpdate applies a queued status.
        /// </summary>
        public Bingo75GameStatus nextGameStatus { get; private set; }
        public Bingo75GameStatus playingGameStatus { get; private set; }
        /// <summary>
        /// The getter returns false until a value is first set. The setter raises
        /// ChangeToStoreTimeEvent or ChangeToGameTimeEvent only on the first set or when the value
        /// actually changes, so setting it repeatedly on every update does not flood listeners.
        /// </summary>
        public bool IsStoreTime
        {
            get { return isStoreTime.GetValueOrDefault(); }
            set
            {
                if (isStoreTime == null || isStoreTime.Value != value)
                {
                    isStoreTime = value;

                    IEvent evt;
                    if (value)
                    {
                        evt = new ChangeToStoreTimeEvent();
                    }
                    else
                    {
                        evt = new ChangeToGameTimeEvent();
                    }

                    PersistentEventManager<GlobalEventManager>.TriggerEvent(evt);
                }
            }
        }

        /// <summary>
        /// bingoGameClient must be assigned before anything else here uses it. Cached room
        /// power-ups and queued calls are cleared so nothing from a previous room carries into this
        /// scene.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            bingoGameClient = gameClient as BingoGameClient;
            bingoGameClient.ClearCachedRoomPowerUps();
            
            playingGameStatus = null;
            
            // The background is spawned as a child of this scene's transform, so it goes away with
            // the scene.
            PrefabSpawner.SpawnAsync<GameObject>(BingoGameClient.GenerateResourcePath("Bingo75RoomBackground"), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), transform);

            playWidget = this.GetChildWidget<Bingo75PlayWidget>("PlayWidget");

            GameObject virtualBuyWidget = GetChildGameObject("VirtualBuyWidget");
            PrefabSpawner.Spawn<Bingo75BuyWidget>(
                BingoGameClient.GenerateResourcePath("Bingo75BuyWidget"),
                BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame),
                virtualBuyWidget.transform, widget => buyWidget = widget
            );
            
            bingoGameClient.ResetQueueCalls();
            // The toast validation subscription is removed in OnDie; without that the toast
            // manager would keep calling into a dead scene.
            PersistentSingleton<ToastManager, ReuseGameObject>.Instance.OnValidateToast += OnValidateToast;
            
            PersistentEventManager<GlobalEventManager>.AddListener<ChangeToStoreTimeEvent>(OnStoreTime);
            PersistentEventManager<GlobalEventManager>.AddListener<ChangeToGameTimeEvent>(OnGameTime);
            
            InitNextSpecialRoundWidget();
            labelGameId = GetChildLabel("LabelGameId");
        }

        /// <summary>
        /// The null guard makes repeated calls harmless; only the first call spawns the widget
        /// under VirtualNextSpecialRound.
        /// </summary>
        private void InitNextSpecialRoundWidget()
        {
            if (nextSpecialRoundWidget != null) return;
            
            GameObject virtualWidget = GetChildGameObject("VirtualNextSpecialRound");
            PrefabSpawner.Spawn<Bingo75NextSpecialRoundWidget>(
                BingoGameClient.GenerateResourcePath("Bingo75NextSpecialRoundWidget"),
                BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame),
                virtualWidget.transform, widget => nextSpecialRoundWidget = widget
            );
        }
        
        protected override void CreateBingoStatistics()
        {
            CurrentRoomStatistics = new Bingo75Statistics();
        }
        
        private void OnStoreTime(ChangeToStoreTimeEvent e)
        {
           
        }
        
        /// <summary>
        /// Moving to game time runs OnGameStarted. Moving to store time runs OnStoreTime, which has
        /// no body.
        /// </summary>
        private void OnGameTime(ChangeToGameTimeEvent e)
        {
            OnGameStarted();
        }
        
        private void OnGameStarted()
        {
            
        }
        
        /// <summary>
        /// The toast manager instance is checked before unsubscribing, so teardown works even when
        /// the manager no longer exists.
        /// </summary>
        protected override void OnDie()
        {
            PersistentEventManager<GlobalEventManager>.RemoveListener<ChangeToStoreTimeEvent>(OnStoreTime);
            PersistentEventManager<GlobalEventManager>.RemoveListener<ChangeToGameTimeEvent>(OnGameTime);

            if (PersistentSingleton<ToastManager, ReuseGameObject>.Instance != null)
            {
                PersistentSingleton<ToastManager, ReuseGameObject>.Instance.OnValidateToast -= OnValidateToast;
            }


            base.OnDie();
        }
        
        /// <summary>
        /// Answers toast validation with IsStoreTime. The result is true only in store time, and
        /// false before IsStoreTime is first set.
        /// </summary>
        private bool OnValidateToast(ToastData toast)
        {
            return IsStoreTime;
        }
        
        /// <summary>
        /// The playing status read here only enters the queue. The widgets show it once OnUpdate
        /// has a player status and flushes the queue. The buy widget is shown first, because store
        /// time is the starting assumption.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            initialPlayerStatus = bingoGameClient.ConsumeLastBingo75PPlayerStatus(RoomName);
            HandleEventRoomStatus(bingoGameClient.GetRoomVariables("roomStatus"));
            HandleEventNextGameStatus(bingoGameClient.GetRoomVariables("nextGameStatus"));
            HandleEventPlayingGameStatus(bingoGameClient.GetRoomVariables("playingGameStatus"));

            ShowBuyWidget();

            this.WithScene<Bingo75GameScene>(s =>
            {
                CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.GAME_JOIN,s.CurrentRoom75Statistics.BuildBingoGameDecisionsClientData());
            });
            
            // A player arriving from another game scene outside the rookie room gets the
            // help-button tutorial step, which closes after 5 seconds. Everyone else goes to
            // PlayStoreTutorial, which does nothing unless this is rookie75 entered from the
            // lobby.
            if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType == Scene.SceneType.Game && !bingoGameClient.IsInRookieRoom())
            {
                ClosePopup<PopupBingo75Tutorial>();
                Button buttonHelp = GetChildButton("ButtonHelp");
                StartCoroutine(OpenTutorialPopup(new[] { buttonHelp.gameObject }, "bingo75step9", 8, true, 5f));
            }
            else
            {
                PlayStoreTutorial();
            }
        }
        
        /// <summary>
        /// Returns -1 while no player status has been received.
        /// </summary>
        public int GetStep()
        {
            if (playerStatus != null)
                return playerStatus.Step;
            else
                return -1;
        }
        
        /// <summary>
        /// Every event except powerUp shares OnEventReceived. powerUp first clears the power-up
        /// wait flag through OnBingo75PowerUpReceived.
        /// </summary>
        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            SubscribeToServerEvent("bingo75.addPlayer", OnEventReceived);
            SubscribeToServerEvent("bingo75.markNumber", OnEventReceived);
            SubscribeToServerEvent("bingo75.markNumbers", OnEventReceived);
            SubscribeToServerEvent("bingo75.callBingo", OnEventReceived);
            SubscribeToServerEvent("bingo75.powerUp", OnBingo75PowerUpReceived);
            SubscribeToServerEvent("bingo75.powerUpReset", OnEventReceived);
        }

        /// <summary>
        /// Removes handlers by event name. The list covers those registered in
        /// RegisterServerCommands plus bingo75.playerStatus.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            UnsubscribeToServerEvent("bingo75.playerStatus");
            UnsubscribeToServerEvent("bingo75.addPlayer");
            UnsubscribeToServerEvent("bingo75.markNumber");
            UnsubscribeToServerEvent("bingo75.markNumbers");
            UnsubscribeToServerEvent("bingo75.callBingo");
            UnsubscribeToServerEvent("bingo75.powerUp");
            UnsubscribeToServerEvent("bingo75.powerUpReset");
        }

        /// <summary>
        /// Re-reads only roomStatus and refreshes the widgets without taking a player status from
        /// the playing game status.
        /// </summary>
        protected override void RefreshScene()
        {
            Debug.LogError("refresh");
            var roomStatus = gameClient.GetGameRoomVariables("roomStatus");
            if (roomStatus != null)
            {
                Debug.LogError("not null");
                HandleEventRoomStatus(roomStatus);
                UpdateWidgetsGameStatus(false);
            }
        }

        /// <summary>
        /// Variables from a different room than the client's current one clear the cached power-ups
        /// and are otherwise ignored.
        /// </summary>
        protected override void OnRoomChangedVariable(RoomVariable var, string varName)
        {
            if (!RoomName.Equals(bingoGameClient.GetRoomName()))
            {
                bingoGameClient.ClearCachedRoomPowerUps();
                return;
            }

            var update = false;

            // Names are matched with Contains, and the first match wins. A playingGameStatus
            // change sets no update flag because it is only queued; OnUpdate applies it and
            // refreshes the widgets itself.
            if (varName.Contains("roomStatus"))
            {
                HandleEventRoomStatus(var.GetSFSObjectValue());
                update = true;
            }
            else if (varName.Contains("nextGameStatus"))
            {
                HandleEventNextGameStatus(var.GetSFSObjectValue());
                update = true;
            }
            else if (varName.Contains("playingGameStatus"))
            {
                HandleEventPlayingGameStatus(var.GetSFSObjectValue());
            }

            if (update)
            {
                UpdateWidgetsGameStatus(false);
            }
        }

        private void HandleEventRoomStatus(ISFSObject roomStatus)
        {
            this.roomStatus = new Bingo75RoomStatus(roomStatus);
        }

        private void HandleEventNextGameStatus(ISFSObject nextGameStatus)
        {
            this.nextGameStatus = new Bingo75GameStatus(nextGameStatus);
        }

        
        /// <summary>
        /// playerStatus is attached to the new game status so that applying that status later also
        /// replaces the scene's player status. The label shows the id of the most recently queued
        /// game, which can be ahead of the game on screen.
        /// </summary>
        private void HandleEventPlayingGameStatus(ISFSObject playingGameStatus, Bingo75PlayerStatus playerStatus = null)
        {
            PSLog.L(BingoLogCategories.Bingo75)(PSLog.Format(BingoLogCategories.Bingo75,"ADD PLAYING GAMESTATUS TO QUEUE: {0}", () => new object[]{playingGameStatus.GetDump()})); 
            var gameStatus = new Bingo75GameStatus(playingGameStatus);
            gameStatus.UpdatePlayerStatus(playerStatus);
            
            gameStatusQueue.Add(gameStatus);
            labelGameId.Map(l => l.text = string.Format($"id: {gameStatus.GameId}"));
        }


        /// <summary>
        /// Runs every frame. It first picks up any pending player status for this room, unless the
        /// client is paused, and then flushes the queued game statuses.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance && !PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsPausedInProgress)
            {
                var pendingPlayerStatus = bingoGameClient.GetPendingPlayerStatus(RoomName);
                // Falls back to the status from OnStart only when the client has nothing pending
                // for this room.
                if (pendingPlayerStatus == null && initialPlayerStatus != null)
                {
                    pendingPlayerStatus = initialPlayerStatus;
                }
                if (pendingPlayerStatus != null)
                {
                    OnPlayerStatus(pendingPlayerStatus);
                    // Cleared after use so the initial status never overrides a later one.
                    initialPlayerStatus = null;
                }
            }

            // Until all three statuses are known nothing is applied, and gameStatusQueue keeps
            // growing.
            if (roomStatus == null || nextGameStatus == null || playerStatus == null)
            {
                return;
            }
      
            if (gameStatusQueue.Count > 0)
            {
                // The flush waits while a sent event has no answer yet. The wait ends anyway once
                // more milliseconds than Bingo75MaxGameStatusTimeout have passed since the last
                // send. For example, with a 3000 ms timeout and the last send 3500 ms ago, the
                // queue is flushed.
                if (!bingoGameClient.EventWaitingResponse || TimeUtils.CurrentTimeMillis() - bingoGameClient.GetLastEventSentTime() > BingoGameServerSettings.Instance.Bingo75MaxGameStatusTimeout)
                {
                    var wasWaitingResponse = bingoGameClient.EventWaitingResponse;
                    // Cleared here so that a timed-out wait does not block the next flush as well.
                    bingoGameClient.EventWaitingResponse = false;
                    
                    // Sorting lets the version check below see statuses in order. For example,
                    // (game 5 v2), (game 4 v9), (game 5 v1) becomes (4,9), (5,1), (5,2), and each
                    // one is applied in turn if it is not older than the current status.
                    gameStatusQueue = gameStatusQueue
                        .OrderBy(c => c.GameId)
                        .ThenBy(n => n.Version).ToList();
                    
                    for (var i = 0; i < gameStatusQueue.Count; i++)
                    {
                        // A status is applied when it belongs to a newer game, or to the current
                        // game with an equal or higher version. Repeats of the same version still
                        // pass, and each one triggers a full widget update.
                        if (playingGameStatus == null || gameStatusQueue[i].GameId > playingGameStatus.GameId || (gameStatusQueue[i].GameId == playingGameStatus.GameId && gameStatusQueue[i].Version >= playingGameStatus.Version))
                        {
                                playingGameStatus = gameStatusQueue[i];
                                if (bingoGameClient.EventWaitingResponse) PSLog.E(BingoLogCategories.Bingo75)(PSLog.Format(BingoLogCategories.Bingo75,"UPDATE WIDGET GAMESTATUS: EVENTWAITINGRESPONSE: {0}, playingGameStatus: {1}", () => new object[]{wasWaitingResponse, playingGameStatus.Version}));
                                else PSLog.L(BingoLogCategories.Bingo75)(PSLog.Format(BingoLogCategories.Bingo75,"UPDATE WIDGET GAMESTATUS: EVENTWAITINGRESPONSE: {0}, playingGameStatus: {1}", () => new object[]{wasWaitingResponse, playingGameStatus.Version}));
                                UpdateWidgetsGameStatus(true);
                        }
                    }
                    
                    gameStatusQueue.Clear();
                }
            }
        }

        /// <summary>
        /// With special set, only special-round prizes count. Otherwise the normal, double-bingo
        /// and jackpot-bingo prizes are added together. Only the local player's entries count in
        /// either case.
        /// </summary>
        private long PrizeWinner(bool special = false)
        {
            return special ? GetPrizeWinner(playingGameStatus.WinnersSpecial) : GetPrizeWinner(playingGameStatus.Winners) + GetPrizeWinner(playingGameStatus.WinnersDoubleBingo) + GetPrizeWinner(playingGameStatus.WinnersJackpotBingo);
        }

        /// <summary>
        /// Each outer entry is one group of winners. Every entry whose IdUser is the local player
        /// adds its prize, so a player listed in two groups gets both. A null or empty list gives
        /// 0.
        /// </summary>
        private long GetPrizeWinner(List<List<Bingo75Winner>> winners)
        {
            long prize = 0;
            if (winners != null && winners.Count > 0)
            {
                for (var i = 0; i < winners.Count; i++)
                {
                    var winner = winners[i];
                    for (var j = 0; j < winner.Count; j++)
                    {
                        if (gameClient.GetPlayerTalsavikId() == winner[j].IdUser)
                        {
                            prize += winner[j].Prize;
                        }
                    }
                }
            }

            return prize;
        }

        /// <summary>
        /// Uses the default reset=true, so the power-up wait is also cleared when the widgets are
        /// refreshed.
        /// </summary>
        private void ResetPlayerStatus()
        {
            playerStatus.ResetPlayerStatus();
            UpdateWidgetsPlayerStatus();
        }

        /// <summary>
        /// In rookie75 the winner popup is left open; the loser and special-round popups are closed
        /// in every room.
        /// </summary>
        public void ClosePopups()
        {
            if (IsPopupOpen<PopupBingo75EndGameWinner>() && !RoomName.Equals("rookie75"))
            {
                ClosePopup<PopupBingo75EndGameWinner>();
            }

            if (IsPopupOpen<PopupBingo75EndGameLoser>())
            {
                ClosePopup<PopupBingo75EndGameLoser>();
            }

            if (IsPopupOpen<PopupBingo75SpecialRound>())
            {
                ClosePopup<PopupBingo75SpecialRound>();
            }
        }
        
        /// <summary>
        /// Central refresh. updatePlayerStatus is true only from the queue flush in OnUpdate, which
        /// is the only path that takes the player status embedded in the game status.
        /// </summary>
        private void UpdateWidgetsGameStatus(bool updatePlayerStatus = false)
        {
            if (buyWidget == null || playWidget == null)
            {
                PSLog.E(BingoLogCategories.Game, buyWidget == null)(PSLog.Format("buyWidget is null! Fix game scene!"));
                PSLog.E(BingoLogCategories.Game, playWidget == null)(PSLog.Format("playWidget is null! Fix game scene!"));
                return;
            }

            // Without an applied playing status there is nothing to show yet.
            if (playingGameStatus == null || buyWidget == null || playWidget == null)
            {
                return;
            }
        
            //Cerramos popups que puedan estar abiertos
            if (playingGameStatus.State == "NEW")
            {
                ClosePopups();
            }

            // If the embedded player status carries an error, the player widgets are refreshed
            // with reset, which also clears the power-up wait.
            if (updatePlayerStatus && playingGameStatus.PlayerStatus != null)
            {
                playerStatus = playingGameStatus.PlayerStatus;
            
                UpdateWidgetsPlayerStatus(playingGameStatus.PlayerStatus.Error != null);
                
            }
            
            if (roomStatus == null || nextGameStatus == null || playerStatus == null)
            {
                return;
            }

            //Si es una jugada especial
            if (playingGameStatus.State == "SPECIAL_ROUND" && playerStatus.GameId == playingGameStatus.GameId && PrizeWinner() == 0)
            {
                ResetPlayerStatus();
            }

            // Store time holds if the room is in STORE_TIMER or STORE_NO_CARDS, or the game is
            // finished or at the end of the drum. It also holds if the room is PLAYING while the
            // game is NEW or PLAYING_ALLOW_PLAYERS and the player has no cards, or if the player's
            // game id differs from the playing game's. For example, a PLAYING room with a NEW game
            // and zero cards gives store time.
            IsStoreTime = (roomStatus.State == "STORE_TIMER" || roomStatus.State == "STORE_NO_CARDS") || (playingGameStatus.State == "FINISHED" || playingGameStatus.State == "END_DRUM ") || ((roomStatus.State == "PLAYING" && (playingGameStatus.State == "PLAYING_ALLOW_PLAYERS" || playingGameStatus.State == "NEW") && (playerStatus.Cards == null || playerStatus.Cards.Count == 0) || playerStatus.GameId != playingGameStatus.GameId));
            
            // Cards stay enabled in game time. They are also enabled in store states where buying
            // applies: the store timer, no cards, or a game that is new or still allowing players.
            var cardsEnabled = !IsStoreTime || (roomStatus.State == "STORE_NO_CARDS"  || roomStatus.State == "STORE_TIMER" || playingGameStatus.State == "PLAYING_ALLOW_PLAYERS" || playingGameStatus.State == "NEW");
            if (nextSpecialRoundWidget != null)
            {
                nextSpecialRoundWidget.UpdateRoomStatus(roomStatus, cardsEnabled);
            }
            
            // This branch runs on the move from play to store time. Queued calls are reset and the
            // end popup is delayed by one ball interval when auto mark is on, for example 2500 ms
            // per ball gives a 2.5 second delay.
            if (IsStoreTime && !buyWidget.IsActive() && !isEndPopupOpening)
            {
                isEndPopupOpening = true;
                bingoGameClient.ResetQueueCalls();
                StartCoroutine(ShowEndGamePopup(playingGameStatus.AutoMark ? playingGameStatus.MsPerBall / 1000f : 0f));
            }
            else if (!IsStoreTime && buyWidget.IsActive())
            {
                ShowPlayWidget();
                playWidget.PlayOpenCardsAnimation();
                playWidget.ShowCardsPowerUps();
            }

            playWidget.UpdateGameStatus(roomStatus, playingGameStatus, nextGameStatus, IsStoreTime, cardsEnabled);
            buyWidget.UpdateGameStatus(playerStatus, roomStatus, playingGameStatus, nextGameStatus, cardsEnabled);

            // Must run before the winner counts below are refreshed, because it compares the old
            // counts with the new lists to find winners not yet posted.
            UpdateChatState();
            //Update winners counting

            NumWinner = playingGameStatus.Winners.Count;
            NumWinnersSpecial = playingGameStatus.WinnersSpecial.Count;
            NumDoubleBingoWinners = playingGameStatus.WinnersDoubleBingo.Count;
            NumJackpotBingoWinners = playingGameStatus.WinnersJackpotBingo.Count;

            PlayGameTutorial();
        }

        /// <summary>
        /// Does nothing if an end popup is already open. In that case isEndPopupOpening stays true
        /// until something calls ShowBuyWidget.
        /// </summary>
        private IEnumerator ShowEndGamePopup(float delayTime)
        {
            isEndPopupOpening = true;
            if (delayTime > 0)
            {
                yield return new WaitForSeconds(delayTime);
            }

            if (!IsPopupOpen<PopupBingo75EndGameWinner>() && !IsPopupOpen<PopupBingo75EndGameLoser>())
            {
                // In a special round only the special prize counts here. Otherwise the sum of the
                // normal, double and jackpot prizes is used.
                var reward = PrizeWinner(playingGameStatus.SpecialRound);
                // Power-up results are passed to the popup only when the play widget reports a
                // power-up in use; otherwise the popup gets null.
                var usedPowerUp = playWidget.HasPowerUpLoader();
                var playerPowerUpGame = usedPowerUp == null ? null : playWidget.UpdateTotalSlotsMarked(usedPowerUp);
                
                if (reward > 0)
                {
                    if (playingGameStatus.SpecialRound)
                    {
                        // Only a special-round win triggers vibration. Both winner popups return
                        // to the buy widget when closed.
                        OpenPopupUnique<PopupBingo75EndGameWinner>(
                            $"Bingo/Prefabs/Popups/Bingo75/{RoomName.ToTitleCase()}",
                            popup =>
                            {
                                popup.Init(reward, !playingGameStatus.SpecialRound ? playingGameStatus.BingoPrizeCurrencyType : playingGameStatus.BingoSpecialPrizeCurrencyType, playingGameStatus.SpecialRound, playerPowerUpGame);
                                popup.OnClosed += self =>
                                {
                                    ShowBuyWidget();
                                };
                            },
                            null);  
                        PSPluginController.Instance.VibrationController.Vibrate(5);
                    }
                    else
                    {
                        OpenPopupUnique<PopupBingo75EndGameWinner>(
                            $"Bingo/Prefabs/Popups/Bingo75/{RoomName.ToTitleCase()}",
                            popup =>
                            {
                                popup.Init(reward, !playingGameStatus.SpecialRound ? playingGameStatus.BingoPrizeCurrencyType : playingGameStatus.BingoSpecialPrizeCurrencyType, playingGameStatus.SpecialRound, playerPowerUpGame);
                                popup.OnClosed += self =>
                                {
                                    ShowBuyWidget();
                                };
                            },
                            null);  
                    }
                }
                else if (playingGameStatus.SpecialRound && PrizeWinner() > 0)
                {
                    if (playingGameStatus.WinnersSpecial != null && playingGameStatus.WinnersSpecial.Count > 0)
                    {
                        OpenPopupUnique<PopupBingo75EndGameLoser>(
                            $"Bingo/Prefabs/Popups/Bingo75/{RoomName.ToTitleCase()}",
                            popup =>
                            {
                                popup.Init(true, true, playerPowerUpGame);
                                popup.OnClosed += self =>
                                {
                                    ShowBuyWidget();
                                };
                            },
                            null);  
                    }
                    else
                    {
                        OpenPopupUnique<PopupBingo75EndGameLoser>(
                            $"Bingo/Prefabs/Popups/Bingo75/{RoomName.ToTitleCase()}",
                            popup =>
                            {
                                popup.Init(true, false, playerPowerUpGame);
                                popup.OnClosed += self =>
                                {
                                    ShowBuyWidget();
                                };
                            },
                            null);  
                    }
                }
                else
                {
                    // This branch covers every other case, a player with no prize, and shows the
                    // plain loser popup.
                    OpenPopupUnique<PopupBingo75EndGameLoser>(
                        $"Bingo/Prefabs/Popups/Bingo75/{RoomName.ToTitleCase()}",
                        popup =>
                        {
                            popup.Init(false, false, playerPowerUpGame);
                            popup.OnClosed += self =>
                            {
                                ShowBuyWidget();
                            };
                        },
                        null);  
                }
            }
        }

        /// <summary>
        /// The locale key is built from the current room name and the power-up uid. Returns an
        /// empty string when the client is missing or is not a BingoGameClient.
        /// </summary>
        public static string GetPowerUpName(string Uid)
        {
            var client = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance as BingoGameClient;
            return client != null ? Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("Bingo75GameScene.PowerUp.{0}.{1}.Title", client.GetRoomName(), Uid)) : string.Empty;
        }

        /// <summary>
        /// inGame chooses the InGameDescription key over Description within the same room and uid
        /// path.
        /// </summary>
        public static string GetPowerUpDescription(string Uid, bool inGame)
        {
            var client = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance as BingoGameClient;
            var key = inGame ? "InGameDescription" : "Description";
            return client != null ? Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("Bingo75GameScene.PowerUp.{0}.{1}.{2}", client.GetRoomName(), Uid, key)) : string.Empty;
        }
        
        /// <summary>
        /// Each winner list holds groups of winners. When a list has more groups than its counter,
        /// only its newest group is posted to the chat. Nothing is posted while there is no chat
        /// widget.
        /// </summary>
        private void UpdateChatState()
        {
            if (ChatWidget != null)
            {
                if (NumWinner < playingGameStatus.Winners.Count)
                {
                    var lastWinners = playingGameStatus.Winners.GetLastOrDefault();
                    EnqeueWinnerMessages(lastWinners, string.Empty);
                    NumWinner = lastWinners.Count;
                }

                if (NumWinnersSpecial < playingGameStatus.WinnersSpecial.Count)
                {
                    var lastWinners = playingGameStatus.WinnersSpecial.GetLastOrDefault();
                    EnqeueWinnerMessages(lastWinners, "Special");
                    NumWinnersSpecial = lastWinners.Count;
                }

                if (NumDoubleBingoWinners < playingGameStatus.WinnersDoubleBingo.Count)
                {
                    var lastWinners = playingGameStatus.WinnersDoubleBingo.GetLastOrDefault();
                    EnqeueWinnerMessages(lastWinners, "DoubleBingo");
                    NumDoubleBingoWinners = lastWinners.Count;
                }

                if (NumJackpotBingoWinners < playingGameStatus.WinnersJackpotBingo.Count)
                {
                    var lastWinners = playingGameStatus.WinnersJackpotBingo.GetLastOrDefault();
                    EnqeueWinnerMessages(lastWinners, "JackpotBingo");
                    NumJackpotBingoWinners = lastWinners.Count;
                }
            }
        }
        
        /// <summary>
        /// The locale key suffix is the special label, which is empty for normal winners. Winners
        /// who used a power-up get the WithPowerup variant with the power-up's name. Any non-empty
        /// label, including DoubleBingo and JackpotBingo, gets the lighter yellow background.
        /// </summary>
        private void EnqeueWinnerMessages(List<Bingo75Winner> winners, string special)
        {
            foreach (var winner in winners)
            {
                ChatWidget.AddNewMessage(new WidgetChat.LoggedChatMessage
                {
                    Message = !string.IsNullOrEmpty(winner.PowerUpUID) ? Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("Bingo75GameScene.Chat.{0}.Winner{1}WithPowerup", RoomName.ToTitleCase(), special), GetPowerUpName(winner.PowerUpUID)) : Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("Bingo75GameScene.Chat.{0}.Winner{1}", RoomName.ToTitleCase(), special)),
                    SenderName = winner.Nickname,
                    SenderID = winner.IdUser,
                    Locale = Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode,
                    IsLobbyMessage = false,
                    Type = WidgetChat.ChatMessageType.UserMessage,
                    TextColor = Color.black,
                    BackgroundColor = !string.IsNullOrEmpty(special) ? new Color32(255, 238, 0, 255) : new Color32(252, 199, 0, 255),
                    Device = ProjectSettings.DeviceType.Unknown
                });
            }
        }

        /// <summary>
        /// Clearing isEndPopupOpening here, called from every end popup's close, is what allows the
        /// next move into store time to open a new end popup.
        /// </summary>
        private void ShowBuyWidget()
        {
            if (buyWidget)
            {
                buyWidget.Show(true);
            }

            isEndPopupOpening = false;
            
            if (playWidget)
            {
                playWidget.Show(false);
            }
        }

        /// <summary>
        /// The GAME_START decision point is raised each time the play widget is shown.
        /// </summary>
        private void ShowPlayWidget()
        {
            if (buyWidget)
            {
                buyWidget.Show(false);
            }

            if (playWidget)
            {
                playWidget.Show(true);
            }
            
            this.WithScene<Bingo75GameScene>( s =>
            {
                CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.GAME_START, s.CurrentRoom75Statistics.BuildBingoGameDecisionsClientData());
            });
        }

        /// <summary>
        /// Called from OnUpdate with the pending or initial status. A null status is stored and
        /// nothing is refreshed. Otherwise the player widgets and the game status are both
        /// refreshed, without reset.
        /// </summary>
        private void OnPlayerStatus(Bingo75PlayerStatus status)
        {
            playerStatus = status;

            if (playerStatus == null)
            {
               return;
            }
            
            UpdateWidgetsPlayerStatus(false);
            UpdatePlayerStatus(false);
        }

        /// <summary>
        /// Clears the power-up wait flag before the normal event handling.
        /// </summary>
        private void OnBingo75PowerUpReceived(ServerCommand command)
        {
            WaitForPowerUpResponse(false);
            OnEventReceived(command);
        }

        /// <summary>
        /// Replies for a room other than the client's current one are ignored. The reply's status
        /// and optional error are turned into one Bingo75PlayerStatus.
        /// </summary>
        private void OnEventReceived(ServerCommand command)
        {
            if (!RoomName.Equals(bingoGameClient.GetRoomName()))
            {
                return;
            }
            
            var eventBase = command.SmartFoxEvent;
            var parameters = (SFSObject)eventBase.Params["params"];
            var playerStatus = parameters.GetSFSObject("status");
            var error = parameters.GetSFSObject("error");
            Bingo75Error errorModel = null;
            if (error != null)
            {
                errorModel = new Bingo75Error(error);
                   
                // Admins see the localized exception plus the raw server message. Other players
                // see only typed errors, not Unknown ones. Queued calls are reset in both cases.
                if (gameClient.IsPlayerAdmin())
                {
                    ShowErrorMessage(string.Format("{0}\n{1}", Locales.Instance.Get(string.Format("Bingo75Error.{0}\n", errorModel.Exception)), errorModel.Message));
                }
                else if (errorModel.Exception != Bingo75Error.ErrorType.Unknown)
                {
                    ShowErrorMessage(string.Format("Bingo75Error.{0}", errorModel.Exception), PopupError.FeedbackType.Error, true);
                }
                bingoGameClient.ResetQueueCalls();
                
                PSLog.E(BingoLogCategories.Bingo75)(PSLog.Format(BingoLogCategories.Bingo75,"EVENT WITH ERROR RECEIVED: {0}", ()=>new object[]{parameters.GetDump()}));
            }
            else
            {
                PSLog.L(BingoLogCategories.Bingo75)(PSLog.Format(BingoLogCategories.Bingo75,"EVENT RECEIVED: {0}", ()=>new object[]{parameters.GetDump()}));
                
            }

            // Built even when an error arrived, so the error travels with the status to the
            // widgets.
            var bingoPlayerStatus = new Bingo75PlayerStatus(playerStatus, bingoGameClient.GetCachedRoomPowerUps());
            bingoPlayerStatus.UpdateError(errorModel);
            
            var gameStatus = parameters.GetSFSObject("gameStatus");
            
            // When the reply includes a game status, the player status is queued with it and
            // applied by OnUpdate. Otherwise it is applied immediately, with a reset when an error
            // arrived.
            if (gameStatus != null)
            {
                HandleEventPlayingGameStatus(gameStatus, bingoPlayerStatus);
            }
            else
            {
                this.playerStatus = bingoPlayerStatus;
                UpdatePlayerStatus(errorModel != null);
            }
            
            // Clearing the flag lets OnUpdate flush the queue on the next frame instead of waiting
            // for the timeout.
            bingoGameClient.EventWaitingResponse = false;
        }

        /// <summary>
        /// Refreshes the game status first, without taking the embedded player status, and then the
        /// player widgets with the given reset.
        /// </summary>
        public void UpdatePlayerStatus(bool reset)
        {
            UpdateWidgetsGameStatus();
            UpdateWidgetsPlayerStatus(reset);
        }

        /// <summary>
        /// Expects playerStatus and both widgets to be set. With reset, the power-up wait is
        /// cleared before the widgets redraw.
        /// </summary>
        private void UpdateWidgetsPlayerStatus(bool reset = true)
        { 
            PSLog.L(BingoLogCategories.Bingo75)(PSLog.Format(BingoLogCategories.Bingo75,"UPDATE DEL PLAYER STATUS EN WIDGETS: Reset: {0}, dump: {1}", ()=> new object[]{reset, playerStatus.GetDump()}));
            if (reset)
            {
                WaitForPowerUpResponse(false);
            }
 
            playWidget.UpdatePlayerStatus(playerStatus, reset);
            buyWidget.UpdatePlayerStatus(playerStatus);
        }

        /// <summary>
        /// Returning false in the rookie room leaves the back press unhandled. During a game, with
        /// the buy widget hidden, exit needs confirmation and records GAME_LEAVE. In store time the
        /// scene exits straight away.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (bingoGameClient.IsInRookieRoom())
            {
                return false;
            }

            if (!buyWidget.IsActive())
            {
                ShowDialog("Bingo75ExitGame.Title", "Bingo75ExitGame.Message", r =>
                {
                    if (r != PopupGeneric.ResultCode.Ok) return;
                    
                    CampaignManager.Instance.LastGameResult = CampaignManager.DecisionPoint.GAME_LEAVE;
                    gameClient.RequestExitRoom(gameStopped);
                }, true);
            }
            else
            {
                gameClient.RequestExitRoom(gameStopped);
            }
            return true;
        }

        /// <summary>
        /// The flag is stored on the client. Only a true value also puts the play widget into its
        /// waiting display.
        /// </summary>
        public void WaitForPowerUpResponse(bool wait)
        {
            bingoGameClient.WaitingForPowerUpResponse = wait;
            if (wait)
            {
                playWidget.WaitForPowerUpResponse();
            }
        }

        public void OnPowerUpPressed(Bingo75PowerUp powerUp)
        {
            playWidget.OnPowerUpPressed(powerUp);
        }

        /// <summary>
        /// The base welcome plays only while the statuses are not yet known, or in store time when
        /// the game is not allowing players and the buy widget's timer is not running.
        /// </summary>
        protected override void PlayWelcome(bool initialLogin)
        {
            if (roomStatus == null || playingGameStatus == null ||
                (IsStoreTime && 
                 (!playingGameStatus.State.Equals("PLAYING_ALLOW_PLAYERS") &&
                  buyWidget != null && !buyWidget.TimerWidget.Running)))
            {
                base.PlayWelcome(initialLogin);
            }
        }

        public void CheckLastBallHalo()
        {
            playWidget.CheckLastBallHalo();
        }

        #region NEW_POP_UPS
        /// <summary>
        /// Waits openDelay, opens the tagged tutorial step, then waits autoCloseTime. If autoClose
        /// is set and a tutorial popup is still open, it closes the step with this tag.
        /// preAutoCloseAction is handed to the popup; the tutorial chain in PlayGameTutorial uses
        /// it to start the next step.
        /// </summary>
        private IEnumerator OpenTutorialPopup(GameObject[] objectsToHighlight, string tag, int step, bool autoClose = false, float autoCloseTime = 0f, Action preAutoCloseAction = null, float openDelay = 0f)
        {
            yield return new WaitForSeconds(openDelay);
            
            OpenPopupUnique<PopupBingo75Tutorial>(
                "Bingo/Prefabs/Popups",
                popup =>
                {
                    popup.Init(objectsToHighlight, step, preAutoCloseAction);
                },
                popupTag: tag);

            yield return new WaitForSeconds(autoCloseTime);
            if (autoClose && IsPopupOpen<PopupBingo75Tutorial>())
            {
                ClosePopup<PopupBingo75Tutorial>(tag);
            }
        }

        private void PlayStoreTutorial()
        {
            // The store tutorial runs only in rookie75 when entered from the lobby. It turns off
            // input on the navigation and buy buttons so the player follows the steps.
            if (RoomName.Equals("rookie75") && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType == Scene.SceneType.Lobby)
            {
                GetChildButton("ButtonExitGame")?.Map(b => b.HasInput = false);
                GetChildButton("ButtonHelp")?.Map(b => b.HasInput = false);
                GetChildButton("SpriteRemoteUserAvatar")?.Map(b => b.HasInput = false);
                GetChildButton("ButtonCoins")?.Map(b => b.HasInput = false);
                GetChildButton("ButtonCredits")?.Map(b => b.HasInput = false);
                GetChildButton("MenuMetroButton(Clone)")?.Map(b => b.HasInput = false);
                for (var i = 1; i <= 4; i++)
                {
                    GetChildButton($"ButtonBuy{i}")?.Map(b => b.HasInput = false);
                }
                
                var buyPowerUpUnavailable = GetChildButton("Bingo75BuyStorePowerUpWidget(Clone)");
                var powerUpManager = GetChildGameObject("PowerUpsBuyManager");

                GameObject[] objectsToHighlight = { powerUpManager };
                StartCoroutine(OpenTutorialPopup(objectsToHighlight, "bingo75step1", 0));

                // Touching the unavailable power-up purchase advances from step 1 to step 2, which
                // highlights the timer. This happens only while still in the rookie room.
                buyPowerUpUnavailable.OnTouched += obj =>
                {
                    if (!bingoGameClient.IsInRookieRoom()) return;
                   
                    var timer = GetChildGameObject("TimerClock");
                    objectsToHighlight = new[] { timer };
                    ClosePopup<PopupBingo75Tutorial>("bingo75step1");
                    
                    StartCoroutine(OpenTutorialPopup(objectsToHighlight, "bingo75step2", 1));
                };
            }
        }
        
        /// <summary>
        /// Runs only in the rookie room and only while nobody has won. The first winner closes any
        /// tutorial popup. Each branch records the thrown balls so a step fires once per new ball
        /// count.
        /// </summary>
        private void PlayGameTutorial()
        {
            if (!bingoGameClient.IsInRookieRoom())
            {
                return;
            }
            
            if (playingGameStatus.Winners.Count == 0)
            {
                // The first update in game time with step 2 still open starts a chain. Step 3
                // closes after 8 seconds and opens step 4, and step 4's closing action requests
                // marking number -1.
                if (!IsStoreTime && IsPopupOpen<PopupBingo75Tutorial>("bingo75step2"))
                {
                    var bingo = GetChildGameObject("LabelRemainingBingos");
                    var patterns = GetChildGameObject("WidgetPatterns");

                    ClosePopup<PopupBingo75Tutorial>("bingo75step2");
                    StartCoroutine(OpenTutorialPopup(new[] { bingo, patterns }, "bingo75step3", 2, true, 8f, () =>
                    {
                        var powerUpContent = GetChildGameObject("ContentPowerUp");
                        StartCoroutine(OpenTutorialPopup(new[] { powerUpContent }, "bingo75step4", 3, true, 7f, () =>
                        {
                            bingoGameClient.RequestBingo75MarkNumber(-1);
                        }));
                    })); 
                    
                    cacheThrownBalls = playingGameStatus.ThrownBalls.ToList();
                } 
                else if (playingGameStatus.ThrownBalls.Length == 6 && cacheThrownBalls.Count != playingGameStatus.ThrownBalls.Length )
                {
                    var powerUpContent = GetChildGameObject("ContentPowerUp");
                    ClosePopup<PopupBingo75Tutorial>();
                    StartCoroutine(OpenTutorialPopup(new [] {powerUpContent}, "bingo75step6", 5));
                    cacheThrownBalls = playingGameStatus.ThrownBalls.ToList();

                    var slots = Object.FindObjectsOfType<Bingo75CardSlotWidget>();
                  
                    var goodSlot = new Bingo75CardSlotWidget();
                    // If several slots are hot, the last one found is used.
                    for (var i = 0; i < slots.Length; i++)
                    {
                        if (slots[i].IsHotSlotActive())
                            goodSlot = slots[i];
                    }

                    var buttonPowerup = GetChildButton("ButtonPowerUp");
                    buttonPowerup?.Map(b =>
                    {
                        b.OnTouched += delegate 
                        {
                            if (bingoGameClient.IsInRookieRoom())
                            {
                                ClosePopup<PopupBingo75Tutorial>();
                                StartCoroutine(OpenTutorialPopup(new[] {goodSlot.gameObject}, "bingo75step7", 6));
                            }
                        };
                    });

                    goodSlot.Map(b =>
                    {
                        b.OnTouched += delegate 
                        {
                            if (bingoGameClient.IsInRookieRoom())
                            {
                                ClosePopup<PopupBingo75Tutorial>();
                                var buttonBingo = GetChildButton("ButtonBingo");
                                StartCoroutine(OpenTutorialPopup(new [] {buttonBingo.gameObject}, "bingo75step8", 7));
                            }
                        };
                    });
                }
                else if (playingGameStatus.ThrownBalls.Length <= 5 && cacheThrownBalls.Count != playingGameStatus.ThrownBalls.Length)
                {
                    // Early balls, five or fewer, show step 5 on the slot of the newest ball
                    // unless the call-bingo button is already active.
                    if (GetChildButton("ButtonCallBingo").IsActiveInHierarchy || !bingoGameClient.IsInRookieRoom())
                    {
                        return;
                    }
                    
                    // The slot name joins card 0 with the last thrown ball; for example, a last
                    // ball of 42 gives "slot0_42".
                    var slot = GetChildGameObject("slot0_" + playingGameStatus.ThrownBalls[playingGameStatus.ThrownBalls.Length-1]);
                    ClosePopup<PopupBingo75Tutorial>();
                    
                    StartCoroutine(OpenTutorialPopup(new [] {slot}, "bingo75step5", 4,false, 0f, null, 0.6f));
                   
                    cacheThrownBalls = playingGameStatus.ThrownBalls.ToList();
                    
                }
            }
            else
            {
                ClosePopup<PopupBingo75Tutorial>();
            }
        }
     
        #endregion
        
        /// <summary>
        /// Adds this room type's rate uid and buy-attempt flags to the campaign decision data built
        /// by the base statistics.
        /// </summary>
        public class Bingo75Statistics : BingoStatistics
        {
            public string RateUID = string.Empty;
            public bool AttemptedItemBuyCoins;
            public bool AttemptedItemBuyCredits;
            
            public override Hashtable BuildBingoGameDecisionsClientData(Hashtable hashtable = null)
            {
                // Writes into the caller's table when one is given, so the base class adds its own
                // fields to the same table.
                var data = hashtable ?? new Hashtable();
                
                data["rate_uid"] = RateUID;
                data["attempted_item_buy_coins"] = AttemptedItemBuyCoins;
                data["attempted_item_buy_credits"] = AttemptedItemBuyCredits;
                    
                return base.BuildBingoGameDecisionsClientData(data);
            }
          
            public override string ToString()
            {
                return $"RateUID: {RateUID}, AttemptedItemBuyCoins: {AttemptedItemBuyCoins}, AttemptedItemBuyCredits: {AttemptedItemBuyCredits}, {base.ToString()}";
            }
        }
    }
}
