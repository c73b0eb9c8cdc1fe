/*
 * Drives the card-buying panel of a 75-ball bingo room. OnAwake wires four buy buttons, up to
 * three power-up managers, a countdown timer and several status labels. The owner then pushes
 * server state through UpdateGameStatus and UpdatePlayerStatus. Those two methods store the
 * statuses, refresh prices and power-ups, recompute which buttons are usable and pick the label
 * and timer view for the room state. Buying spends coins first; only on success does it record
 * statistics and ask the client to add the player. BuyCards and ShowNormalOrSpecial read the
 * statuses stored by UpdateGameStatus.
 */
using System;
using System.Collections.Generic;
using Bingo.SFX;
using TaldaRio;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
    internal class Bingo75BuyWidget : Node
    {
        private BingoGameClient bingoGameClient;

        private Bingo75PlayerStatus playerStatus;
        private Bingo75RoomStatus roomStatus;
        private Bingo75GameStatus playingGameStatus;
        private Bingo75GameStatus nextGameStatus;
        /// <summary>
        /// True means price, power-up state and the special-rate flag come from playingGameStatus;
        /// false means they come from nextGameStatus.
        /// </summary>
        private bool currentGame;

        private Button buttonHelp;

        private GameObject buyCardsWidget;
        private GameObject buyCardsSpecialRoundWidget;
        private GameObject miniGameWidget;

        private Bingo75GamePowerUpsManager powerUpsBuyManager;
        private Bingo75GamePowerUpsManager powerUpsMiniGameManager;
        private Bingo75GamePowerUpsManager powerUpsBuySpecialRoundManager;

        private TimerWidget timerWidget;
        private Node timerClock;
        private GameObject labelWaitingNextGame;
        private tk2dTextMesh labelBingosRemaining;
        private tk2dTextMesh labelEndSpecialRound;
        private tk2dTextMesh labelWaitingPlayers;
        private GameObject labelPlayingGame;
        private GameObject labelStartingGame;
        
        public TimerWidget TimerWidget
        {
            get { return timerWidget; }
        }

        private tk2dTextMesh[] labelPriceCards;
        private tk2dTextMesh labelNumCardsBought;

        private List<Button> listBuyButtons = new List<Button>();

        /// <summary>
        /// Price of one card for the game that currentGame selects, set in UpdateGameStatus. It is
        /// multiplied by the card count both for the price labels and for the coins spent, and
        /// stays 0 until the first UpdateGameStatus.
        /// </summary>
        private long rightNowCardCost;

        protected override void OnAwake()
        {
            base.OnAwake();
            // The `as` cast leaves this null when the client is not a BingoGameClient.
            bingoGameClient = gameClient as BingoGameClient;

            buttonHelp = GetChildButton("ButtonHelp");
            buttonHelp.OnTouched = _ =>
            {
                OpenPopup<PopupBingo75WebviewHelp>("Bingo/Prefabs/Popups/Bingo75", p => { p.Init(gameClient.GetRoomName()); });
            };

            buyCardsWidget = GetChildGameObject("BuyCardsWidget");
            buyCardsSpecialRoundWidget = GetChildGameObject("BuyCardsSpecialRoundWidget");

            miniGameWidget = GetChildGameObject("MiniGameWidget");
            // The mini-game prefab is spawned asynchronously under miniGameWidget and is not
            // awaited here.
            PrefabSpawner.SpawnAsync<GameObject>(BingoGameClient.GenerateResourcePath("Bingo75BuyMiniGame"), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), miniGameWidget.transform, null);

            powerUpsBuyManager = GetChildGameObject("PowerUpsBuyManager").GetComponent<Bingo75GamePowerUpsManager>();
            var buyMiniGameManagerGO = GetChildGameObject("PowerUpsMiniGameManager");
            
            // The mini-game and special-round managers are optional children; each later use
            // checks them for null.
            if (buyMiniGameManagerGO != null)
            {
                powerUpsMiniGameManager = buyMiniGameManagerGO.GetComponent<Bingo75GamePowerUpsManager>();
            }

            var buySpecialRoundGO = GetChildGameObject("PowerUpsBuySpecialRoundManager");
            
            powerUpsBuySpecialRoundManager = buySpecialRoundGO != null ? buySpecialRoundGO.GetComponent<Bingo75GamePowerUpsManager>() : null;

            InitTimer();

            // labelPriceCards[0..3] show the price of buttons ButtonBuy1..ButtonBuy4.
            labelPriceCards = new tk2dTextMesh[4];
            for (int i = 0; i < 4; ++i)
            {
                labelPriceCards[i] = GetChildLabel("LabelPriceButtonBuy" + (i + 1));
            }

            for (int i = 1; i <= 4; ++i)
            {
                Button buttonBuy = GetChildButton("ButtonBuy" + i);
                {
                    // The loop variable is copied so each lambda captures its own count, and
                    // button i buys i cards.
                    int numCards = i;
                    buttonBuy.OnTouched = _ => { BuyCards(numCards); };
                    listBuyButtons.Add(buttonBuy);
                }
            }

            labelNumCardsBought = GetChildLabel("LabelNumCardsBoughtValue");

            labelWaitingNextGame = GetChildGameObject("LabelWaitingNextGame");
            labelBingosRemaining = GetChildLabel("LabelBingosRemaining");
            labelEndSpecialRound = GetChildLabel("LabelEndingSpecialRound");
            labelWaitingPlayers = GetChildLabel("LabelWaitingPlayers");
            labelPlayingGame = GetChildGameObject("LabelPlayingGame");
            labelStartingGame = GetChildGameObject("LabelStartingGame");
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The starting label and the mini-game stay hidden until the first status update
            // decides what to show.
            labelStartingGame.SetActive(false);
            miniGameWidget.SetActive(false);
        }

        private void InitTimer()
        {
            // The guard keeps the OnUpdateSec handler from being subscribed more than once.
            if (timerWidget == null)
            {
                timerClock = GetChildGameObject("TimerClock").GetComponent<Node>();
                timerWidget = this.GetChildWidget<TimerWidget>("TimerWidget");

                timerWidget.OnUpdateSec += (long secs) =>
                {
                    // In the last ten seconds each tick pulses the clock, scaling to 1.2 and back
                    // over 0.125 s each, and plays the countdown sound.
                    if (secs <= 10 && secs > 0)
                    {
                        var sequence = NodeActionSequence.Create(NodeActionScaleTo.Create(0.125f, 1.2f),
                            NodeActionScaleTo.Create(0.125f, 1.0f));
                        timerClock.RunAction(sequence);
                        Bingo75SFX.PlayCountdown();
                    }
                    
                    // At zero the countdown sound is swapped for the start sounds, and a localized
                    // system chat message with an empty sender is posted.
                    if (secs == 0)
                    {
                        BingoVoices.PlayStart();
                        Bingo75SFX.StopCountdown();
                        Bingo75SFX.PlayStartMission();
                        CurrentScene.Map(scene =>
                            scene.ChatWidget.AddNewMessage(new WidgetChat.LoggedChatMessage()
                            {
                                Message = Singleton<Locales, SingletonNoFeatures>.Instance.Get("Bingo75GameScene.Chat.GameIsStarting"),
                                SenderName = string.Empty,
                                SenderID = 0L,
                                Locale = Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode,
                                IsLobbyMessage = false,
                                Type = WidgetChat.ChatMessageType.SystemMessage,
                                TextColor = Color.black,
                                Device = ProjectSettings.DeviceType.Unknown
                            }));
                    }
                };
            }
        }

        public void UpdateGameStatus(Bingo75PlayerStatus playerStatus, Bingo75RoomStatus roomStatus, Bingo75GameStatus playingGameStatus, Bingo75GameStatus nextGameStatus, bool currentGame)
        {
            // The player status is only taken from here on the first call; after that only
            // UpdatePlayerStatus replaces it. The power-up calls below use the parameter, not the
            // stored field.
            if (this.playerStatus == null)
            {
                UpdatePlayerStatus(playerStatus);
            } 
            
            this.roomStatus = roomStatus;
            this.playingGameStatus = playingGameStatus;
            this.nextGameStatus = nextGameStatus;

            this.currentGame = currentGame;
            // Example: with currentGame false and nextGameStatus.PriceCard 50, the four price
            // labels read 50, 100, 150 and 200.
            rightNowCardCost = !currentGame ? nextGameStatus.PriceCard : playingGameStatus.PriceCard;

            for (int i = 0; i < labelPriceCards.Length; ++i)
            {
                labelPriceCards[i].text = StringUtils.ToSafeString(rightNowCardCost * (i + 1));
            }

            // The game state passed here follows the same currentGame choice as the price.
            powerUpsBuyManager.UpdatePowerUps(playerStatus.PlayerPowerUps, !currentGame ? nextGameStatus.State : playingGameStatus.State, false);

            if (powerUpsMiniGameManager != null)
            {
                powerUpsMiniGameManager.UpdatePowerUps(playerStatus.PlayerPowerUps, !currentGame ? nextGameStatus.State : playingGameStatus.State, false);
            }

            if (powerUpsBuySpecialRoundManager != null)
            {
                powerUpsBuySpecialRoundManager.UpdatePowerUps(playerStatus.PlayerPowerUps, !currentGame ? nextGameStatus.State : playingGameStatus.State, false);
            }

            // These calls run after the statuses are stored because both of them read the stored
            // fields.
            UpdateButtons();
            UpdateTimer();
        }

        /// <summary>
        /// Shows the waiting view. The timer stays visible but is stopped, its digits are hidden
        /// and the countdown sound is stopped.
        /// </summary>
        private void WaitingPlayers()
        {
            labelWaitingNextGame.SetActive(true);
            labelPlayingGame.SetActive(false);
            labelStartingGame.SetActive(false);
            labelBingosRemaining.SetActive(false);
            labelEndSpecialRound.SetActive(false);
            labelWaitingPlayers.SetActive(true);

            timerWidget.SetActive(true);
            timerWidget.Running = false;
            timerWidget.LabelTimer.SetActive(false);

            Bingo75SFX.StopCountdown();

        }

        private void WaitingForNextGame()
        {
            labelWaitingNextGame.SetActive(true);
            labelPlayingGame.SetActive(false);
            labelStartingGame.SetActive(false);

            timerWidget.SetActive(true);
            timerWidget.Running = false;
            labelWaitingPlayers.SetActive(false);
            timerWidget.LabelTimer.SetActive(false);

            // During a special round the ending-special-round label replaces the bingos count.
            if (playingGameStatus.State == "SPECIAL_ROUND")
            {
                labelBingosRemaining.SetActive(false);
                labelEndSpecialRound.SetActive(true);
            }
            else
            {
                // The remaining count is clamped at zero; for example, MaxBingos 3 and
                // CalledBingos 5 show 0.
                labelBingosRemaining.text = Singleton<Locales, SingletonNoFeatures>.Instance.Get("Bingo75GameScene.BingosRemaining", StringUtils.ToSafeString(Mathf.Max(0, playingGameStatus.MaxBingos - playingGameStatus.CalledBingos)));

                labelBingosRemaining.SetActive(true);
                labelEndSpecialRound.SetActive(false);
            }
        }

        private void UpdateTimer()
        {
            // Picks the label and timer view from the room state. A state that matches no branch,
            // or a PLAYING game the player holds cards for, leaves the view unchanged.
            if (roomStatus.State == "STORE_NO_CARDS" || roomStatus.State == "FINISHED")
            {
                WaitingPlayers();
            }
            else if (roomStatus.State == "STORE_TIMER")
            {
                // A STORE_TIMER room with StartDate 0 has no start time yet, so it gets the same
                // view as a room waiting for players.
                if (roomStatus.StartDate == 0)
                {
                    WaitingPlayers();
                }
                else
                {
                    labelWaitingNextGame.SetActive(false);
                    labelPlayingGame.SetActive(false);
                    labelStartingGame.SetActive(true);

                    timerWidget.SetActive(true);
                    labelBingosRemaining.SetActive(false);
                    labelEndSpecialRound.SetActive(false);
                    labelWaitingPlayers.SetActive(false);

                    // The timer is only initialized when it is not already running, so repeated
                    // status updates do not restart the countdown.
                    if (!timerWidget.Running)
                    {
                        timerWidget.LabelTimer.SetActive(true);
                        // The countdown runs from local now to the server StartDate shifted by the
                        // client's TimeOffset.
                        timerWidget.Init(TaldaRio.TimerWidget.TimerMode.CountDown, TimeUtils.CurrentTimeMillis(), roomStatus.StartDate + gameClient.TimeOffset, TaldaRio.TimerWidget.ProgressDirection.Right);
                    }
                }
            }
            else if (roomStatus.State == "PLAYING")
            {
                // A game that is still NEW or still admitting players shows the playing label with
                // the timer hidden.
                if (playingGameStatus.State == "PLAYING_ALLOW_PLAYERS" || playingGameStatus.State == "NEW")
                {
                    Bingo75SFX.StopCountdown();
                    labelWaitingNextGame.SetActive(false);
                    labelPlayingGame.SetActive(true);
                    labelStartingGame.SetActive(false);
                    timerWidget.SetActive(false);
                }
                else if (playerStatus == null || playerStatus.Cards == null || playerStatus.Cards.Count == 0 || playerStatus.GameId != playingGameStatus.GameId)
                {
                    WaitingForNextGame();
                }
            }
        }

        public void UpdatePlayerStatus(Bingo75PlayerStatus playerStatus)
        {
            this.playerStatus = playerStatus;

            // A null card list counts as zero cards bought.
            labelNumCardsBought.text = StringUtils.ToSafeString(playerStatus.Cards != null ? playerStatus.Cards.Count : 0);

            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Buttons stay disabled without a player status. They are enabled when the player has
            // no cards, or when both game statuses are known and the cards belong to neither.
            // Example: with the playing game 8 and the next game 9, cards from game 7 enable the
            // buttons and cards from game 9 do not.
            EnableButtons(playerStatus != null && (playerStatus.Cards == null || playerStatus.Cards.Count == 0 || (playingGameStatus != null && playerStatus.GameId != playingGameStatus.GameId && nextGameStatus != null && playerStatus.GameId != nextGameStatus.GameId)));
        }

        private void BuyCards(int numCards)
        {
            // Example: 3 cards at 50 cost 150 coins.
            var cost = numCards * rightNowCardCost;

            // The first callback runs when the coins were spent; the second reports a NO_COINS
            // decision point instead.
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.TrySpendCurrency(CurrencyType.Coins, cost, () =>
            {
                // The statistics update only runs when the current scene is a Bingo75GameScene.
                // The counters are incremented and the attempted-item flags are reset.
                this.WithScene<Bingo75GameScene>(s =>
                {
                    var statistics = s.CurrentRoom75Statistics;
                    
                    statistics.GamesPlayed++;
                    statistics.CardsBought += numCards;
                    statistics.RoomName = s.RoomName;
                    statistics.RateUID = s.playingGameStatus.RateUid;
                    statistics.LastCardsBought = numCards;

                    statistics.AttemptedItemBuyCoins = false;
                    statistics.AttemptedItemBuyCredits = false;
                });
                
                bingoGameClient.RequestBingo75AddPlayer(numCards);
                Bingo75SFX.PlayBuyCards(numCards);
            
                // The expression is true unless the room is PLAYING and the playing game is not
                // NEW. So buttons stay enabled after a purchase only in that case, for example
                // when the game is PLAYING_ALLOW_PLAYERS.
                bool lastGameHasEnded = (roomStatus.State != "PLAYING" || (playingGameStatus.State != "PLAYING_ALLOW_PLAYERS" && playingGameStatus.State == "NEW"));
                EnableButtons(!lastGameHasEnded);
            },
            () =>
                {
                    CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_COINS, null);
                }
            );
        }

        private void EnableButtons(bool enable)
        {
            ShowNormalOrSpecial(enable);

            // The mini-game is shown exactly while the buy buttons are disabled.
            miniGameWidget.SetActive(!enable);

            for (int i = 0; i < listBuyButtons.Count; ++i)
            {
                listBuyButtons[i].Enable(enable);
            }
        }

        private void ShowNormalOrSpecial(bool enable)
        {
            if (buyCardsSpecialRoundWidget != null)
            {
                // Panels are only switched when the room's rate sequence has an entry at
                // RateSequenceIndex; otherwise neither panel changes.
                if (roomStatus != null && roomStatus.RateSequence.Length > roomStatus.RateSequenceIndex)
                {
                    // When the selected game disables normal purchases, the special-round panel is
                    // shown instead of the normal one, and both are hidden while buying is
                    // disabled.
                    var isSpecialRate = !currentGame ? nextGameStatus.DisableNormalCardPurchase : playingGameStatus.DisableNormalCardPurchase;
                    buyCardsWidget.SetActive(enable && !isSpecialRate);
                    buyCardsSpecialRoundWidget.SetActive(enable ? isSpecialRate : false);
                }
            }
            else
            {
                // Without a special-round panel, the normal panel simply follows enable.
                buyCardsWidget.SetActive(enable);
            }
        }

        public void Show(bool show)
        {
            // The buy-cards voice only plays when the widget goes from hidden to shown and neither
            // end-game popup is open.
            if (show && !IsActive && !this.IsPopupOpen<PopupBingo75EndGameWinner>() && !this.IsPopupOpen<PopupBingo75EndGameLoser>())
            {
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoVoiceShouterKeys.BuyCards);
            }

            this.SetActive(show);

            // Hiding the widget also stops the countdown sound, so it does not keep playing behind
            // other views.
            if (!show)
            {
                Bingo75SFX.StopCountdown();
            }
        }
    }
}
