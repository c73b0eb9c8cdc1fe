/*
 * Drives one clickable slot of a 75-number bingo card: it shows the slot's number, its marked
 * state, hint, hot-slot and power-up visuals, and turns touches into mark or power-up requests
 * sent through the bingo game client. Init binds a slot model and card id, keeps or clears the
 * local markable and sentToMark flags, then UpdateInfo rebuilds every sprite and the enabled state
 * from the slot data plus those flags. SetSlotMarkable waits in a coroutine, makes the slot
 * markable and may touch it automatically. WaitForPowerUp arms a pending power-up so the next
 * touch spends it instead of marking. Power-up animations are spawned asynchronously on first use
 * and afterwards just shown or hidden, and a subclass picks numbered sprite variants for HOCUS
 * power-ups.
 */
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace TaldaRio.Bingo {
    using global::Bingo.SFX;

    class Bingo75CardSlotWidget : Button {
        protected tk2dSprite spritePowerUp;

        /// <summary>
        /// Label colours picked in UpdateInfo: unmarked while the slot is neither marked by the
        /// server nor sent to mark locally, marked otherwise.
        /// </summary>
        public Color LabelUnmarked = new Color(0.258823544f, 0.258823544f, 0.32941177f, 1f);
        public Color LabelMarked = new Color(0.533333361f, 0.533333361f, 0.6117647f, 1f);

        private BingoGameClient bingoGameClient = null;
        private tk2dTextMesh labelNumber = null;
        private Node labelNumberNode = null;
        private tk2dBaseSprite spriteMarked = null;
        private tk2dBaseSprite spriteMarkedByPowerUp = null;
        private tk2dSprite spriteEmpty = null;
        /// <summary>
        /// Set by SetPowerUpMultiplier; while true the empty sprite stays hidden, and
        /// ActivatePowerUps(false) switches the multiplier off.
        /// </summary>
        private bool multiplierActive = false;

        private Bingo75CardSlot75 slot = null;
        private int cardId = 0;
        /// <summary>
        /// Set by the SetSlotMarkable coroutine; decides whether a touch sends a mark request or
        /// only blinks the number.
        /// </summary>
        private bool markable = false;
        /// <summary>
        /// True once this widget has asked to mark the slot, before slot.Marked may reflect it;
        /// label colour, sprites and enabled state treat it like a mark.
        /// </summary>
        private bool sentToMark = false;
        private bool showHint = false;
        private tk2dSprite spriteMarkable = null;
        private tk2dSprite spriteHotSlot = null;
        private bool cardDisabled = false;

        private Bingo75CardSlot75.SlotType slotType = Bingo75CardSlot75.SlotType.Empty;

        /// <summary>
        /// Pending power-up armed by WaitForPowerUp; while set, the next touch spends it on this
        /// slot instead of marking.
        /// </summary>
        private Bingo75PowerUp powerUp = null;
        private tk2dSprite spriteSelectableByPowerUp = null;

        private GameObject powerUpAnim;
        /// <summary>
        /// Last visibility asked of the power-up animation, so UpdatePowerUpAnim can apply it
        /// again.
        /// </summary>
        private bool powerUpAnimState;

        protected override void OnAwake() {
            base.OnAwake();

            bingoGameClient = gameClient as BingoGameClient;

            labelNumber = GetChildLabel("LabelNumber");
            labelNumberNode = labelNumber.GetComponent<Node>();
            spriteMarked = GetChildBaseSprite("SpriteMarked");
            spriteMarkedByPowerUp = GetChildBaseSprite("SpriteMarkedByPowerUp");
            spriteEmpty = GetChildSprite("SpriteEmpty");
            spriteMarkable = GetChildSprite("SpriteMarkable");
            spriteHotSlot = GetChildSprite("SpriteLastToBingo");
            spriteHotSlot.SetActive(false);

            spriteSelectableByPowerUp = GetChildSprite("SpriteSelectableByPowerUp");
            spritePowerUp = GetChildSprite("SpritePowerUp");

            // Default unmarked state
            sentToMark = false;

            markable = false;

            showHint = false;

            cardDisabled = false;

            slotType = Bingo75CardSlot75.SlotType.Empty;

            // Every touch goes to Touched with sendToServer left true.
            OnTouched = delegate(Button obj) {
                Touched();
            };
        }

        public void Init(Bingo75CardSlot75 slot, int cardId, bool resetSlot) {
            slotType = slot.Type;

            powerUp = null;

            // If pass to a new card, the card will keep the mark, it won't matter, just if it's not reset
            markable = !resetSlot ? markable && !slot.Marked && !sentToMark : false;

            if (resetSlot) {
                this.ActivateHotSlot(false);
            }

            // If pass to a new card, the card will keep the sentToMark, it won't matter, just if it's not reset
            sentToMark = !resetSlot && !slot.Marked ? sentToMark : false;

            // Runs before this.slot is replaced so CheckPowerUp can compare the new slot's uids
            // with the previous slot's; animations play only when not resetting.
            this.CheckPowerUp(slot, !resetSlot);

            this.slot = slot;
            this.cardId = cardId;

            gameObject.name = "slot" + cardId + "_" + slot.Number;

            UpdateInfo();
        }

        private void CheckPowerUp(Bingo75CardSlot75 slot, bool anim) {
            //.............................CheckPowerUp.............................
            if (slotType != Bingo75CardSlot75.SlotType.Empty) {
                // Only the listed uids show the power-up sprite; an unknown uid changes nothing. A
                // marked slot or one with no uid hides power-ups, which also ends any multiplier.
                if (!slot.Marked && !string.IsNullOrEmpty(slot.PowerUpUID)) {
                    switch (slot.PowerUpUID) {
                        case "RANDOM_COINS":
                        case "RANDOM_CREDITS":
                        case "RANDOM_POINTS":
                        case "RANDOM_PRIZES":
                        case "MARK_ADJACENT_ON_MARK":
                        case "MARK_4_RANDOM_ON_MARK":
                        case "CAKE":
                        case "CANDY":
                        case "MIRROR":
                        case "EXTRA_NUMBER_DIRECT_BINGO":
                        case "HOCUS_T1":
                        case "HOCUS_T2":
                        case "HOCUS_T3":
                            ActivatePowerUpSprite(slot);
                            ActivatePowerUps(true);
                            break;

                        default:
                            break;
                    }
                } else {
                    ActivatePowerUps(false);
                }

                // && binds tighter than ||, so this plays when either the marked-by uid or the
                // power-up uid is non-empty and differs from the previous slot's, or when there is
                // no previous slot.
                if (anim) {
                    // Main condition: it has just one. If I don't know the Uid, or the Uid have changed
                    if (!string.IsNullOrEmpty(slot.MarkedByPowerUpUID) &&
                        (this.slot == null || this.slot.MarkedByPowerUpUID != slot.MarkedByPowerUpUID) ||
                        !string.IsNullOrEmpty(slot.PowerUpUID) &&
                        (this.slot == null || this.slot.PowerUpUID != slot.PowerUpUID)) {
                        //.............................Anims.............................
                        switch (slot.MarkedByPowerUpUID) {
                            case "MARK_4_RANDOM_ON_MARK":
                            case "MARK_ADJACENT_ON_MARK":
                            case "DIRECT_MARK":
                            case "MARK_UP_TO_5_RANDOM":
                            case "MARK_1_RANDOM":
                            case "MARK_2_RANDOM":
                            case "MARK_3_RANDOM":
                                ActivatetePowerUpAnim(slot.MarkedByPowerUpUID);

                                //.............................SFX.............................
                                // Play sfx in slot
                                if (slot.MarkedByPowerUpUID == "MARK_ADJACENT_ON_MARK") {
                                    Bingo75SFX.PlayPowerUp(slot.MarkedByPowerUpUID, Bingo75SFX.PowerUpSFX.Choose);
                                } else if (slot.MarkedByPowerUpUID == "MARK_4_RANDOM_ON_MARK") {
                                    Bingo75SFX.PlayPowerUp(slot.MarkedByPowerUpUID, Bingo75SFX.PowerUpSFX.Activate);
                                }
                                break;

                            default:
                                break;
                        }
                        switch (slot.PowerUpUID) {
                            // CAKE and CANDY show the slot sprite but get no slot animation.
                            case "CAKE":
                            case "CANDY":
                                break;

                            case "EXTRA_NUMBER_DIRECT_BINGO":
                            case "MIRROR":
                            case "RANDOM_PRIZES":
                            case "RANDOM_COINS":
                            case "RANDOM_CREDITS":
                            case "RANDOM_POINTS":
                                ActivatetePowerUpAnim(slot.PowerUpUID);
                                break;

                            default:
                                break;
                        }
                        //.............................Anims.............................
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the multiplier animation and hides the empty-slot sprite while the
        /// multiplier is on.
        /// </summary>
        public void SetPowerUpMultiplier(string uid, bool active = true) {
            multiplierActive = active;
            ActivatetePowerUpAnim(uid, active);
            spriteEmpty.SetActive(!active);
        }

        protected virtual void ActivatePowerUpSprite(Bingo75CardSlot75 slot, bool active = true) {
            spritePowerUp.SetSprite("Slot_" + slot.PowerUpUID);
            spritePowerUp.SetActive(active);
        }

        private void ActivatetePowerUpAnim(string powerUpId, bool active = true) {
            powerUpAnimState = active;

            // The first call spawns the prefab named from the uid under this transform. The
            // callback applies the active value captured at call time, and later calls only toggle
            // the stored object.
            if (powerUpAnim == null) {
                PrefabSpawner.SpawnAsync<GameObject>(
                        BingoGameClient.GenerateResourcePath(
                            "Bingo75PowerUpSlot_{0}".Fmt(powerUpId)),
                        BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame),
                        transform,
                        delegate(GameObject widget) {
                            powerUpAnim = widget;
                            if (powerUpAnim != null) {
                                powerUpAnim.SetActive(active);
                                if (powerUpId == "MARK_2_RANDOM")
                                    Bingo75SFX.PlayPowerUp(powerUpId, Bingo75SFX.PowerUpSFX.Choose);
                            }
                        });
            } else {
                powerUpAnim.SetActive(active);
                if (powerUpId == "MARK_2_RANDOM")
                    Bingo75SFX.PlayPowerUp(powerUpId, Bingo75SFX.PowerUpSFX.Choose);
            }
        }
        /// <summary>
        /// Applies the stored visibility to an animation already spawned.
        /// </summary>
        private void UpdatePowerUpAnim() {
            powerUpAnim.SetActive(powerUpAnimState);
        }

        protected override void SoundOnClick() {
            // Plays the marking sound only when the touch will actually send a mark, which is the
            // same condition as the marking branch in Touched.
            if (markable && !slot.Marked && !sentToMark) {
                Bingo75SFX.PlayMarkedNumber();
            } else {
                base.SoundOnClick();
            }
        }

        /// <summary>
        /// Any slot that is not a Number slot counts as marked; a locally requested mark counts
        /// only when autoMark is true.
        /// </summary>
        public bool IsMarked(bool autoMark) {
            return slotType != Bingo75CardSlot75.SlotType.Number ||
                slot.Marked || (autoMark && sentToMark);
        }

        private void Touched(bool sendToServer = true) {
            if (powerUp != null) {
                // The card id is passed only for the ONE_CARD_AND_NUMBER scope, otherwise -1.
                bingoGameClient.RequestBingo75PowerUp(powerUp.Uid, slot.Number, powerUp.Scope == "ONE_CARD_AND_NUMBER" ? cardId : -1);
                if (powerUp.Uid == "MARK_4_RANDOM_ON_MARK" || powerUp.Uid == "DIRECT_MARK") {
                    Bingo75SFX.PlayPowerUp(powerUp.Uid, Bingo75SFX.PowerUpSFX.Choose);
                }
                // A pending power-up is used by a single touch.
                powerUp = null;
            } else if (markable && !slot.Marked && !sentToMark) {
                if (sendToServer) {
                    bingoGameClient.RequestBingo75MarkNumber(slot.Number, cardId);
                }
                // Set even when sendToServer is false, so an auto-mark still shows the slot as
                // marked locally.
                sentToMark = true;

                UpdateInfo();
            } else if (!markable && !slot.Marked && !sentToMark) {
                // An unmarked slot that is not yet markable blinks its number three times; running
                // actions are stopped first so blinks do not stack.
                NodeAction blink = NodeActionBlink.Create(0.5f, 1.0f).SetNumRepeats(3);
                labelNumberNode.StopAllActions();
                labelNumberNode.RunAction(blink);
            }
        }

        private void UpdateInfo() {

            labelNumber.text = slot.Number.ToString();

            labelNumber.color = !slot.Marked && !sentToMark ? LabelUnmarked : LabelMarked;

            spriteEmpty.SetActive(slotType == Bingo75CardSlot75.SlotType.Empty && !multiplierActive);
            labelNumber.SetActive(slotType != Bingo75CardSlot75.SlotType.Empty);
            // The plain marked sprite appears only when no power-up marked the slot; the power-up
            // variant is shown separately by CheckMarkedByPowerUp.
            spriteMarked.SetActive(string.IsNullOrEmpty(slot.MarkedByPowerUpUID) && slotType != Bingo75CardSlot75.SlotType.Empty && (slot.Marked || sentToMark));

            // Invoke looks the method up by its name, so renaming CheckMarkedByPowerUp would
            // silently stop the delayed power-up mark sprite.
            Invoke("CheckMarkedByPowerUp", 0.6f);

            if (slotType != Bingo75CardSlot75.SlotType.Empty) {
                if (slot.Marked || sentToMark || string.IsNullOrEmpty(slot.PowerUpUID)) {
                    ActivatePowerUps(false);
                }
            }

            // A refresh can keep the hint or turn it off, never turn it on; it stays only while
            // markable and neither marked sprite is shown.
            showHint = showHint && markable && (!spriteMarked.IsActive() && !spriteMarkedByPowerUp.IsActive());
            ShowHint(showHint);

            ActivateHotSlot(this.IsHotSlotActive());

            // Each refresh clears the power-up selection highlight; WaitForPowerUp shows it again.
            spriteSelectableByPowerUp.SetActive(false);
            
            CheckEnabled();
        }

        private void CheckMarkedByPowerUp() {
            spriteMarkedByPowerUp.SetActive(!string.IsNullOrEmpty(slot.MarkedByPowerUpUID) && slotType != Bingo75CardSlot75.SlotType.Empty && (slot.Marked || sentToMark));
        }

        private void ShowHint(bool showHint) {
            // The hint sound plays only when the hint goes from hidden to shown.
            if (!spriteMarkable.IsActive() && showHint) {
                Bingo75SFX.PlaySlotHint();
            }
            spriteMarkable.SetActive(showHint);
        }

        public void SetSlotDisabled(bool disabled) {
            cardDisabled = disabled;
            CheckEnabled();
        }

        private void CheckEnabled() {
            // Normal case: no pending power-up, card enabled, a non-empty unmarked slot. Power-up
            // case: ignores cardDisabled but needs a slot with no power-up of its own and not
            // marked by one. For example, with a pending power-up and a disabled card, an unmarked
            // plain number slot is still enabled.
            Enable((powerUp == null && !cardDisabled && slotType != Bingo75CardSlot75.SlotType.Empty && !slot.Marked && !sentToMark) ||
                (powerUp != null && slotType != Bingo75CardSlot75.SlotType.Empty && !slot.Marked && !sentToMark && string.IsNullOrEmpty(slot.PowerUpUID) && string.IsNullOrEmpty(slot.MarkedByPowerUpUID)));
        }

        public override void Enable(bool enable) {
            base.Enable(enable);
            // Disabling also hides the hot-slot sprite.
            if (!enable) {
                this.ActivateHotSlot(false);
            }
        }

        public void ActivateHotSlot(bool activate) {
            // The hot-slot sprite never shows together with the hint.
            spriteHotSlot.SetActive(activate && !showHint);
        }

        /// <summary>
        /// Returns the first and last characters joined, so a one-character word repeats it, e.g.
        /// "A" gives "AA"; empty or null gives an empty string.
        /// </summary>
        private string GetFirstAndLast(string word) {
            if (word == string.Empty || word == null) {
                return string.Empty;
            }

            string firstChar, lastChar;

            firstChar = word.Substring(0, 1);
            lastChar  = word.Substring(word.Length - 1, 1);

            return firstChar + lastChar;
        }

        public bool IsNumber(int number) {
            return slot.Number == number;
        }

        public void SetSlotMarkable(bool autoMark, bool showHint, bool shouldDelayIt, bool sendToServer = false) {
            if (IsActive) {
                // The delay is 0 only when neither shouldDelayIt nor autoMark is set, otherwise
                // 0.6 s, the same delay used for the power-up mark sprite. Nothing happens while
                // the widget is inactive.
                StartCoroutine(SetSlotMarkable(autoMark, showHint, !shouldDelayIt && !autoMark ? 0f : 0.6f, sendToServer));
            }
        }

        private IEnumerator SetSlotMarkable(bool autoMark, bool showHint, float delayTime, bool sendToServer = false) {
            yield return new WaitForSeconds(delayTime);

            // Read after the wait, so a mark arriving during the delay keeps the slot unmarkable.
            markable = !slot.Marked;

            this.showHint = showHint && markable && (!spriteMarked.IsActive() && !spriteMarkedByPowerUp.IsActive());

            // With autoMark the hint is stored but not shown.
            ShowHint(this.showHint && !autoMark);

            // Re-applies the current hot-slot state so it hides if the hint is now shown.
            this.ActivateHotSlot(this.IsHotSlotActive());

            if (!slot.Marked && !sentToMark) {
                if (autoMark) {
                    // Marks through Touched; sendToServer defaults to false, so only the local
                    // flag and visuals change unless the caller asks otherwise.
                    this.Touched(sendToServer);
                }
            }
        }

        public bool IsHotSlotActive() {
            return spriteHotSlot.IsActive();
        }

        public Bingo75CardSlot75.SlotType GetCardSlotType() {
            return slot.Type;
        }

        public int GetCardSlotNumber() {
            return slot.Number;
        }

        public void WaitForPowerUp(Bingo75PowerUp powerUp) {
            this.powerUp = powerUp;
            CheckEnabled();
            // The selection highlight follows the enabled state CheckEnabled just computed.
            spriteSelectableByPowerUp.SetActive(!Disabled);
        }

        public void ActivatePowerUps(bool active) {
            spritePowerUp.SetActive(active);
            // Turning power-ups off also ends an active multiplier, always with the
            // BINGO_MULTIPLIER_CARD uid.
            if (!active && multiplierActive) {
                SetPowerUpMultiplier("BINGO_MULTIPLIER_CARD", false);
            }
            powerUp = null;
        }
    }

    class Bingo75CardSlotWidgetHocus75 : Bingo75CardSlotWidget {
        protected override void ActivatePowerUpSprite(Bingo75CardSlot75 slot, bool active = true) {
            if (slot != null && slot.PowerUpUID.Contains("HOCUS_")) {
                // Picks one of three sprite variants from the number, e.g. number 14 gives 14 % 3
                // + 1 = 3 and "Slot_HOCUS_T1_3" for HOCUS_T1.
                int index = (slot.Number % 3) + 1;
                spritePowerUp.SetSprite("Slot_" + slot.PowerUpUID + "_" + index);
                spritePowerUp.SetActive(active);
            } else {
                base.ActivatePowerUpSprite(slot, active);
            }
        }
    }
}
