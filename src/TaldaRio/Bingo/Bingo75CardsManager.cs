/*
 * Builds and drives the card board widgets for a 75-ball bingo game. Init spawns up to MAX_CARDS
 * widgets from a prefab loaded in OnAwake. Server events, status updates and power-up requests
 * then reach those widgets by card index. UpdateGameStatus stores the latest status, pattern lists
 * and remaining double-bingo and jackpot counts, and the other calls pass these on to the widgets.
 * Card input is blocked or unblocked on every frame from OnUpdate and on each status update.
 * WaitForPowerUp, GetNumCardsWithoutMaxBingos and HasAnyCardHotSlotBall read playingGameStatus, so
 * they expect UpdateGameStatus to have run first.
 */
using TaldaRio.Bingo;
using TaldaRio.Extensions;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using Bingo;

namespace TaldaRio.Bingo
{
    class Bingo75CardsManager : Node
    {
        /// <summary>
        /// Caps how many widgets Init builds. Cards past this count stay in cardList but get no
        /// widget.
        /// </summary>
        public static readonly int MAX_CARDS = 4;

        private BingoGameClient bingoGameClient;

        /// <summary>
        /// Stays -1 until Init. Status updates whose GameId differs still store their data but skip
        /// all widget work.
        /// </summary>
        private long gameId = -1;

        /// <summary>
        /// Template assigned by the PrefabSpawner.Load callback in OnAwake. Init instantiates every
        /// card widget from it.
        /// </summary>
        private GameObject bingo75CardBoardWidget;

        /// <summary>
        /// Overlay templates for the MARK_* power-ups. While one is still null, OnPowerUpReceived
        /// skips spawning it.
        /// </summary>
        private GameObject bingo75PowerUp_MARK_1_RANDOM;
        private GameObject bingo75PowerUp_MARK_2_RANDOM;
        private GameObject bingo75PowerUp_MARK_3_RANDOM;
        private GameObject bingo75PowerUp_MARK_UP_TO_5_RANDOM;


        /// <summary>
        /// Index i of this list pairs with widget i in cardBoardList. UpdateGameStatus reads
        /// cardList[i] for each widget on a rebuy.
        /// </summary>
        private List<Bingo75Card75> cardList;
        private List<Bingo75CardBoardWidget> cardBoardList;

        /// <summary>
        /// All three lists are replaced whole by UpdateGameStatus and passed unchanged to the
        /// widgets.
        /// </summary>
        private List<Bingo75Pattern> patternsGameList;
        private List<Bingo75Pattern> doubleBingoPatternsGameList;
        private List<Bingo75Pattern> jackpotPatternsGameList;

        /// <summary>
        /// Both hold Max minus Called from the latest status.
        /// </summary>
        private int remainingDoubleBingos;
        private int remainingJackpots;

        /// <summary>
        /// Null until the first UpdateGameStatus. That null is what UpdateGameStatus treats as a
        /// rebuy.
        /// </summary>
        private Bingo75GameStatus playingGameStatus;

        private Bingo75GamePowerUpsManager powerUpsManager;

        private GameObject buttonUsePowerUp;

        /// <summary>
        /// True while marks are blocked because a power-up response is pending or the server
        /// stop-input time is at most 500 ms away.
        /// </summary>
        private bool cardsInputBlocked;

        protected override void OnAwake()
        {
            base.OnAwake();

            bingoGameClient = gameClient as BingoGameClient;

            cardList = new List<Bingo75Card75>();
            cardBoardList = new List<Bingo75CardBoardWidget>();
            patternsGameList = new List<Bingo75Pattern>();
            doubleBingoPatternsGameList = new List<Bingo75Pattern>();
            jackpotPatternsGameList = new List<Bingo75Pattern>();

            PrefabSpawner.Load(BingoGameClient.GenerateResourcePath("Bingo75CardBoardWidget"), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), (template) =>
            {
                this.bingo75CardBoardWidget = template;
            });
            
            PrefabSpawner.Load(BingoGameClient.GenerateResourcePath("Bingo75PowerUp_MARK_2_RANDOM"), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), (template) =>
            {
                this.bingo75PowerUp_MARK_2_RANDOM = template;
            });

