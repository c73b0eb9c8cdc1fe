/*
 * Drives one 75-ball bingo card on screen. It lays out 25 slot widgets in a 5x5 grid, binds them
 * to a card model in Init, and keeps them in sync as drawn balls (UpdateBalls), single marks
 * (MarkNumber) and full card snapshots (UpdateCard) arrive. A ball-number lookup ties drawn
 * numbers to slots, and the normal, double-bingo and jackpot pattern lists decide which slots glow
 * as hot when only one mark is missing. The call-bingo button shows while any prize category is
 * still open; after that, new balls are counted so bingo can be called automatically. Block and
 * disable flags are stored apart so each can be reapplied, and power-ups are routed either to the
 * whole card or to its slots.
 */
namespace TaldaRio.Bingo {

    using System.Collections.Generic;
    using global::Bingo.SFX;
    using TaldaRio.Extensions;
    using PriroVio;
    using Sfs2X.Entities.Data;
    using Spine.Unity;
    using UnityEngine;

    /// <summary>
    /// The card is itself a Button: a tap on it requests a pending power-up through RequestPowerUp,
    /// while the child ButtonCallBingo calls bingo.
    /// </summary>
    class Bingo75CardBoardWidget : Button {
        /// <summary>
        /// Grid size; the slot spacing divides the anchor distance by these values minus one, so
        /// both anchors hold a slot.
        /// </summary>
        private static readonly int MAX_COLUMNS = 5;
        private static readonly int MAX_ROWS = 5;

        /// <summary>
        /// Stays -1 until Init assigns the id sent with every request and slot Init.
        /// </summary>
        private int cardId = -1;
        private BingoGameClient bingoGameClient;

        // Single Card
        private Vector2 posIni;
        /// <summary>
        /// Distance between neighbouring slots, derived once in OnAwake from the two virtual anchor
        /// children.
        /// </summary>
        private Vector2 offset;

        private tk2dSprite spriteCardBoard;

        private Button buttonCallBingo;
        private GameObject animBingoCalled;
        private GameObject animDoubleBingoCalled;
        /// <summary>
        /// Set to the card's bingo count by BingoCalled and raised by one in CallBingo before that
        /// result arrives, so it differs from card.Bingos while a call is pending.
        /// </summary>
        private int numCalledBingos;

        private List<Bingo75CardSlotWidget> cardSlotsList;

        /// <summary>
        /// Last full list of drawn balls; its length is compared with the next list to count new
        /// balls.
        /// </summary>
        private int[] balls;
        /// <summary>
        /// Maps a ball number to the slot showing it; if two slots share a number, only the first
        /// one in slot order is kept.
        /// </summary>
        private Dictionary<int, Bingo75CardSlotWidget> slotContainerLUT;

        private List<Bingo75Pattern> patternsList;
        private List<Bingo75Pattern> doubleBingoPatternsList;
        private List<Bingo75Pattern> jackpotBingoPatternsList;
        /// <summary>
        /// Prize counts still open for the room; double-bingo and jackpot patterns only count while
        /// these are above zero.
        /// </summary>
        private int remainingDoubleBingos;
        private int remainingJackpots;

        private tk2dSprite spriteCardDisabled;
        private GameObject animationCardClickable;
        private Bingo75Card75 card;

        private ShaderHUELoop shaderHUELoop;

        private Bingo75PowerUp powerUp;

        public SkeletonAnimation DoorsAnimation;
        private const string OPEN_ANIMATION_NAME = "open";
        private const string CLOSE_ANIMATION_NAME = "close";
        private const string CLOSED_ANIMATION_NAME = "closed";
        private const string IDLE_ANIMATION_NAME = "idle";

        /// <summary>
        /// Remembered so BlockCard can reapply DisableCard with the last requested slot and sprite
        /// states.
        /// </summary>
        private bool cardBlocked;
        private bool disabledSlots;
        private bool disabledSprite;

        /// <summary>
        /// Balls drawn since the call-bingo button appeared without a call pending; compared
        /// against the auto-call threshold in CheckBalls.
        /// </summary>
        private int numBallsSinceBingo;

