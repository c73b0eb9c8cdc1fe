/*
 * Shows a compact cover for one bingo room, with its name, pot, super-bingo ball, start countdown
 * and two buttons: one buys a single card, the other buys every remaining card. UpdateCover stores
 * the room and then refreshes the info, the pot and the buttons in that order. A "room.buyCards"
 * server message for the same room refreshes only the bought count and the buttons, using the
 * count from the message. Each button has an Enabled and a Disabled child layer that are toggled
 * together with the button's own state. OnAwake resolves every child by path and must run before
 * any update.
 */
using System;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class MiniCoverWidget : Widget {
    public Color DarkBlue;
    public Color LightBlue;

    /// <summary>
    /// Stays null until the first UpdateCover call, which uses that null to detect its first run.
    /// </summary>
    public BingoRoom Room { get; private set; }

    tk2dTextMesh labelRoomName;
    tk2dTextMesh labelPlaying;
    public tk2dTextMesh labelPot { get; private set; }
    Node ballAnim;
    Button buttonBuyCard;
    GameObject enabledLayerOneCard;
    GameObject disabledLayerOneCard;
    tk2dTextMesh labelBuyOneCard;
    tk2dTextMesh labelBuyOneCardPrice;
    Button buttonBuyMaxCards;
    GameObject enabledLayerMaxCards;
    GameObject disabledLayerMaxCards;
    tk2dTextMesh labelBuyMaxCards;
    tk2dTextMesh labelBuyMaxCardsPrice;
    GameObject discountLayer;
    TimerWidget timerWidget;
    tk2dSprite background;
    tk2dTextMesh labelCardsBought;
    public tk2dSpriteAnimator animationFire { get; private set; }
    BingoGameClient client;

    #region CommServer

    protected override void RegisterServerCommands() {
        base.RegisterServerCommands();
        SubscribeToServerExtension("room.buyCards", OnBuyCards);
    }

    /// <summary>
    /// Missing keys fall back to an empty name and 0 cards. Messages for other rooms are ignored.
    /// </summary>
    void OnBuyCards(ISFSObject obj) {
        var roomName = obj.GetString("roomName", string.Empty);
        var boughtCards = obj.GetInt("boughtCards", 0);

        // Room.BoughtCards is not updated here; only the label and the buttons follow the
        // message's count.
        if (roomName.Equals(Room.RoomName)) {
            labelCardsBought.text = string.Format("{0} {1}", boughtCards, Locales.Instance.Get("BingoGameScene.Cards"));
            UpdateButtons(boughtCards);
        }
    }
    #endregion

    #region Methods
    protected override void OnAwake() {
        base.OnAwake();

        labelPot = GetChildLabel("LabelPotCoins");
        labelRoomName = GetChildLabel("LabelRoomName");
        labelPlaying = GetChildLabel("LabelPlaying");
        ballAnim = GetChildNode("BallAnim");
        animationFire = GetChildWidget<tk2dSpriteAnimator>("AnimationFire");
        buttonBuyCard = GetChildButton("ButtonBuyCard");
        enabledLayerOneCard = buttonBuyCard.GetChildGameObject("Enabled");
        disabledLayerOneCard = buttonBuyCard.GetChildGameObject("Disabled");
        labelBuyOneCardPrice = buttonBuyCard.GetChildLabel("Enabled/LabelCoins");
        labelBuyOneCard = buttonBuyCard.GetChildLabel("Enabled/LabelNumCards");
        buttonBuyMaxCards = GetChildButton("ButtonBuyMaxCards");
        enabledLayerMaxCards = buttonBuyMaxCards.GetChildGameObject("Enabled");
        disabledLayerMaxCards = buttonBuyMaxCards.GetChildGameObject("Disabled");
        labelBuyMaxCards = buttonBuyMaxCards.GetChildLabel("Enabled/LabelNumCards");
        labelBuyMaxCardsPrice = buttonBuyMaxCards.GetChildLabel("Enabled/LabelCoins");
        discountLayer = buttonBuyMaxCards.GetChildGameObject("DiscountLayer");
        background = GetComponent<tk2dSprite>();
        labelCardsBought = GetChildLabel("LabelCardsBought");
        client = this.gameClient as BingoGameClient;

        // Starts with both buttons showing their Enabled layers, and with the discount layer and
        // the playing label hidden.
        labelPlaying.SetActive(false);
        timerWidget = this.GetChildWidget<TimerWidget>("Timer");
        enabledLayerOneCard.SetActive(true);
        enabledLayerMaxCards.SetActive(true);
        disabledLayerOneCard.SetActive(false);
        disabledLayerMaxCards.SetActive(false);
        discountLayer.SetActive(false);
    }

    public void UpdateCover(BingoRoom room) {
        // Must be read before Room is overwritten. On the first call only, the one-card price is
        // written to both the enabled and the disabled label, so later calls leave those prices
        // unchanged.
        bool initCover = Room == null;
        Room = room;

        if (initCover) {
            labelBuyOneCardPrice.text = Room.GetPriceCards().ToStringLocale();
            buttonBuyCard.GetChildLabel("Disabled/LabelCoins").Map(l => {
                l.text = labelBuyOneCardPrice.text;
            });
        }

        UpdateCoverInfo();
        UpdatePotInfo();
        UpdateButtons(Room.BoughtCards);
    }

    void UpdateCoverInfo() {
        labelRoomName.text = Room.PrettyName;
        labelCardsBought.text = string.Format("{0} {1}", Room.BoughtCards, Locales.Instance.Get("BingoGameScene.Cards"));

        // While the player is in the active round, the cover uses the dark theme, shows the
        // playing label and hides the timer. Otherwise it uses the light theme and restarts the
        // countdown. The buttons enabled here can be disabled again by UpdateButtons, which
        // UpdateCover calls afterwards, so its state wins.
        if (Room.PlayingOnActiveRound) {
            background.color = DarkBlue;
            labelRoomName.color = Color.white;
            labelCardsBought.color = Color.white;
            labelPlaying.SetActive(true);
            timerWidget.SetActive(false);
        } else {
            buttonBuyCard.Enable();
            buttonBuyMaxCards.Enable();
            background.color = LightBlue;
            labelRoomName.color = DarkBlue;
            labelCardsBought.color = DarkBlue;
            labelPlaying.SetActive(false);
            timerWidget.SetActive(true);
            timerWidget.Reset();
            // Reset runs first so the previous countdown is cleared; the start is now and the end
            // argument is Room.GetRoomTimeLeftToStart().
            timerWidget.Init(TimerWidget.TimerMode.CountDown, TimeUtils.CurrentTimeMillis(), Room.GetRoomTimeLeftToStart(), TimerWidget.ProgressDirection.Right);
        }
    }

    void UpdatePotInfo() {
        // The pot is the sum of both jackpots; for example, 1000 plus 250 shows 1250 in locale
        // format.
        labelPot.text = (Room.GetJackpot() + Room.GetSuperBingoJackpot()).ToStringLocale();

        // The ball appears only while the super-bingo jackpot is positive. Fire plays once the
        // ball number reaches the hot-ball threshold; for example, ball 40 with a threshold of 35
        // shows fire.
        if (Room.GetSuperBingoJackpot() > 0) {
            ballAnim.SetActive(true);
            ballAnim.GetChildLabel("LabelBall").text = Room.GetSuperBingoBall().ToString();
            if (Room.GetSuperBingoBall() >= Room.GetSuperBingoHotBall()) {
                animationFire.SetActive(true);
            } else {
                animationFire.SetActive(false);
            }
        } else {
            ballAnim.SetActive(false);
        }
    }

    void UpdateButtons(int boughtCards) {
        // The remaining count and price are computed up front. For example, max 4 with 1 bought
        // gives 3 cards costing 3 times the card price; when all cards are bought, both are 0.
        var maxCardsToBuy = Room.GetMaxCards() - boughtCards;
        var maxCardsPrice = Room.GetPriceCards() * maxCardsToBuy;

        // There are three states. With cards left during an active round, the disabled layers show
        // the remaining count and price. With cards left outside a round, the enabled layers and
        // buy handlers are set. With no cards left, "+0" and "0" are shown and both buttons are
        // disabled.
        if (boughtCards < Room.GetMaxCards()) {
            if (Room.PlayingOnActiveRound) {
                enabledLayerOneCard.SetActive(false);
                enabledLayerMaxCards.SetActive(false);
                disabledLayerOneCard.SetActive(true);
                disabledLayerMaxCards.SetActive(true);
                buttonBuyMaxCards.GetChildLabel("Disabled/LabelNumCards").Map(l => {
                    l.text = string.Format("+{0}", maxCardsToBuy);
                });
                buttonBuyMaxCards.GetChildLabel("Disabled/LabelCoins").Map(l => {
                    l.text = maxCardsPrice.ToStringLocale();
                });
                buttonBuyCard.Disable();
                buttonBuyMaxCards.Disable();
            } else {
                enabledLayerOneCard.SetActive(true);
                enabledLayerMaxCards.SetActive(true);
                disabledLayerOneCard.SetActive(false);
                disabledLayerMaxCards.SetActive(false);
                buttonBuyCard.Enable();
                buttonBuyMaxCards.Enable();
                // Handlers are assigned with `=`, so each refresh replaces the previous ones. When
                // coins are short, the NO_COINS decision point fires instead of a purchase.
                buttonBuyCard.OnTouched = delegate (Button _) {
                    if (client.Player.UserVariables.Coins >= Room.GetPriceCards()) {
                        client.BuyCardsOtherRoom(Room.RoomName, Room.NameDynRoom, 1);
                    } else {
                        CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_COINS, null);
                    }
                };
                labelBuyMaxCards.Map(l => {
                    l.text = string.Format("+{0}", maxCardsToBuy);
                });
                labelBuyMaxCardsPrice.Map(l => {
                    l.text = maxCardsPrice.ToStringLocale();
                });

                buttonBuyMaxCards.OnTouched = delegate (Button _) {
                    // The coin check uses the discounted price when a discount is displayed.
                    if (client.Player.UserVariables.Coins >= Mathf.CeilToInt(maxCardsPrice - Room.MaxCardsDiscount * maxCardsPrice / 100f)) {
                        // maxCardsToBuy is the value computed when this handler was assigned, not
                        // when the button is touched.
                        client.BuyCardsOtherRoom(Room.RoomName, Room.NameDynRoom, maxCardsToBuy);
                    } else {
                        CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.NO_COINS, null);
                    }
                };
            }
        } else {
            labelBuyMaxCards.Map(l => {
                l.text = "+0";
            });
            labelBuyMaxCardsPrice.Map(l => {
                l.text = "0";
            });
            enabledLayerOneCard.SetActive(false);
            enabledLayerMaxCards.SetActive(false);
            disabledLayerOneCard.SetActive(true);
            disabledLayerMaxCards.SetActive(true);
            buttonBuyCard.Disable();
            buttonBuyMaxCards.Disable();
        }

        // Runs after every buy state, so labelBuyMaxCardsPrice is overwritten with the discounted
        // price, including the "0" from the all-bought state. The normal price goes to a separate
        // label.
        if (Room.MaxCardsDiscount > 0) {
            discountLayer.SetActive(true);
            GetChildLabel("DiscountSprite/AmountLabel").Map(l => {
                l.text = String.Format("{0}%", Room.MaxCardsDiscount);
            });
            var calculation = Room.MaxCardsDiscount * maxCardsPrice / 100f;
            var discountPrice = maxCardsPrice - calculation;
            labelBuyMaxCardsPrice.Map(l => {
                l.text = discountPrice.ToStringLocale(0);
            });
            GetChildLabel("NormalPrice").Map(l => {
                l.text = maxCardsPrice.ToStringLocale();
            });
            GetChildLabel("Enabled/LabelMaxCards").SetActive(false);
            GetChildLabel("Disabled/LabelMaxCards").SetActive(false);
            // The Line sprite shows only when maxCardsPrice is above 0.
            GetChildSprite("Line").SetActive(maxCardsPrice > 0);
        } else {
            // Without a discount, the discount layer is hidden and both max-cards labels are shown
            // again.
            discountLayer.gameObject.SetActive(false);
            GetChildLabel("Enabled/LabelMaxCards").SetActive(true);
            GetChildLabel("Disabled/LabelMaxCards").SetActive(true);
        }
    }

    #endregion
}