            PrefabSpawner.Load(BingoGameClient.GenerateResourcePath("Bingo75PowerUp_MARK_1_RANDOM"), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), (template) =>
            {
                this.bingo75PowerUp_MARK_1_RANDOM = template;
            });

            PrefabSpawner.Load(BingoGameClient.GenerateResourcePath("Bingo75PowerUp_MARK_3_RANDOM"), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), (template) =>
            {
                this.bingo75PowerUp_MARK_3_RANDOM = template;
            });

            PrefabSpawner.Load(BingoGameClient.GenerateResourcePath("Bingo75PowerUp_MARK_UP_TO_5_RANDOM"), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), (template) =>
            {
                this.bingo75PowerUp_MARK_UP_TO_5_RANDOM = template;
            });

            // EnableUsePowerUpButton looks this object up again if it is still null here.
            buttonUsePowerUp = GetGameObject("AnimPiece10");
        }

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            SubscribeToServerEvent("bingo75.markNumber", OnMarkNumber);
            SubscribeToServerEvent("bingo75.markNumbers", OnMarkNumbers);
            SubscribeToServerEvent("bingo75.powerUp", OnPowerUpReceived);
        }

        /// <summary>
        /// Replaces any previous widgets. The widgets receive whatever pattern lists and remaining
        /// counts UpdateGameStatus last stored. Calling it before any status update gives them the
        /// empty lists from OnAwake and zero counts.
        /// </summary>
        public void Init(List<Bingo75Card75> cards, long gameId, bool reset, Bingo75GamePowerUpsManager powerUpsManagerRef)
        {
            ClearCards();

            this.gameId = gameId;

            this.powerUpsManager = powerUpsManagerRef;

            // The caller's list is kept as is, including any cards beyond MAX_CARDS.
            cardList = cards;

            for (int i = 0; i < cards.Count; ++i)
            {
                if (i < MAX_CARDS)
                {
                    // Three cards use VirtualCardPosition1, 2 and 3. A single card uses
                    // VirtualCardPositionCenter and is scaled to 2x below.
                    GameObject virtualCardPosition = GetChildGameObject("VirtualCardPosition" + (cards.Count != 1 ? (i + 1).ToSafeString() : "Center"));
                    Bingo75CardBoardWidget cardBoardWidget = PrefabSpawner.Instantiate<Bingo75CardBoardWidget>(bingo75CardBoardWidget, virtualCardPosition.transform);
                    cardBoardWidget.Init(cardList[i], i, patternsGameList, doubleBingoPatternsGameList, jackpotPatternsGameList, remainingDoubleBingos, remainingJackpots, reset);
                    if (cards.Count == 1)
                    {
                        cardBoardWidget.transform.localScale = new Vector2(2f, 2f);
                    }
                    cardBoardList.Add(cardBoardWidget);
                }
            }
        }
        public void PlayOpenCardsAnimation()
        {
            for (int i = 0; i < cardBoardList.Count; ++i)
            {
                cardBoardList[i].InitialOpenDoors();
            }
        }

        /// <summary>
        /// Applies one mark from the server. Replies with an "error" object are ignored. So is any
        /// card index at or past the widget count, for example a mark for card 2 when only two
        /// widgets were built.
        /// </summary>
        private void OnMarkNumber(ServerCommand command)
        {
            Sfs2X.Core.BaseEvent evt = command.SmartFoxEvent;
            SFSObject recievedParams = (SFSObject)evt.Params["params"];

            //Error
            ISFSObject error = recievedParams.GetSFSObject("error");
            if (error == null)
            {

                int cardIndex = recievedParams.GetInt("card");

                if(cardIndex < cardBoardList.Count)
                {
                    //Marqued number
                    ISFSObject marked = recievedParams.GetSFSObject("marked");
                    cardBoardList[cardIndex].MarkNumber(marked, patternsGameList, doubleBingoPatternsGameList, jackpotPatternsGameList, remainingDoubleBingos, remainingJackpots);
                }
            }
        }

        /// <summary>
        /// The i-th "marked" entry goes to the card index stored at numberCards[2i+1]; the even
        /// slots are not read here. For example, numberCards [12, 0, 47, 2] sends entry 0 to card 0
        /// and entry 1 to card 2.
        /// </summary>
        private void OnMarkNumbers(ServerCommand command)
        {
            Sfs2X.Core.BaseEvent evt = command.SmartFoxEvent;
            SFSObject recievedParams = (SFSObject)evt.Params["params"];

            //Error
            ISFSObject error = recievedParams.GetSFSObject("error");
            if (error == null)
            {
                int[] numberCards = recievedParams.GetIntArray("numberCards");

                ISFSArray marked = recievedParams.GetSFSArray("marked");

                for (int i = 0; i < marked.Count; ++i)
                {
                    // Entries with no matching slot in numberCards are skipped rather than read
                    // out of range.
                    if (numberCards.Length > i * 2 + 1)
                    {
                        int cardIndex = numberCards[i * 2 + 1];

                        if (cardIndex < cardBoardList.Count)
                        {
                            ISFSObject currentMarked = marked.GetSFSObject(i);
                            cardBoardList[cardIndex].MarkNumber(currentMarked, patternsGameList, doubleBingoPatternsGameList, jackpotPatternsGameList, remainingDoubleBingos, remainingJackpots);
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Card-effect uids play an animation on one widget or on all of them. MARK_* uids spawn
        /// their overlay prefab under this node. A missing or unknown uid does nothing.
        /// </summary>
        private void OnPowerUpReceived(ServerCommand command)
        {
            Sfs2X.Core.BaseEvent evt = command.SmartFoxEvent;
            SFSObject recievedParams = (SFSObject)evt.Params["params"];

            string powerUpUid = recievedParams.GetString("uid", string.Empty);

            // Check which power up has just been marked
            if (powerUpUid == "RANDOM_COINS" ||
                powerUpUid == "RANDOM_POINTS" ||
                powerUpUid == "RANDOM_CREDITS" ||
                powerUpUid == "RANDOM_PRIZES" ||
                powerUpUid == "MIRROR" ||
                powerUpUid == "REPLACE_CARD" ||
                powerUpUid == "SHUFFLE_CARD" ||
                powerUpUid == "BINGO_MULTIPLIER_CARD")
            {
                // A missing "card" key gives -1, which shows the effect on every card. Any other
                // index outside the built widgets is ignored.
                int cardIndex = recievedParams.GetInt("card", -1);
                if (cardIndex == -1)
                {
                    // This power up affects all cards at the same time
                    for (int i = 0; i < cardBoardList.Count; ++i)
                    {
                        cardBoardList[i].ShowAnimPowerUp(powerUpUid);
                    }
                }
                else if (cardIndex < cardBoardList.Count)
                {
                    // This power up only affects to the current card with cardIndex
                    cardBoardList[cardIndex].ShowAnimPowerUp(powerUpUid);
                }

            }
            else if (powerUpUid == "MARK_2_RANDOM")
            {
                // The template can still be null if its load callback has not run yet. In that
                // case no overlay appears.
                if(bingo75PowerUp_MARK_2_RANDOM != null)
                    PrefabSpawner.Instantiate<GameObject>(bingo75PowerUp_MARK_2_RANDOM, transform);
            }
            else if (powerUpUid == "MARK_1_RANDOM")
            {
                if (bingo75PowerUp_MARK_1_RANDOM != null)
                    PrefabSpawner.Instantiate<GameObject>(bingo75PowerUp_MARK_1_RANDOM, transform);
            }
            else if (powerUpUid == "MARK_3_RANDOM")
            {
                if (bingo75PowerUp_MARK_3_RANDOM != null)
                    PrefabSpawner.Instantiate<GameObject>(bingo75PowerUp_MARK_3_RANDOM, transform);
            }
            else if (powerUpUid == "MARK_UP_TO_5_RANDOM")
            {
                if (bingo75PowerUp_MARK_UP_TO_5_RANDOM != null)
                    PrefabSpawner.Instantiate<GameObject>(bingo75PowerUp_MARK_UP_TO_5_RANDOM, transform);
            }
        }

        public void ShowCardsPowerUps()
        {
            for (int i = 0; i < cardBoardList.Count; ++i)
            {
                cardBoardList[i].ShowCardPowerUp();
            }
        }

        /// <summary>
        /// Destroyed widgets compare equal to null in Unity and are skipped. cardList itself is
        /// left untouched.
        /// </summary>
        public void ClearCards()
        {
            for (int i = 0; i < cardBoardList.Count; ++i)
            {
                Bingo75CardBoardWidget cardBoardWidget = cardBoardList[i];
                if (cardBoardWidget != null)
                {
                    Utils.Destroy(cardBoardWidget.gameObject);
                }
            }
            cardBoardList.Clear();
        }

        /// <summary>
        /// On a rebuy, changedSpecial is always true. Otherwise it is true only when called double
        /// bingos or called jackpots fall from above zero to zero; for example, previous
        /// CalledDoubleBingos 2 and new 0 gives true.
        /// </summary>
        public void UpdateGameStatus(Bingo75GameStatus playingGameStatus, List<Bingo75Pattern> patterns, List<Bingo75Pattern> doubleBingoPatterns, List<Bingo75Pattern> jackpotPatterns)
        {
            bool rebuy = this.playingGameStatus == null;

            bool changedSpecial = true;
            if (!rebuy)
            {
                changedSpecial = (playingGameStatus.CalledDoubleBingos == 0 && this.playingGameStatus.CalledDoubleBingos > 0)
                               || (playingGameStatus.CalledJackpotBingos == 0 && this.playingGameStatus.CalledJackpotBingos > 0);
            }

            // The status is stored before the game id check, so CheckStopInputCards and the
            // power-up methods see it even when the widgets are left alone.
            this.playingGameStatus = playingGameStatus;

            this.patternsGameList = patterns;
            this.doubleBingoPatternsGameList = doubleBingoPatterns;
            this.jackpotPatternsGameList = jackpotPatterns;

            // For example, MaxDoubleBingos 3 and CalledDoubleBingos 1 leave 2.
            this.remainingDoubleBingos = playingGameStatus.MaxDoubleBingos - playingGameStatus.CalledDoubleBingos;
            this.remainingJackpots = playingGameStatus.MaxJackpotBingos - playingGameStatus.CalledJackpotBingos;

            if (playingGameStatus.GameId != gameId)
                return;

            CheckStopInputCards();

            bool anyBallFound = false;
            for (int i = 0; i < cardBoardList.Count; ++i)
            {
                //rebuy
                if (rebuy)
                {
                    // On a rebuy during the special round, each widget is first told its card's
                    // Bingos from cardList, before the balls are updated.
                    if (playingGameStatus.State == "SPECIAL_ROUND")
                    {
                        cardBoardList[i].BingoCalled(false, false, false, cardList[i].Bingos, false);
                    }
                }
                        
                // Each widget reports whether it found a thrown ball, and the results are OR-ed
                // into anyBallFound.
                bool ballFound = cardBoardList[i].UpdateBalls(playingGameStatus.ThrownBalls,
                    playingGameStatus.State == "SPECIAL_ROUND", 
                    playingGameStatus.AutoMark, playingGameStatus.NumBallsToHint,
                    playingGameStatus.NumBallsToHintSpecial, playingGameStatus.NumBallsToAutoCallBingo,
                    playingGameStatus.NumBallsToAutoCallBingoSpecial);

                cardBoardList[i].UpdateGameInfo(patternsGameList, doubleBingoPatternsGameList, jackpotPatternsGameList, remainingDoubleBingos, remainingJackpots, changedSpecial, playingGameStatus.AutoMark);
                anyBallFound = anyBallFound || ballFound;
            }

            // While input is open, if no widget found a ball, the client asks for a fresh player
            // status and logs the case. Nothing is requested when there are no widgets.
            if (!cardsInputBlocked)
            {
                if (!anyBallFound && cardBoardList.Count > 0)
                {
                    // NO CARD IS MARKED?
                    bingoGameClient.RequestBingo75PlayerStatus();
                    PSLog.E(BingoLogCategories.Bingo75, true).Invoke(PSLog.Format(BingoLogCategories.Bingo75, "REQUEST PLAYER STATUS BECAUSE NO CARD IS ACTIVE AND STILL PLAYING"));
                }
            }
        }

        /// <summary>
        /// With StopInputAt 10000 and server time 9600, 10000 - 500 &lt;= 9600, so input is
        /// blocked. Unblocking needs no pending power-up response and either StopInputAt 0 or more
        /// than 500 ms still to go.
        /// </summary>
        private void CheckStopInputCards()
        {
            if (playingGameStatus == null || playingGameStatus.GameId != gameId)
                return;

            if (cardsInputBlocked)
            { 
                if (!bingoGameClient.WaitingForPowerUpResponse)
                {
                    if (playingGameStatus.StopInputAt == 0 || playingGameStatus.StopInputAt - 500 > TimeUtils.CurrentAdjustedServerTimeMillis())
                    {
                        cardsInputBlocked = false;

                        EnableUsePowerUpButton(true);

                        BlockAllCards(cardsInputBlocked);
                    }
                }
            }
            else
            {
                if (bingoGameClient.WaitingForPowerUpResponse || (playingGameStatus.StopInputAt > 0 && playingGameStatus.StopInputAt - 500 <= TimeUtils.CurrentAdjustedServerTimeMillis()))
                {
                    cardsInputBlocked = true;

                    EnableUsePowerUpButton(false);

                    BlockAllCards(cardsInputBlocked);

                    // Checking if the user is waiting for autoanimations
                    if (playingGameStatus.StopInputAt > 0 && (playingGameStatus.StopInputAt - 500) <= TimeUtils.CurrentAdjustedServerTimeMillis())
                    {
                        // Clear queue calls
                        bingoGameClient.ResetQueueCalls();

                        //Request again player status because maybe player has auto animations pending to play
                        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map((s) =>
                        {
                            (s as Bingo75GameScene).UpdatePlayerStatus(true);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The button is hidden by scaling it to zero, not by deactivating it.
        /// </summary>
        private void EnableUsePowerUpButton(bool enable)
        {
            if (buttonUsePowerUp == null)
                buttonUsePowerUp = GetGameObject("AnimPiece10");

            buttonUsePowerUp.Map((g) =>
            {
                g.transform.localScale = !enable ? Vector3.zero : Vector3.one;
            });
        }

        private void BlockAllCards(bool block)
        {
            for (int i = 0; i < cardBoardList.Count; ++i)
            {
                cardBoardList[i].BlockCard(block);
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            CheckStopInputCards();
        }

        /// <summary>
        /// Only existing widgets are updated. Extra cards are ignored, and widgets past the end of
        /// cards keep their old card. The special flag is true in SPECIAL_ROUND, or in FINISHED
        /// when SpecialRound is set.
        /// </summary>
        public void UpdateCards(List<Bingo75Card75> cards)
        {
            this.cardList = cards;
            for (int i = 0; i < cardBoardList.Count; ++i)
            {
                if (i < cards.Count)
                {
                    if(playingGameStatus == null)
                    {
                        cardBoardList[i].UpdateCard(this.cardList[i], patternsGameList, doubleBingoPatternsGameList, jackpotPatternsGameList, remainingDoubleBingos, remainingJackpots, false, 2, 0, -1, -1);
                    }
                    else
                    {
                        cardBoardList[i].UpdateCard(this.cardList[i], patternsGameList, doubleBingoPatternsGameList, jackpotPatternsGameList, remainingDoubleBingos, remainingJackpots,
                            playingGameStatus.State == "SPECIAL_ROUND" || (playingGameStatus.State == "FINISHED" && playingGameStatus.SpecialRound), playingGameStatus.NumBallsToHint,
                            playingGameStatus.NumBallsToHintSpecial, playingGameStatus.NumBallsToAutoCallBingo,
                            playingGameStatus.NumBallsToAutoCallBingoSpecial);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when specialRound is false.
        /// </summary>
        public void CheckSpecialRound(bool specialRound)
        {
            // Dont launch animation in default mode, only in special mode
            if(specialRound)
            {
                for (int i = 0; i < cardBoardList.Count; ++i)
                {
                    cardBoardList[i].CheckSpecialRound();
                }
            }
            
        }

        public void UpdateSpecial(bool specialRound)
		{
            // Dont launch animation in default mode, only in special mode
            if (specialRound)
            {
                for (int i = 0; i < cardBoardList.Count; ++i)
                {
                    cardBoardList[i].SpecialRound(patternsGameList, doubleBingoPatternsGameList, jackpotPatternsGameList, remainingDoubleBingos, remainingJackpots);
                }
            }
		}

        /// <summary>
        /// Returns false when there are no widgets or no eligible card, and true otherwise. A
        /// ONE_CARD power-up with exactly one eligible card is requested at once for the first
        /// eligible index. Otherwise eligible widgets wait for a card choice, the rest are
        /// disabled, and the tooltip is shown.
        /// </summary>
        public bool WaitForPowerUp(Bingo75PowerUp powerUp)
        {
            if (cardBoardList == null || cardBoardList.Count == 0)
                return false;

            int numCardsWithoutMaxBingos = GetNumCardsWithoutMaxBingos();

            if (numCardsWithoutMaxBingos == 0)
                return false;

            if (powerUp.Scope == "ONE_CARD" && numCardsWithoutMaxBingos == 1)
            {

                for (int i = 0; i < cardBoardList.Count; ++i)
                {
                    if (cardBoardList[i].GetMaxBingosCalled() == false)
                    {
                        bingoGameClient.RequestBingo75PowerUp(powerUp.Uid, -1, i);
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < cardBoardList.Count; ++i)
                {
                    if ((cardBoardList[i].GetMaxBingosCalled() == false) ||
                        (playingGameStatus.MaxDoubleBingos > playingGameStatus.CalledDoubleBingos) ||
                        (playingGameStatus.MaxJackpotBingos > playingGameStatus.CalledJackpotBingos))
                    {
                        cardBoardList[i].WaitForPowerUp(powerUp);
                    }
                    else
                    {
                        cardBoardList[i].DisableCard(true, true);
                    }


                }

                if (powerUpsManager != null)
                {
                    powerUpsManager.ShowTooltip(powerUp);
                }

            }

            return true;
        }

        public void DisableCards()
        {
            for (int i = 0; i < cardBoardList.Count; ++i)
            {
                cardBoardList[i].DisableCard(true, true);
            }
        }

        /// <summary>
        /// A card counts while its own maximum bingos are not called, or while any double bingo or
        /// jackpot is left, which makes every card count. For example, four cards with two maxed
        /// out, MaxDoubleBingos 2 against CalledDoubleBingos 2 and no jackpots left give 2.
        /// </summary>
        public int GetNumCardsWithoutMaxBingos()
        {
            int numCardsWithoutMaxBingos = 0;
            for (int i = 0; i < cardBoardList.Count; ++i)
            {
                if ((cardBoardList[i].GetMaxBingosCalled() == false) ||
                    (playingGameStatus.MaxDoubleBingos > playingGameStatus.CalledDoubleBingos) ||
                    (playingGameStatus.MaxJackpotBingos > playingGameStatus.CalledJackpotBingos))
                {
                    numCardsWithoutMaxBingos++;
                }
            }

            return numCardsWithoutMaxBingos;
        }

        /// <summary>
        /// Uses the same eligibility as GetNumCardsWithoutMaxBingos. Returns true at the first
        /// eligible widget that reports the ball as a hot slot.
        /// </summary>
        public bool HasAnyCardHotSlotBall(int numBall)
        {
            for (int i = 0; i < cardBoardList.Count; ++i)
            {
                if ((cardBoardList[i].GetMaxBingosCalled() == false) ||
                    (playingGameStatus.MaxDoubleBingos > playingGameStatus.CalledDoubleBingos) ||
                    (playingGameStatus.MaxJackpotBingos > playingGameStatus.CalledJackpotBingos))
                {
                    if (cardBoardList[i].HasCardHotSlotBall(numBall))
                        return true;
                }
            }

            return false;
        }
    }
}