        protected override void OnAwake() {
            base.OnAwake();

            bingoGameClient = gameClient as BingoGameClient;

            // Single Card
            spriteCardBoard = GetComponent<tk2dSprite>();

            buttonCallBingo = GetChildButton("ButtonCallBingo");
            buttonCallBingo.OnTouched = _ => CallBingo();
            // card is still null here; with show false the && short-circuits before card is read.
            CheckButtonCallBingo(false);

            animBingoCalled = GetChildGameObject("AnimBingoCalled");
            animBingoCalled.SetActive(false);

            animDoubleBingoCalled = GetChildGameObject("AnimDoubleBingoCalled");
            animDoubleBingoCalled?.SetActive(false);

            powerUp = null;

            posIni = GetChildGameObject("VirtualPosIni").transform.localPosition;
            Vector3 posFin = GetChildGameObject("VirtualPosFin").transform.localPosition;
            // Example: posIni (0,0) and posFin (400,-400) give an offset of (100,-100), so the
            // five columns and rows sit 100 units apart.
            offset = new Vector2(((posFin.x - posIni.x) / (MAX_COLUMNS - 1)), (posFin.y - posIni.y) / (MAX_ROWS - 1));

            cardSlotsList = new List<Bingo75CardSlotWidget>();
            slotContainerLUT = new Dictionary<int, Bingo75CardSlotWidget>();

            patternsList = new List<Bingo75Pattern>();
            doubleBingoPatternsList = new List<Bingo75Pattern>();
            jackpotBingoPatternsList = new List<Bingo75Pattern>();

            numCalledBingos = 0;

            spriteCardDisabled = GetChildSprite("SpriteDisabled");
            spriteCardDisabled.SetActive(false);
            animationCardClickable = GetChildGameObject("AnimationCardClickable");

            shaderHUELoop = GetComponent<ShaderHUELoop>();

            PrefabSpawner.Load(BingoGameClient.GenerateResourcePath("Bingo75CardSlotWidget"),
                BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame),
                template => {
                    // Slots are created column by column, so slot index = column * 5 + row;
                    // pattern positions index cardSlotsList with this order.
                    Vector2 currentVirtualPos = posIni;
                    for (int i = 0; i < MAX_COLUMNS; i++) {
                        for (int j = 0; j < MAX_ROWS; j++) {
                            Bingo75CardSlotWidget cardSlot = PrefabSpawner.Instantiate<Bingo75CardSlotWidget>(template, transform);
                            cardSlot.transform.localPosition = currentVirtualPos;
                            cardSlotsList.Add(cardSlot);

                            currentVirtualPos.y += offset.y;
                        }

                        // Each column restarts at the top row before moving one column step right.
                        currentVirtualPos.y = posIni.y;
                        currentVirtualPos.x += offset.x;
                    }
                });

            GameController.RegisterUpdateCallback(this);

            // Enable(false) reads card.Called only when enable is true, so calling it before Init
            // leaves the null card unread.
            OnTouched = _ => RequestPowerUp();
            Enable(false);
        }

        /// <summary>
        /// Binds the widget to a card model and its prize patterns. It fills only slots already
        /// created by the template callback, fills the number lookup, and applies the active state.
        /// Then it either replays a restored bingo or computes hot slots.
        /// </summary>
        public void Init(Bingo75Card75 card, int cardId, List<Bingo75Pattern> patternsList, List<Bingo75Pattern> doubleBingoPatternsList, List<Bingo75Pattern> jackpotPatternsList, int remainingDoubleBingos, int remainingJackpots, bool reset) {
            this.card = card;
            this.cardId = cardId;
            this.patternsList = patternsList;
            this.doubleBingoPatternsList = doubleBingoPatternsList;
            this.jackpotBingoPatternsList = jackpotPatternsList;
            this.remainingDoubleBingos = remainingDoubleBingos;
            this.remainingJackpots = remainingJackpots;

            for (int i = 0; i < cardSlotsList.Count; i++) {
                // Slots beyond the model's slot count keep their previous contents.
                if (card.Slots.Count > i) {
                    Bingo75CardSlot75 cardSlot75 = card.Slots[i];
                    cardSlotsList[i].Init(cardSlot75, cardId, reset);

                    if (!slotContainerLUT.ContainsKey(cardSlot75.Number)) {
                        slotContainerLUT.Add(cardSlot75.Number, cardSlotsList[i]);
                    }
                }
            }

            PSLog.W(CommonLogCategories.CoreGameplay, true)($"Activamos carton no premiado?: {cardId}, {card.Active}");
            // An inactive card gets both its slots and its disabled overlay switched on.
            DisableCard(!card.Active, !card.Active);

            CheckButtonCallBingo(true);
            // Cards restored with at least one bingo replay the bingo state without animation.
            // Otherwise hot slots are only computed for active cards.
            if (card.Bingos > 0) {
                BingoCalled(card.Bingos > 0, card.DoubleBingo, card.JackpotBingo, card.Bingos, false);
            } else if (card.Active) {
                CheckPatterns();
            }
        }

        /// <summary>
        /// Plays closed, then open after SALIENCE_TIME, then idle, all queued on Spine track 0. The
        /// open sound is delayed by the same 0.5 seconds through an action sequence so it lines up
        /// with the doors.
        /// </summary>
        public void InitialOpenDoors() {
            if (DoorsAnimation == null) {
                DoorsAnimation = GetChildWidget<SkeletonAnimation>("AnimOpenCardBoard");
            }

            var SALIENCE_TIME = 0.5f;

            DoorsAnimation.state.SetAnimation(0, CLOSED_ANIMATION_NAME, loop: false);
            var pepe = DoorsAnimation.state.AddAnimation(0, OPEN_ANIMATION_NAME, loop: false, SALIENCE_TIME);
            // Idle is queued with a delay of SALIENCE_TIME plus the open entry's AnimationEnd.
            DoorsAnimation.state.AddAnimation(0, IDLE_ANIMATION_NAME, loop: false, (SALIENCE_TIME + pepe.AnimationEnd));

            NodeActionDelay delay = NodeActionDelay.Create(SALIENCE_TIME);
            NodeActionInvoke call = NodeActionInvoke.Create(() => Bingo75SFX.PlayOpenCard());
            RunAction(NodeActionSequence.Create(delay, call));
        }

        /// <summary>
        /// Starts the close animation at once and queues the static closed pose after it. The close
        /// sound plays right away.
        /// </summary>
        public void CloseDoors() {
            if (DoorsAnimation == null) {
                DoorsAnimation = GetChildWidget<SkeletonAnimation>("AnimOpenCardBoard");
            }

            var pepe = DoorsAnimation.state.SetAnimation(0, CLOSE_ANIMATION_NAME, loop: false);
            DoorsAnimation.state.AddAnimation(0, CLOSED_ANIMATION_NAME, loop: false, pepe.AnimationEnd);

            NodeActionInvoke call = NodeActionInvoke.Create(() => Bingo75SFX.PlayCloseCard());
            RunAction(call);
        }

        /// <summary>
        /// Used for the card-replace power-up: close, then open after the close length plus
        /// SCALE_DOWN_TIME, then idle. The open sound follows the close sound after the close
        /// animation's length.
        /// </summary>
        public void CloseAndOpenDoors() {
            if (DoorsAnimation == null) {
                DoorsAnimation = GetChildWidget<SkeletonAnimation>("AnimOpenCardBoard");
            }

            var firstAnimationTrack = DoorsAnimation.state.SetAnimation(0, CLOSE_ANIMATION_NAME, loop: false);
            var secondAnimationTrack = DoorsAnimation.state.AddAnimation(0, OPEN_ANIMATION_NAME, loop: false, (firstAnimationTrack.AnimationEnd + SCALE_DOWN_TIME));

            DoorsAnimation.state.AddAnimation(0, IDLE_ANIMATION_NAME, loop: false, (firstAnimationTrack.AnimationEnd + secondAnimationTrack.AnimationEnd));

            NodeActionInvoke closeCall = NodeActionInvoke.Create(() => Bingo75SFX.PlayCloseCard());

            NodeActionDelay delay = NodeActionDelay.Create(firstAnimationTrack.AnimationEnd);
            NodeActionInvoke openCall = NodeActionInvoke.Create(() => Bingo75SFX.PlayOpenCard());
            RunAction(NodeActionSequence.Create(closeCall, delay, openCall));
        }

        protected override void OnUpdate() {
            base.OnUpdate();

            // Runs every frame, so the hue effect follows numCalledBingos as soon as it changes.
            shaderHUELoop.SetActiveLoop(numCalledBingos > 0);
        }

        /// <summary>
        /// Only reacts to a change, and reapplies the stored disable flags so the overlay and slots
        /// include the new block state.
        /// </summary>
        public void BlockCard(bool block) {
            if (cardBlocked != block) {
                cardBlocked = block;
                DisableCard(disabledSlots, disabledSprite);
            }
        }

        /// <summary>
        /// The overlay shows when either the sprite is disabled or the card is blocked. Any
        /// disabled state also hides the call-bingo button and makes the card untappable. Clearing
        /// the flags does not re-enable them here.
        /// </summary>
        public void DisableCard(bool disableSlots, bool spriteDisabled) {
            disabledSprite = spriteDisabled;
            bool showDisabledCard = spriteDisabled || cardBlocked;
            spriteCardDisabled.SetActive(showDisabledCard);
            DisableSlots(disableSlots);

            if (disableSlots || cardBlocked || showDisabledCard) {
                CheckButtonCallBingo(false);
                Enable(false);
            }
        }

        private void DisableSlots(bool disable) {
            disabledSlots = disable;
            for (int j = 0; j < cardSlotsList.Count; j++) {
                // A blocked card keeps its slots disabled even when disable is false.
                cardSlotsList[j].SetSlotDisabled(disable || cardBlocked);
            }
        }

        /// <summary>
        /// A card that has already called stays untappable even when enable is true; the clickable
        /// animation follows the result.
        /// </summary>
        public override void Enable(bool enable) {
            Disabled = !enable || card.Called;
            animationCardClickable.SetActive(!Disabled);
        }

        /// <summary>
        /// For a ONE_CARD scope the whole card becomes the tap target and its slots are disabled.
        /// For the number scopes each slot receives the power-up instead. Other scopes only store
        /// it.
        /// </summary>
        public void WaitForPowerUp(Bingo75PowerUp powerUp) {
            this.powerUp = powerUp;
            if (powerUp.Scope == "ONE_CARD") {
                DisableSlots(true);
                Enable(true);
            }
            else if (powerUp.Scope == "ONE_CARD_AND_NUMBER" || powerUp.Scope == "ONE_NUMBER") {
                for (int j = 0; j < cardSlotsList.Count; j++) {
                    cardSlotsList[j].WaitForPowerUp(powerUp);
                }
            }
        }

        private void RequestPowerUp() {
            if (powerUp != null) {
                // Sends the power-up id with -1 and this card's id, then hides all power-up
                // tooltips in the current scene.
                bingoGameClient.RequestBingo75PowerUp(powerUp.Uid, -1, cardId);

                var bingoScene = GameController.Instance.CurrentScene as Bingo75GameScene;

                bingoScene.playWidget.powerUpsManager.HideAllTooltips();
            }
        }

        /// <summary>
        /// Applies one marked slot sent as an ISFSObject and refreshes the pattern data. The slot
        /// holding that number is re-initialised without reset, and only patterns containing its
        /// position are rechecked.
        /// </summary>
        public void MarkNumber(ISFSObject marked, List<Bingo75Pattern> patternsList, List<Bingo75Pattern> doubleBingoPatternsList, List<Bingo75Pattern> jackpotPatternsList, int remainingDoubleBingos, int remainingJackpots) {
            this.patternsList = patternsList;
            this.doubleBingoPatternsList = doubleBingoPatternsList;
            this.jackpotBingoPatternsList = jackpotPatternsList;
            this.remainingDoubleBingos = remainingDoubleBingos;
            this.remainingJackpots = remainingJackpots;

            Bingo75CardSlot75 fromServer = new Bingo75CardSlot75(marked);
            int position = -1;
            for (int i = 0; i < cardSlotsList.Count; i++) {
                Bingo75CardSlotWidget cardSlot = cardSlotsList[i];
                if (cardSlot.IsNumber(fromServer.Number)) {
                    cardSlot.Init(fromServer, cardId, false);
                    position = i;
                    break;
                }
            }

            // Hot slots are skipped while the card has called or the call-bingo button is already
            // shown, since that button clears them anyway.
            if (position > -1 && !card.Called && !buttonCallBingo.IsActive()) {
                CheckPatterns(position, false);
            }
        }

        /// <summary>
        /// Builds the union of all still-winnable pattern sets and marks hot slots from it. Called
        /// with no arguments it checks every pattern; with allPositions false only patterns that
        /// include position. When nothing is winnable, all hot slots are cleared.
        /// </summary>
        private void CheckPatterns(int position = 0, bool allPositions = true, bool autoMark = false) {
            List<Bingo75Pattern> activePatternsList = new List<Bingo75Pattern>();
            // Normal patterns stay in play until the card has called and reached its maximum bingo
            // count.
            if (!card.Called || card.Bingos < card.MaxBingos) {
                activePatternsList.AddUniqueRange(patternsList);
            }

            if (remainingDoubleBingos > 0 && !card.DoubleBingo) {
                activePatternsList.AddUniqueRange(doubleBingoPatternsList);
            }

            if (remainingJackpots > 0 && !card.JackpotBingo) {
                activePatternsList.AddUniqueRange(jackpotBingoPatternsList);
            }

            if (activePatternsList.Count > 0) {
                CheckHotSlots(position, activePatternsList, allPositions, autoMark);
            } else {
                DeactivateAllHotSlots();
            }
        }

        /// <summary>
        /// A slot turns hot when it is the only unmarked one in a pattern. Example: a 5-slot row
        /// with 4 marks yields one slot, which is activated. Complete patterns and patterns with
        /// two or more gaps change nothing, and no slot is switched off here.
        /// </summary>
        private void CheckHotSlots(int position, List<Bingo75Pattern> pattern, bool allPositions, bool autoMark) {
            for (int i = 0; i < pattern.Count; i++) {
                if (allPositions || IsPositionInPattern(position, pattern[i])) {
                    List<Bingo75CardSlotWidget> remaining = RemainingToCompletePattern(pattern[i], autoMark);
                    if (remaining.Count == 0) {
                        continue;
                    } else if (remaining.Count == 1) {
                        remaining[0].ActivateHotSlot(true);
                    }
                }
            }
        }

        private void DeactivateAllHotSlots() {
            for (int i = 0; i < cardSlotsList.Count; i++) {
                cardSlotsList[i].ActivateHotSlot(false);
            }
        }

        private bool IsPositionInPattern(int position, Bingo75Pattern pattern) {
            for (int i = 0; i < pattern.Positions.Length; i++) {
                if (pattern.Positions[i] == position) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the slots of a pattern that are not yet marked, in pattern order; autoMark is
        /// passed on to each slot's IsMarked.
        /// </summary>
        private List<Bingo75CardSlotWidget> RemainingToCompletePattern(Bingo75Pattern pattern, bool autoMark = false) {
            List<Bingo75CardSlotWidget> pending = new List<Bingo75CardSlotWidget>();
            for (int i = 0; i < pattern.Positions.Length; i++) {
                int position = pattern.Positions[i];

                // Pattern positions index cardSlotsList directly, so they must fall within 0–24 in
                // the column-major layout.
                if (!cardSlotsList[position].IsMarked(autoMark)) {
                    pending.Add(cardSlotsList[position]);
                }
            }

            return pending;
        }

        private bool IsPatternComplete(Bingo75Pattern pattern) {
            for (int i = 0; i < pattern.Positions.Length; i++) {
                int position = pattern.Positions[i];

                if (!cardSlotsList[position].Disabled) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ignored while blocked. The counter rises at once, so it runs ahead of card.Bingos until
        /// the result arrives, which pauses ball counting and auto-calls.
        /// </summary>
        private void CallBingo() {
            if (!cardBlocked) {
                bingoGameClient.RequestBingo75CallBingo(cardId);
                numCalledBingos++;
            }
        }

        /// <summary>
        /// Plays feedback only when animate is set and at least one prize was won, choosing the
        /// special-round shout when specialRound is true. State is applied on every call with
        /// calledBingos above zero: the card is re-enabled, gets the bingo sprite, and patterns are
        /// rechecked for the prizes still open.
        /// </summary>
        public void BingoCalled(bool successfullBingo, bool successfullDoubleBingo, bool successfullJackpot, int calledBingos, bool animate = true, bool specialRound = false) {
            if (successfullBingo || successfullDoubleBingo || successfullJackpot) {
                if (animate) {
                    PSPluginController.Instance.VibrationController.Vibrate(5);

                    if (!specialRound) {
                        GameClient.Instance.Shouter.Shout(BingoVoiceShouterKeys.Bingo);
                    }
                    else {
                        GameClient.Instance.Shouter.Shout(BingoVoiceShouterKeys.WinSpecialRound);
                    }

                    ShowAnimBingo(successfullBingo);
                    ShowAnimDoubleBingo(successfullDoubleBingo);
                    if (successfullJackpot) {
                        ShowAnimJackpot();
                    }
                }
            }

            // Syncs the local call count with the confirmed count, which ends any pending-call
            // state.
            numCalledBingos = calledBingos;
            if (calledBingos > 0) {
                DisableCard(false, false);
                UpdateCardBoardSprite(true);
                DeactivateAllHotSlots();
                CheckPatterns(0);
            }
        }

        private void ShowAnimBingo(bool bingo) {
            if (bingo) {
                GameClient.Instance.Shouter.Shout(Bingo75ShouterKeys.BINGO);
            }
            animBingoCalled.SetActive(bingo);
        }
        /// <summary>
        /// Prize and currency start as 0 and empty and are filled by WithScene from the current
        /// Bingo75GameScene status. The popup prefab path ends in the room name in title case.
        /// </summary>
        private void ShowAnimJackpot() {
            long jackpotPrize = 0;
            string currency = string.Empty;
            this.WithScene<Bingo75GameScene>(s => {
                jackpotPrize = s.playingGameStatus.JackpotBingoPrize;
                currency = s.playingGameStatus.JackpotBingoPrizeCurrencyType;
            });

            OpenPopupUnique<PopupBingo75Jackpot>("Bingo/Prefabs/Popups/Bingo75/" + bingoGameClient.GetRoomName().ToTitleCase(),
                popup => popup.Init(jackpotPrize, currency));
            PSPluginController.Instance.VibrationController.Vibrate(5);
        }
        private void ShowAnimDoubleBingo(bool doubleBingo) {
            if (doubleBingo) {
                GameClient.Instance.Shouter.Shout(Bingo75ShouterKeys.DOUBLE_BINGO);
            }

            // The double-bingo child is optional; the shout still plays without it.
            if (animDoubleBingoCalled == null) {
                return;
            }

            animDoubleBingoCalled.SetActive(doubleBingo);
        }

        private void UpdateCardBoardSprite(bool bingo) {
            spriteCardBoard.SetSprite(bingo ? "CardBoardBingo" : "CardBoardBase");
        }

        /// <summary>
        /// Returns false and skips everything while the disabled overlay is shown. Otherwise it
        /// stores the balls, marks matching slots and may auto-call bingo. With autoMark the slots
        /// are disabled and patterns rechecked with automatic marking.
        /// </summary>
        public bool UpdateBalls(int[] balls, bool specialRound, bool autoMark, int numBallsToHint, int numBallsToHintSpecial, int numBallsToAutoCallBingo, int numBallsToAutoCallBingoSpecial) {
            if (spriteCardDisabled.IsActive()) {
                return false;
            }

            // Balls are counted only while the button is up and no call is pending; any other
            // state resets the count.
            if (buttonCallBingo.IsActive() && numCalledBingos == card.Bingos) {
                // Example: 10 balls stored and 13 received gives diff 3. With no stored list, the
                // whole new length counts.
                int diff = balls.Length - (this.balls?.Length ?? 0);
                if (diff > 0) {
                    numBallsSinceBingo += diff;
                }
            }
            else {
                numBallsSinceBingo = 0;
            }

            this.balls = balls;
            CheckBalls(autoMark, specialRound, numBallsToHint, numBallsToHintSpecial, numBallsToAutoCallBingo, numBallsToAutoCallBingoSpecial);

            if (autoMark) {
                DisableCard(true, false);
                CheckPatterns(0, autoMark: autoMark);
            }

            return true;
        }

        /// <summary>
        /// Replaces the pattern lists and open prize counts, optionally rechecks every pattern,
        /// then shows the call-bingo button only if the disabled overlay is not active in the
        /// hierarchy.
        /// </summary>
        public void UpdateGameInfo(List<Bingo75Pattern> patternsGameList, List<Bingo75Pattern> doubleBingoPatternsGameList, List<Bingo75Pattern> jackpotBingoPatternsGameList, int remainingDoubleBingos, int remainingJackpots, bool recheckPatterns, bool autoMark) {
            patternsList = patternsGameList;
            doubleBingoPatternsList = doubleBingoPatternsGameList;
            jackpotBingoPatternsList = jackpotBingoPatternsGameList;
            this.remainingDoubleBingos = remainingDoubleBingos;
            this.remainingJackpots = remainingJackpots;

            if (recheckPatterns) {
                CheckPatterns(0, autoMark: autoMark);
            }

            // The button only shows while the disabled overlay is inactive.
            CheckButtonCallBingo(!spriteCardDisabled.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// The button is active when show is set, the card is active, and at least one prize is
        /// still open for which the card has pattern ids. Those are bingos below the maximum, an
        /// unclaimed double bingo, or an unclaimed jackpot.
        /// </summary>
        private void CheckButtonCallBingo(bool show) {
            bool active = show && card.Active &&
                (
                (card.Bingos < card.MaxBingos && card.PatternsUIDs != null && card.PatternsUIDs.Length > 0) ||
                (remainingDoubleBingos > 0 && !card.DoubleBingo && card.PatternsDoubleBingoUIDs != null && card.PatternsDoubleBingoUIDs.Length > 0) ||
                (remainingJackpots > 0 && !card.JackpotBingo && card.PatternsJackpotUIDs != null && card.PatternsJackpotUIDs.Length > 0)
                );

            // On the change from hidden to shown, the ball count restarts, the shouter announces
            // it and hot slots are cleared.
            if (active && !buttonCallBingo.IsActive()) {
                numBallsSinceBingo = 0;

                CurrentShouter.Shout(Bingo75ShouterKeys.CanPushBingo);

                DeactivateAllHotSlots();
            }
            else if (!active) {
                numBallsSinceBingo = 0;
            }

            buttonCallBingo.SetActive(active);
        }

        /// <summary>
        /// For every drawn number on the card, the slot is told whether it is markable. Normal
        /// rounds use numBallsToHint for non-Wild slots; special rounds and Wild slots use the
        /// special count. Afterwards bingo is auto-called when enough balls arrived after the
        /// button appeared.
        /// </summary>
        private void CheckBalls(bool autoMark, bool specialRound, int numBallsToHint, int numBallsToHintSpecial, int numBallsToAutoCallBingo, int numBallsToAutoCallBingoSpecial, bool sendToServer = false) {
            for (int i = 0; i < balls.Length; i++) {
                int number = balls[i];
                if (slotContainerLUT.ContainsKey(number)) {
                    Bingo75CardSlotWidget slotWidget = slotContainerLUT[number];
                    if (slotWidget != null) {
                        int ballsToHintAux = (!specialRound && slotWidget.GetCardSlotType() != Bingo75CardSlot75.SlotType.Wild) ? numBallsToHint : numBallsToHintSpecial;

                        // Second argument example: 20 balls with a hint count of 3 gives true for
                        // indices 0–16 and false for the latest three balls.
                        slotWidget.GetComponent<Bingo75CardSlotWidget>()
                            .SetSlotMarkable(autoMark, i < (balls.Length - ballsToHintAux), ballsToHintAux <= 0, sendToServer);
                    }
                }
            }

            // A negative threshold turns auto-calling off. A threshold of 0 calls on the next
            // check with the button up and no call pending.
            int ballsToAutoCallBingoAux = !specialRound ? numBallsToAutoCallBingo : numBallsToAutoCallBingoSpecial;
            if (buttonCallBingo.IsActive() && numCalledBingos == card.Bingos && ballsToAutoCallBingoAux >= 0 && numBallsSinceBingo >= ballsToAutoCallBingoAux) {
                CallBingo();
                numBallsSinceBingo = 0;
            }
        }

        /// <summary>
        /// At a special round only cards that already called a bingo stay in play; the others get
        /// slots and overlay disabled.
        /// </summary>
        public void CheckSpecialRound() {
            DisableCard(numCalledBingos == 0, numCalledBingos == 0);
        }

        /// <summary>
        /// Cards with a called bingo are reset for the special round: overlays cleared, the bingo
        /// sprite kept, new pattern data stored and the model's called state cleared. Patterns are
        /// rechecked one second later through Unity's Invoke. Power-ups are cleared on every card.
        /// </summary>
        public void SpecialRound(List<Bingo75Pattern> patternsGameList, List<Bingo75Pattern> doubleBingoPatternsGameList, List<Bingo75Pattern> jackpotBingoPatternsGameList, int remainingDoubleBingos, int remainingJackpots) {
            if (numCalledBingos > 0) {
                DisableCard(false, false);
                UpdateCardBoardSprite(true);
                animBingoCalled.SetActive(false);
                animDoubleBingoCalled?.SetActive(false);

                patternsList = patternsGameList;
                doubleBingoPatternsList = doubleBingoPatternsGameList;
                jackpotBingoPatternsList = jackpotBingoPatternsGameList;
                this.remainingDoubleBingos = remainingDoubleBingos;
                this.remainingJackpots = remainingJackpots;

                this.card.CalledBingo(false);

                Invoke(nameof(CheckPatterns), 1);
            }

            DisablePowerUps();
        }

        /// <summary>
        /// Applies a new card snapshot by comparing it with the stored one, which stays in
        /// this.card until near the end. Slot changes re-initialise slots, number changes rebuild
        /// the lookup and re-mark drawn balls. Bingo count or flag increases trigger BingoCalled.
        /// The pending power-up is always cleared.
        /// </summary>
        public void UpdateCard(Bingo75Card75 card, List<Bingo75Pattern> patternsList, List<Bingo75Pattern> doubleBingoPatternsList, List<Bingo75Pattern> jackpotPatternsList, int remainingDoubleBingos, int remainingJackpots, bool specialRound, int numBallsToHint, int numBallsToHintSpecial, int numBallsToAutoCallBingo, int numBallsToAutoCallBingoSpecial) {
            DisableCard(!card.Active, !card.Active);

            this.patternsList = patternsList;
            this.doubleBingoPatternsList = doubleBingoPatternsList;
            this.jackpotBingoPatternsList = jackpotPatternsList;
            this.remainingDoubleBingos = remainingDoubleBingos;
            this.remainingJackpots = remainingJackpots;

            bool somethingChanged = false;
            // Slots are re-read when the snapshot is newer or a power-up is pending, because a
            // power-up can change slots.
            if (card.LastChange > this.card.LastChange || powerUp != null) {
                for (int i = 0; i < cardSlotsList.Count; i++) {
                    Bingo75CardSlotWidget cardSlot = cardSlotsList[i];
                    Bingo75CardSlot75 mySlot = card.Slots[i];
                    // A slot changed when its type or number differs. Only a number change with
                    // the same type is passed to Init as a reset.
                    bool wasOrigin = (mySlot.Type != cardSlot.GetCardSlotType() || mySlot.Number != cardSlot.GetCardSlotNumber());
                    bool wasSpecial = wasOrigin && mySlot.Type == cardSlot.GetCardSlotType();
                    cardSlot.Init(mySlot, cardId, wasSpecial);
                    somethingChanged = somethingChanged ? true : wasOrigin;
                }

                if (card.Bingos < card.MaxBingos || (!card.DoubleBingo && remainingDoubleBingos > 0) ||
                    (!card.JackpotBingo && remainingJackpots > 0)) {
                    CheckPatterns();
                }
            }

            // The lookup is rebuilt when numbers changed or any slot changed; on duplicate numbers
            // the first slot wins. Drawn balls are reapplied without auto-marking.
            if (card.LastChangeOfNumbers != this.card.LastChangeOfNumbers || somethingChanged) {
                slotContainerLUT.Clear();

                for (int i = 0; i < cardSlotsList.Count; i++) {
                    Bingo75CardSlotWidget cardSlot = cardSlotsList[i];
                    int cardSlotNumber = cardSlot.GetCardSlotNumber();
                    if (!slotContainerLUT.ContainsKey(cardSlotNumber)) {
                        slotContainerLUT.Add(cardSlot.GetCardSlotNumber(), cardSlot);
                    }
                }

                CheckBalls(false, specialRound, numBallsToHint, numBallsToHintSpecial, numBallsToAutoCallBingo, numBallsToAutoCallBingoSpecial);
            }

            CheckButtonCallBingo(true);

            // Win flags compare new against stored values, so they must be computed before the
            // assignment below.
            bool successfulBingo = (card.Bingos > this.card.Bingos);
            bool successfulDoubleBingo = card.DoubleBingo && (!this.card.DoubleBingo);
            bool successfulJackpot = card.JackpotBingo && (!this.card.JackpotBingo);
            this.card = card;

            if (successfulBingo || successfulDoubleBingo || successfulJackpot) {
                BingoCalled(successfulBingo, successfulDoubleBingo, successfulJackpot, card.Bingos, specialRound: specialRound);
            }

            // The card is left untappable after every update and the pending power-up is cleared.
            Enable(false);
            powerUp = null;
        }

        /// <summary>
        /// Shows the card-level power-up if set, otherwise the first slot-level one in slot order,
        /// otherwise nothing.
        /// </summary>
        public void ShowCardPowerUp() {
            if (!string.IsNullOrEmpty(card.PowerUpUID)) {
                ShowAnimPowerUp(card.PowerUpUID);
            }
            else {
                string powerUpUID = null;
                for (int i = 0; i < card.Slots.Count; i++) {
                    if (!string.IsNullOrEmpty(card.Slots[i].PowerUpUID)) {
                        powerUpUID = card.Slots[i].PowerUpUID;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(powerUpUID)) {
                    ShowAnimPowerUp(powerUpUID);
                }
            }
        }

        /// <summary>
        /// BINGO_MULTIPLIER_CARD goes to the slot stored under key 0 in the number lookup.
        /// REPLACE_CARD replays the doors. Other ids activate a child object with the same name if
        /// one exists. The choose sound plays only for the listed ids.
        /// </summary>
        public void ShowAnimPowerUp(string uid) {
            if (uid == "BINGO_MULTIPLIER_CARD") {
                if (slotContainerLUT.Count > 0) {
                    slotContainerLUT[0].SetPowerUpMultiplier(uid, true);
                }

                Bingo75SFX.PlayPowerUp(uid, Bingo75SFX.PowerUpSFX.Choose);
            }
            else {
                if (uid == "REPLACE_CARD") {
                    CloseAndOpenDoors();

                }
                else {
                    GameObject animPowerUp = GetChildGameObject(uid);
                    if (animPowerUp != null) {
                        animPowerUp.SetActive(true);
                    }
                }

                if (uid == "REPLACE_CARD" || uid == "SHUFFLE_CARD" || uid == "MIRROR" || uid == "MARK_2_RANDOM" || uid == "RANDOM_CREDITS") {
                    Bingo75SFX.PlayPowerUp(uid, Bingo75SFX.PowerUpSFX.Choose);
                }
            }
        }

        /// <summary>
        /// Turns off power-ups on all slots, drops the pending one and makes the card untappable.
        /// </summary>
        private void DisablePowerUps() {
            for (int i = 0; i < cardSlotsList.Count; i++) {
                cardSlotsList[i].ActivatePowerUps(false);
            }
            powerUp = null;
            Enable(false);
        }
        /// <summary>
        /// Uses the local count, which includes a call that has not been confirmed yet.
        /// </summary>
        public bool GetMaxBingosCalled() {
            return numCalledBingos >= card.MaxBingos;
        }

        /// <summary>
        /// True only when the ball is on this card and its slot is currently hot.
        /// </summary>
        public bool HasCardHotSlotBall(int numBall) {
            return slotContainerLUT.ContainsKey(numBall) && slotContainerLUT[numBall].IsHotSlotActive();
        }
    }
}
