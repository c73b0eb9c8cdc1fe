/*
 * Runs a bingo room's card store before a game: six bundle buttons, an auto-buy tab with sliders,
 * a lucky ball button and a pre-game countdown. Server status reaches OnBingoStatusReceived and
 * UpdateCardsBought, which rebuild the purchased and remaining card id lists and pass the number
 * of free slots to every BingoBuyButton.UpdateState. A purchase picks random ids from the
 * remaining list, sends them through bingoGameClient and records them in purchasedCardsSent. It
 * then disables the buttons until the store.buy reply or a 4 second fallback. The static fields
 * maxRoomCards, purchasedCardsConfirmed and freeCardsAmount are shared between the widget and its
 * nested buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bingo;
using Bingo.SFX;
using TaldaRio;
using TaldaRio.Extensions;
using static TaldaRio.Interpolator;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

public class BingoBuyWidget : Node
{
    /// <summary>
    /// Wraps the child button named ButtonCards plus Idx+1. Of its four layers, at most one of
    /// Normal, Disabled, Gift and DisabledGift is active, chosen from the enabled state and
    /// isGiftButtonActive.
    /// </summary>
    public class BingoBuyButton
    {
        public Button ButtonBuy;

        public GameObject Normal;

        public tk2dTextMesh LabelNumCards;

        public tk2dTextMesh LabelCards;

        public tk2dTextMesh LabelCoins;

        public tk2dSprite SpriteCoins;

        public GameObject ShiningParticles;

        public bool IsGiftButton { get; private set; }

        public bool IsMaxButton { get; private set; }

        public GameObject Gift;

        public tk2dTextMesh LabelNumCardsGift;

        public tk2dSprite SpriteGift;

        public GameObject ShiningParticlesGift;

        public GameObject Disabled;

        public tk2dTextMesh LabelNumCardsDisabled;

        public tk2dTextMesh LabelCoinsDisabled;

        public GameObject DisabledGift;

        public tk2dTextMesh LabelNumCardsGiftDisabled;

        /// <summary>
        /// Set by UpdateCost so that the next Update re-aligns the coin sprite once, after the
        /// label and price have changed.
        /// </summary>
        private bool isDirty;

        public int Idx;

        public int Cards;

        /// <summary>
        /// Gift count from before the last UpdateGiftedNumberCards call; UpdateState treats a drop
        /// below it as a gift use in progress.
        /// </summary>
        private int oldGiftAmount;

        public int Gifts;

        /// <summary>
        /// Price of one card; the shown total is Cards times Cost.
        /// </summary>
        public int Cost;

        public bool CanUseGiftCards;

        /// <summary>
        /// Last value passed to UpdateState, reused when UpdateGiftedNumberCards refreshes the
        /// state.
        /// </summary>
        private int remainingCards;

        private BingoBuyWidget parentBuyWidget;

        /// <summary>
        /// Chooses between the normal and gift layer sets in EnableButton and decides which touch
        /// handler is installed.
        /// </summary>
        private bool isGiftButtonActive;

        private ISFSObject roomVars;

        private tk2dTextMesh discountLabel;

        private tk2dTextMesh finalPriceLabel;

        private tk2dTextMesh labelCardsDisabled;

        private tk2dSprite lineSprite;

        public BingoBuyButton(BingoBuyWidget buyWidget, int idx, bool isGiftButton, bool isMaxButton, int cards, int cost)
        {
            Idx = idx;
            parentBuyWidget = buyWidget;
            // Negative bundle sizes or prices are clamped to zero, so the total shown is never
            // negative.
            Cards = Mathf.Max(0, cards);
            Cost = Mathf.Max(0, cost);
            IsGiftButton = isGiftButton;
            IsMaxButton = isMaxButton;
            // UpdateNormalButton at the end of the constructor resets this to false, so the gift
            // layout only appears once UpdateGiftedNumberCards reports gifts.
            isGiftButtonActive = IsGiftButton;
            ButtonBuy = parentBuyWidget.GetChildButton("ButtonCards" + (idx + 1));
            Normal = ButtonBuy.GetChildGameObject("Normal");
            LabelNumCards = ButtonBuy.GetChildLabel("LabelNumCards");
            LabelCards = ButtonBuy.GetChildLabel("LabelCards");
            LabelCoins = ButtonBuy.GetChildLabel("LabelCoins");
            SpriteCoins = ButtonBuy.GetChildSprite("SpriteCoins");
            ShiningParticles = ButtonBuy.GetChildGameObject("ParticleShining");
            Gift = ButtonBuy.GetChildGameObject("Gift");
            LabelNumCardsGift = ButtonBuy.GetChildLabel("LabelNumCardsGift");
            SpriteGift = ButtonBuy.GetChildSprite("SpriteGift");
            ShiningParticlesGift = ButtonBuy.GetChildGameObject("ParticleShiningGift");
            Disabled = ButtonBuy.GetChildGameObject("Disabled");
            LabelNumCardsDisabled = ButtonBuy.GetChildLabel("LabelNumCardsDisabled");
            LabelCoinsDisabled = ButtonBuy.GetChildLabel("LabelCoinsDisabled");
            DisabledGift = ButtonBuy.GetChildGameObject("DisabledGift");
            LabelNumCardsGiftDisabled = ButtonBuy.GetChildLabel("LabelNumCardsGiftDisabled");
            roomVars = parentBuyWidget.bingoGameClient.GetRoomVariables("r");
            discountLabel = ButtonBuy.GetChildLabel("AmountLabel");
            finalPriceLabel = ButtonBuy.GetChildLabel("FinalPrice");
            labelCardsDisabled = ButtonBuy.GetChildLabel("LabelCardsDisabled");
            lineSprite = ButtonBuy.GetChildSprite("Line");
            ButtonBuy.BlockInput = false;
            UpdateNormalButton();
        }

        /// <summary>
        /// Called every frame from the widget's OnUpdate. It does work only when flagged dirty and
        /// the coin sprite exists. The new x is half the current width minus half the max-bounds
        /// width: bounds 20 and max 40 give -20 + 10 = -10.
        /// </summary>
        public void Update()
        {
            if (isDirty && ((bool)SpriteCoins ? true : false))
            {
                isDirty = false;
                SpriteCoins.gameObject.transform.localPosition = new Vector3((0f - SpriteCoins.GetMaxBounds().size.x) * 0.5f + SpriteCoins.GetBounds().size.x * 0.5f, SpriteCoins.gameObject.transform.localPosition.y, SpriteCoins.gameObject.transform.localPosition.z);
            }
        }

        /// <summary>
        /// Room variables are fetched again here so later checks read current values. Example:
        /// enable false with gift mode off shows only Disabled.
        /// </summary>
        private void EnableButton(bool enable)
        {
            roomVars = parentBuyWidget.bingoGameClient.GetRoomVariables("r");
            ButtonBuy.Enable(enable);
            Normal.SetActive(enable && !isGiftButtonActive);
            Disabled.SetActive(!enable && !isGiftButtonActive);
            if ((bool)Gift)
            {
                Gift.SetActive(enable && isGiftButtonActive);
            }
            if ((bool)DisabledGift)
            {
                DisabledGift.SetActive(!enable && isGiftButtonActive);
            }
        }

        /// <summary>
        /// Switches to buy mode. It sets the box sprite (bgBoxMax for the max button), re-applies
        /// the current enabled state with the gift layers off, and writes the "+N" labels. It
        /// replaces OnTouched, so only the latest mode's handler stays attached.
        /// </summary>
        private void UpdateNormalButton()
        {
            ButtonBuy.UpdateSprite("bgBox");
            isGiftButtonActive = false;
            if (IsMaxButton)
            {
                ButtonBuy.UpdateSprite("bgBoxMax");
            }
            EnableButton(ButtonBuy.enabled);
            LabelNumCardsDisabled.text = (LabelNumCards.text = $"+{Cards}");
            LabelNumCards.SetActive();
            LabelNumCardsDisabled.SetActive();
            if ((bool)LabelNumCardsGift)
            {
                LabelNumCardsGift.SetActive(isActive: false);
            }
            if ((bool)LabelNumCardsGiftDisabled)
            {
                LabelNumCardsGiftDisabled.SetActive(isActive: false);
            }
            UpdateCost();
            ButtonBuy.OnTouched = delegate
            {
                // onZero false marks a manual purchase; the timer's automatic single-card buy
                // passes true.
                parentBuyWidget.BuyCards(Cards, false);
                int result = 0;
                // LabelCoins holds the undiscounted total, so particles need the player's coins to
                // cover that full amount. A label that does not parse as an int shows no
                // particles.
                if (int.TryParse(LabelCoins.text, out result) && GameClient.Instance.Player.UserVariables.Coins >= result)
                {
                    UnityEngine.Object.Instantiate(parentBuyWidget.buyParticle, ButtonBuy.transform.position, Quaternion.identity);
                    BingoGameScene bingoGameScene = GameController.Instance.CurrentScene as BingoGameScene;
                    if (bingoGameScene.TournamentsWidget.IsActiveInHierarchy)
                    {
                        bingoGameScene.TournamentsWidget.ShowTrophyParticles(BingoTournamentPaytableElementData.PointTypeEnum.BUY_CARD, Cards, IsMaxButton);
                    }
                }
            };
        }

        /// <summary>
        /// Switches to gift mode: shows the gift count instead of "+N", uses the gift box sprite
        /// and makes a touch spend the gifts rather than coins.
        /// </summary>
        private void UpdateGiftButton()
        {
            isGiftButtonActive = true;
            EnableButton(ButtonBuy.enabled);
            LabelNumCardsGiftDisabled.text = (LabelNumCardsGift.text = Gifts.ToString());
            LabelNumCardsGift.SetActive();
            LabelNumCardsGiftDisabled.SetActive();
            LabelNumCards.SetActive(isActive: false);
            LabelNumCardsDisabled.SetActive(isActive: false);
            ButtonBuy.UpdateSprite("bgBoxGift");
            ButtonBuy.UpdateState();
            ButtonBuy.OnTouched = delegate
            {
                parentBuyWidget.UseGiftCards(Gifts, ButtonBuy);
                UnityEngine.Object.Instantiate(parentBuyWidget.buyParticle, ButtonBuy.transform.position, Quaternion.identity);
                // Gifts is only changed through UpdateGiftedNumberCards, so this falls back to buy
                // mode only if the count was already zero or less when touched.
                if (Gifts <= 0)
                {
                    UpdateNormalButton();
                }
            };
        }

        /// <summary>
        /// Example: 5 cards at a price of 10 gives 50 on both coin labels.
        /// </summary>
        private void UpdateCost()
        {
            int total = Cards * Cost;
            LabelCoinsDisabled.text = (LabelCoins.text = total.ToString());
            if (IsMaxButton)
            {
                GameObject childGameObject = ButtonBuy.GetChildGameObject("DiscountLayer");
                if ((bool)childGameObject)
                {
                    roomVars = parentBuyWidget.bingoGameClient.GetRoomVariables("r");
                    // A missing room variable reads as -1, which hides the discount layer.
                    // Example: 20 percent of 50 is 10, so the final price is 40.
                    float discountPercent = roomVars.GetFloat("maxCardsDiscount", -1f);
                    if (discountPercent > 0f)
                    {
                        discountLabel.text = discountPercent + "%";
                        float discount = discountPercent * total / 100f;
                        float finalPrice = total - discount;
                        finalPriceLabel.text = finalPrice.ToString();
                        LabelCoins.transform.position = labelCardsDisabled.transform.position;
                        LabelCards.SetActive(isActive: false);
                        labelCardsDisabled.SetActive(isActive: false);
                        lineSprite.SetActive(finalPrice > 0f);
                    }
                    else
                    {
                        childGameObject.gameObject.SetActive(value: false);
                    }
                }
            }
            isDirty = true;
        }

        /// <summary>
        /// Recomputes whether the button can be used, given how many card slots the player still
        /// has free in this room.
        /// </summary>
        public void UpdateState(int remainingCards)
        {
            BingoGameScene bingoGameScene = GameController.Instance.CurrentScene as BingoGameScene;
            if ((bool)bingoGameScene)
            {
                // Removing the handler before adding it keeps one subscription however often
                // UpdateState runs.
                bingoGameScene.OnPotUpdateDelegate -= UpdateGiftCardsWithPot;
                bingoGameScene.OnPotUpdateDelegate += UpdateGiftCardsWithPot;
            }
            this.remainingCards = remainingCards;
            if (IsMaxButton)
            {
                // The max button's bundle follows the free slots: 25 room cards with 7 bought
                // gives +18, priced again through UpdateCost.
                Cards = remainingCards;
                LabelNumCardsDisabled.text = (LabelNumCards.text = $"+{Cards}");
                UpdateCost();
            }
            roomVars = parentBuyWidget.bingoGameClient.GetRoomVariables("r");
            // This is false only for a gift button that holds gifts but may not use them yet, and
            // that case is disabled in the else branch.
            if ((IsGiftButton && CanUseGiftCards) || !IsGiftButton || (IsGiftButton && Gifts < 1))
            {
                // A gift button whose count just dropped, while cards are already owned and gifts
                // remain, stays disabled until a later update.
                if (IsGiftButton && remainingCards < BingoBuyWidget.maxRoomCards && Gifts > 0 && oldGiftAmount > Gifts)
                {
                    EnableButton(enable: false);
                    return;
                }
                // With gifts available, the button is usable only while used free cards are below
                // maxFreeCards (default 1), confirmed cards are below the room maximum, and gift
                // use is allowed. Enable and Disable act on the button itself without switching
                // layers.
                if (Gifts > 0 && IsGiftButton)
                {
                    int maxFreeCards = roomVars.GetInt("maxFreeCards", 1);
                    if (BingoBuyWidget.freeCardsAmount < maxFreeCards && BingoBuyWidget.purchasedCardsConfirmed.Count < BingoBuyWidget.maxRoomCards && CanUseGiftCards)
                    {
                        ButtonBuy.Enable();
                    }
                    else
                    {
                        ButtonBuy.Disable();
                    }
                    return;
                }
                // A gift button with no gifts left, in a room offering a max-cards discount, stays
                // usable while more than one slot is free.
                if (roomVars.GetFloat("maxCardsDiscount", -1f) > 0f && IsGiftButton)
                {
                    EnableButton(remainingCards > 1);
                    return;
                }
                // A normal bundle is disabled when its size exceeds the free slots (3 free, bundle
                // 5). Otherwise the button is disabled only at zero free slots, which covers a max
                // button whose Cards became 0.
                bool enable = !((Cards != 0 && Gifts <= 0) ? (remainingCards < Cards) : (remainingCards == 0));
                EnableButton(enable);
            }
            else
            {
                EnableButton(enable: false);
            }
        }

        /// <summary>
        /// Handler for the scene's pot updates. It re-evaluates a gift button only when gift use
        /// changes from not allowed to allowed. Here a missing maxFreeCards reads as 0, so a button
        /// still holding gifts stays disabled in that case.
        /// </summary>
        private void UpdateGiftCardsWithPot(bool canUseGiftCards)
        {
            if (!CanUseGiftCards && canUseGiftCards && IsGiftButton)
            {
                roomVars = parentBuyWidget.bingoGameClient.GetRoomVariables("r");
                int maxFreeCards = roomVars.GetInt("maxFreeCards", 0);
                EnableButton((Gifts <= 0) ? (BingoBuyWidget.purchasedCardsConfirmed.Count < BingoBuyWidget.maxRoomCards) : (BingoBuyWidget.freeCardsAmount < maxFreeCards && BingoBuyWidget.purchasedCardsConfirmed.Count < BingoBuyWidget.maxRoomCards));
            }
            CanUseGiftCards = canUseGiftCards;
        }

        /// <summary>
        /// Takes the new gift count and the number of free cards already used. The used count is
        /// stored in the shared static freeCardsAmount.
        /// </summary>
        public void UpdateGiftedNumberCards(int numCards, int _usedGiftCards = 0)
        {
            if (IsGiftButton)
            {
                oldGiftAmount = Gifts;
                // The labels are refreshed here only when both the old and new counts are
                // non-zero; otherwise UpdateGiftButton writes them.
                if (Gifts != 0 && numCards != 0)
                {
                    Gifts = numCards;
                    LabelNumCardsGiftDisabled.text = (LabelNumCardsGift.text = Gifts.ToString());
                }
                Gifts = numCards;
                BingoBuyWidget.freeCardsAmount = _usedGiftCards;
                roomVars = parentBuyWidget.bingoGameClient.GetRoomVariables("r");
                int maxFreeCards = roomVars.GetInt("maxFreeCards", 1);
                // Gifts above zero with the free limit already reached leave the current mode as
                // it is.
                if (Gifts > 0 && BingoBuyWidget.freeCardsAmount < maxFreeCards)
                {
                    UpdateGiftButton();
                }
                else if (Gifts <= 0)
                {
                    UpdateNormalButton();
                }
            }
            // Runs for every button, gift or not, using the free-slot count cached from the last
            // UpdateState.
            UpdateState(remainingCards);
        }
    }

    /// <summary>
    /// Room card limit read on awake; the nested buttons use it to count free slots.
    /// </summary>
    private static int maxRoomCards;

    private GameObject tabButtons;

    private GameObject tabContent;

    private tk2dSprite tabsArrow;

    [NonSerialized]
    private BingoBuyButton[] buyButtons = new BingoBuyButton[6];

    /// <summary>
    /// Card ids the server reports as purchased; PurchasedCardsCount and the gift checks read its
    /// Count.
    /// </summary>
    private static List<int> purchasedCardsConfirmed;

    /// <summary>
    /// Union of the remaining and purchased ids from the last status; used to refill
    /// remainingCardsList when it is empty.
    /// </summary>
    private List<int> roomCards;

    private GameObject autoPurchaseContent;

    private GameObject autoPurchaseMessage;

    private bool autoBuyEnabled;

    private int autoBuyMaxCards;

    private int autoBuyMaxGames;

    private Slider sliderCards;

    public int AutoCards;

    private Slider sliderGames;

    public int AutoGames;

    private tk2dTextMesh labelTotalNum;

    /// <summary>
    /// Confirmed ids plus ids requested since the last server update; the timer end checks it to
    /// see whether cards are on the way.
    /// </summary>
    private List<int> purchasedCardsSent;

    private List<int> purchasedCards;

    /// <summary>
    /// Ids still available to buy; GetCardsToPurchase draws from a copy of it.
    /// </summary>
    private List<int> remainingCardsList;

    private tk2dTextMesh LabelNumCardsBought;

    private Node timerClock;

    private static int freeCardsAmount;

    private bool luckyBallEnabled;

    private GameObject luckyBallButton;

    /// <summary>
    /// Set by the countdown above 10 seconds outside rookie rooms; lets the timer end buy one card
    /// automatically.
    /// </summary>
    private bool lastResourceEnabled;

    private GameObject luckyBallParticle;

    private bool timerState;

    public GameObject buyParticle;

    private BingoGameScene gameScene;

    private BingoGameClient bingoGameClient;

    public TimerWidget timerWidget { get; private set; }

    /// <summary>
    /// The null check is on the sent list, but the count returned is the confirmed one.
    /// </summary>
    public int PurchasedCardsCount => (purchasedCardsSent == null) ? 0 : purchasedCardsConfirmed.Count;

    /// <summary>
    /// Lists are created first because the button constructors and UpdateCardsBought below read
    /// them. Setup that needs the room is skipped when the client is not a BingoGameClient.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        purchasedCardsConfirmed = new List<int>();
        purchasedCardsSent = new List<int>();
        purchasedCards = new List<int>();
        remainingCardsList = new List<int>();
        roomCards = new List<int>();
        tabButtons = GetChildGameObject("TabButtons");
        tabContent = GetChildGameObject("TabContent");
        tabsArrow = GetChildSprite("SpriteArrow");
        GetComponent<TabWidget>().OnTabChanged -= OnTabsChanged;
        GetComponent<TabWidget>().OnTabChanged += OnTabsChanged;
        autoPurchaseContent = GetChildGameObject("Purchase");
        autoPurchaseMessage = GetChildGameObject("Message");
        autoPurchaseMessage.SetActive(value: false);
        TaldaRio.GameController.RegisterUpdateCallback(this);
        bingoGameClient = gameClient as BingoGameClient;
        if ((bool)bingoGameClient)
        {
            maxRoomCards = bingoGameClient.GetRoomMaxCards();
            ISFSObject roomVariables = bingoGameClient.GetRoomVariables("r");
            int maxFreeCards = roomVariables.GetInt("maxFreeCards", 1);
            GetChildLabel("LabelMaxCards").NullChain((tk2dTextMesh l) => l.text = Locales.Instance.Get("BingoGameScene.MaxCardsAndFree", maxRoomCards, maxFreeCards));
            autoBuyMaxCards = maxRoomCards;
            autoBuyMaxGames = 30;
            purchasedCardsSent = new List<int>();
            luckyBallEnabled = true;
            GetButton("ButtonLuckyBall").OnTouched = delegate
            {
                if (luckyBallEnabled)
                {
                    // With no cards bought yet, a warning popup opens instead of requesting lucky
                    // ball info.
                    if (gameScene.NumBoughtCards == 0)
                    {
                        OpenPopup<PopupBingoWarningLuckyBall>("Bingo/Prefabs/Popups", delegate(PopupBingoWarningLuckyBall p)
                        {
                            p.Init(this);
                        });
                    }
                    else
                    {
                        bingoGameClient.RequestLuckyBallInfo();
                    }
                }
            };
            InitTimer();
            LabelNumCardsBought = GetChildLabel("LabelNumCardsBought");
            LabelNumCardsBought.text = "0";
            labelTotalNum = GetChildLabel("LabelTotalNum");
            labelTotalNum.text = "0";
            sliderCards = this.GetChildWidget<Slider>("SliderCards");
            sliderCards.Continous = true;
            sliderCards.DefaultValue = 0f;
            sliderCards.Max = autoBuyMaxCards;
            // The total label is the slider value times the card price, for example 4 times 10
            // gives 40.
            sliderCards.OnValueChanged += delegate(float _, float __, float sanitized)
            {
                labelTotalNum.text = (sanitized * bingoGameClient.GetRoomCardPrize()).ToString();
            };
            sliderGames = this.GetChildWidget<Slider>("SliderGames");
            sliderGames.Continous = true;
            sliderGames.DefaultValue = 0f;
            sliderGames.Max = autoBuyMaxGames;
            sliderGames.OnValueChanged += delegate
            {
            };
            GetChildButton("ButtonSave").OnTouched = delegate
            {
                // Slider values are truncated to int before the auto-buy request.
                bingoGameClient.RequestAutoBuy((int)sliderCards.SliderValue, (int)sliderGames.SliderValue);
            };
            // The default bundles are 1, 2, 3, 4, 5; rooms with at least 25 cards use 1, 2, 5, 10,
            // 20. The last slot is always the room maximum.
            int[] bundleSizes = new int[6] { 1, 2, 3, 4, 5, 5 };
            if (maxRoomCards >= 25)
            {
                bundleSizes[2] = 5;
                bundleSizes[3] = 10;
                bundleSizes[4] = 20;
            }
            bundleSizes[5] = maxRoomCards;
            int roomCardPrize = bingoGameClient.GetRoomCardPrize();
            for (int i = 0; i < 6; i++)
            {
                buyButtons[i] = new BingoBuyButton(this, i, i == 0, i == 5, bundleSizes[i], roomCardPrize);
            }
            UpdateAutoBuy(AutoCards, AutoGames);
            // With empty lists this gives every button maxRoomCards free slots until the first
            // status arrives.
            UpdateCardsBought(purchasedCards.ToArray(), remainingCardsList.ToArray());
        }
        luckyBallParticle = GetGameObject("ParticleLuckyBall");
        if ((bool)luckyBallParticle)
        {
            luckyBallParticle.SetActive(value: false);
        }
    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerExtension("store.buy", OnStoreBuy);
    }

    /// <summary>
    /// The server's store.buy reply re-enables the buttons early and cancels the 4 second fallback.
    /// </summary>
    private void OnStoreBuy(ISFSObject obj)
    {
        EnableBuyButtons();
    }

    public void Init(BingoGameScene parentScene)
    {
        gameScene = parentScene;
        luckyBallButton = GetButton("ButtonLuckyBall").gameObject;
    }

    /// <summary>
    /// Toggles the Button component's enabled flag rather than calling Disable, so the visible
    /// layer stays the same while input is blocked.
    /// </summary>
    private void DisableBuyButtons()
    {
        for (int i = 0; i < buyButtons.Length; i++)
        {
            buyButtons[i].ButtonBuy.enabled = false;
        }
        Invoke("EnableBuyButtons", 4f);
    }

    private void EnableBuyButtons()
    {
        CancelInvoke("EnableBuyButtons");
        for (int i = 0; i < buyButtons.Length; i++)
        {
            buyButtons[i].ButtonBuy.enabled = true;
        }
    }

    /// <summary>
    /// Slides the arrow to the new tab's height over 0.8 seconds with an elastic ease; stopping
    /// earlier actions keeps quick tab changes from stacking.
    /// </summary>
    private void OnTabsChanged(TabButton oldTab, TabButton newTab)
    {
        Node orAddComponent = tabsArrow.GetOrAddComponent<Node>();
        orAddComponent.StopAllActions();
        NodeActionMoveTo nodeActionMoveTo = NodeActionMoveTo.Create(0.8f, new Vector2(tabsArrow.transform.localPosition.x, newTab.transform.localPosition.y));
        nodeActionMoveTo.Interpolator = new ElasticOut(0.7f);
        orAddComponent.RunAction(nodeActionMoveTo);
    }

    /// <summary>
    /// Hiding drops unconfirmed sends and restores the remaining ids from roomCards; showing
    /// restarts the countdown.
    /// </summary>
    protected override void OnActiveChanged(bool bEnable)
    {
        base.OnActiveChanged(bEnable);
        if (!bEnable)
        {
            purchasedCardsSent = new List<int>();
            remainingCardsList.Clear();
            remainingCardsList.AddUniqueRange(roomCards);
        }
        else
        {
            timerWidget.Running = true;
        }
    }

    private void InitTimer()
    {
        // Runs once; later calls from UpdateTimer find the widget already set.
        if (!timerWidget)
        {
            timerClock = GetChildGameObject("TimerClock").GetComponent<Node>();
            timerWidget = this.GetChildWidget<TimerWidget>("TimerWidget");
            timerWidget.OnUpdateSec += delegate(long secs)
            {
                if (!gameScene.IsGameStarted())
                {
                    // From 10 seconds down, each tick pulses the clock and plays the countdown.
                    // The else branch therefore only sees values above 10, where it arms the
                    // automatic buy outside rookie rooms.
                    if (secs <= 10)
                    {
                        NodeActionSequence node = NodeActionSequence.Create(new NodeAction[] { NodeActionScaleTo.Create(0.125f, 1.2f), NodeActionScaleTo.Create(0.125f, 1f) });
                        timerClock.RunAction(node);
                        BingoSFX.PlayCountdown();
                    }
                    else if (secs >= 10 && !bingoGameClient.IsInRookieRoom())
                    {
                        lastResourceEnabled = true;
                    }
                    if (secs == 30)
                    {
                        BingoVoices.PlayStartSoon();
                    }
                }
            };
            timerWidget.OnEnd += delegate
            {
                PSLog.L(BingoLogCategories.Timer).Invoke(PSLog.Format(BingoLogCategories.Timer, "Timer reached end..."));
                if (!gameScene.IsGameStarted() && GameController.Instance.Connection.IsConnectionReady())
                {
                    timerClock.RunAction(NodeActionScaleTo.Create(0.125f, 1f));
                    // Cards count as coming when auto-buy is on or ids were already sent.
                    bool cardsComing = autoBuyEnabled || purchasedCardsSent.Count > 0;
                    // Automatic buy of one card, flagged onZero, when the player has nothing
                    // pending and the flag was armed earlier in the countdown.
                    if (!autoBuyEnabled && lastResourceEnabled && purchasedCardsSent.Count == 0)
                    {
                        PSLog.L(BingoLogCategories.Timer).Invoke(PSLog.Format(BingoLogCategories.Timer, "Performing last resource auto buy!"));
                        BuyCards(1, onZero: true);
                        cardsComing = true;
                    }
                    if (cardsComing)
                    {
                        timerWidget.Running = false;
                        gameScene.OpenLoadingCardsPopup();
                    }
                }
            };
        }
    }

    public void UpdateTimer(bool isGameState, long timeInit, int durationGame, int durationStore)
    {
        InitTimer();
        // End time = timeInit + durationStore, plus durationGame in game state, plus the client's
        // time offset. Example: 1000 + 30000 gives 31000 in the store state and 91000 with a 60000
        // game duration.
        timerWidget.Init(TimerWidget.TimerMode.CountDown, TimeUtils.CurrentTimeMillis(), timeInit + (durationStore + ((!isGameState) ? 0 : durationGame)) + gameClient.TimeOffset, TimerWidget.ProgressDirection.Right);
        timerWidget.DisplayMode = TimeUtils.DisplayType.HoursMinutesSecondsSpecial;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        for (int i = 0; i < buyButtons.Length; i++)
        {
            // Buttons can be null when setup was skipped in OnAwake.
            buyButtons[i]?.Update();
        }
    }

    public void SetLuckyBallInfo(int price, CurrencyType currency)
    {
    }

    /// <summary>
    /// Rookie rooms hide the button; other rooms disable it, swap the sprite and show the particle.
    /// </summary>
    public void DisableLuckyBallBuyButton()
    {
        luckyBallEnabled = false;
        if (bingoGameClient.IsInRookieRoom())
        {
            luckyBallButton.SetActive(value: false);
            return;
        }
        luckyBallButton.GetComponent<Button>().Disable();
        luckyBallButton.GetComponent<tk2dBaseSprite>().SetSprite("ico_bola-de-la-suerte-numero");
        luckyBallParticle.SetActive(value: true);
    }

    public void HideLuckyBallButton()
    {
        luckyBallButton.gameObject.SetActive(value: false);
        if (IsPopupOpen<PopupBingoLuckyBall>())
        {
            ClosePopup<PopupBingoLuckyBall>();
        }
    }

    public void ShowLuckyBallButton()
    {
        luckyBallButton.gameObject.SetActive(value: true);
    }

    public void EnableLuckyBallBuyButton()
    {
        luckyBallEnabled = true;
        luckyBallButton.GetComponent<Button>().Enable();
        luckyBallButton.GetComponent<tk2dBaseSprite>().SetSprite("ico_bola-de-la-suerte");
    }

    public void EnableAutoBuy(bool enable)
    {
        autoBuyEnabled = enable;
    }

    /// <summary>
    /// Sliders show the configured values only while auto-buy is enabled. Positive cards and games
    /// replace the form with a summary whose Cancel sends a zero request.
    /// </summary>
    public void UpdateAutoBuy(int cards, int games)
    {
        AutoCards = cards;
        AutoGames = games;
        if ((bool)sliderCards && (bool)sliderGames)
        {
            sliderCards.SetValue(autoBuyEnabled ? cards : 0);
            sliderGames.SetValue(autoBuyEnabled ? games : 0);
        }
        if (cards > 0 && games > 0)
        {
            autoPurchaseContent.SetActive(value: false);
            autoPurchaseMessage.SetActive(value: true);
            tk2dTextMesh childLabel = GetChildLabel("CardsAutoBuyLabel");
            tk2dTextMesh childLabel2 = GetChildLabel("GamesAutoBuyLabel");
            childLabel.text = Locales.Instance.Get("BingoGameScene.AutomaticPurchase4", cards);
            childLabel2.text = Locales.Instance.Get("BingoGameScene.AutomaticPurchase6", games);
            GetChildButton("ButtonCancel").OnTouched = delegate
            {
                bingoGameClient.RequestAutoBuy(0, 0);
            };
        }
        else
        {
            autoPurchaseContent.SetActive(value: true);
            autoPurchaseMessage.SetActive(value: false);
        }
    }

    public void UpdateGiftedNumberCards(int numCards = -1, int _usedGiftCards = 0)
    {
        BingoBuyButton bingoBuyButton = ((IEnumerable<BingoBuyButton>)buyButtons).First();
        // -1 keeps the button's current gift count and only passes on the used-card count.
        bingoBuyButton?.UpdateGiftedNumberCards((numCards == -1) ? bingoBuyButton.Gifts : numCards, _usedGiftCards);
    }

    public void OnBingoStatusReceived(BingoStatus status)
    {
        // Local values that are both non-zero win; only otherwise does the status fill AutoGames
        // and AutoCards through the ref arguments.
        autoBuyEnabled = ((AutoGames != 0 && AutoCards != 0) || status.GetAutoBuyConfig(ref AutoGames, ref AutoCards));
        UpdateAutoBuy(AutoCards, AutoGames);
        freeCardsAmount = status.FreeCardsAmount;
        purchasedCards = ((IEnumerable<int>)status.GetPurchasedCardsIds()).ToList();
        remainingCardsList = ((IEnumerable<int>)status.GetRemainingCardsIds()).ToList();
        // An empty status restores the remaining ids from the last known room cards.
        if (remainingCardsList.Count == 0 && purchasedCards.Count == 0)
        {
            remainingCardsList.AddUniqueRange(roomCards);
        }
        // roomCards is rebuilt from this status only when it carries at least one id, so an empty
        // status keeps the old set.
        if ((remainingCardsList != null && remainingCardsList.Count > 0) || (purchasedCards != null && purchasedCards.Count > 0))
        {
            roomCards.Clear();
            roomCards.AddUniqueRange(remainingCardsList);
            roomCards.AddUniqueRange(purchasedCards);
        }
        UpdateCardsBought(purchasedCards.ToArray(), remainingCardsList.ToArray());
    }

    /// <summary>
    /// Polls every 0.2 seconds until the tab transition finishes, then selects the automatic tab.
    /// </summary>
    private IEnumerator ShowAutoBuyTab()
    {
        TabWidget tabs = GetComponent<TabWidget>();
        while (tabs.InTransition)
        {
            yield return new WaitForSeconds(0.2f);
        }
        TabButton button = this.GetChildWidget<TabButton>("ButtonAutomatic");
        tabs.OnTabButtonSelected(button);
        button.Check(true);
    }

    private void OnEnable()
    {
        if (autoBuyEnabled)
        {
            StartCoroutine(ShowAutoBuyTab());
        }
    }

    /// <summary>
    /// Zero or negative counts do nothing. Fewer ids than asked are sent when fewer remain.
    /// </summary>
    public void BuyCards(int numCards, bool onZero)
    {
        if (numCards > 0)
        {
            int[] cardsToPurchase = GetCardsToPurchase(numCards);
            bingoGameClient.BuyCards(cardsToPurchase, onZero);
            purchasedCardsSent.AddUniqueRange(((IEnumerable<int>)cardsToPurchase).ToList());
            DisableBuyButtons();
        }
    }

    public void UseGiftCards(int numCards, Button button)
    {
        if (numCards > 0)
        {
            int[] cardsToPurchase = GetCardsToPurchase(numCards);
            bingoGameClient.UseGiftCards(cardsToPurchase);
            purchasedCardsSent.AddUniqueRange(((IEnumerable<int>)cardsToPurchase).ToList());
            // Only the gift button is disabled here, not the whole set as with BuyCards.
            button.Disable();
        }
    }

    /// <summary>
    /// Draws without replacement from a copy, so remainingCardsList itself is not changed. Example:
    /// remaining [4, 9, 12] with numCards 5 returns all three ids in random order.
    /// </summary>
    private int[] GetCardsToPurchase(int numCards)
    {
        List<int> cards = new List<int>();
        List<int> range = remainingCardsList.GetRange(0, remainingCardsList.Count);
        for (int i = 0; i < numCards; i++)
        {
            if (range.Count == 0)
            {
                break;
            }
            int index = UnityEngine.Random.Range(0, range.Count);
            cards.Add(range[index]);
            range.RemoveAt(index);
        }
        return cards.ToArray();

    }

    public void UpdateCardsBought(int[] purchasedCards, int[] remainingCardsList)
    {
        // Both the sent and confirmed lists become the server's list, so earlier unconfirmed
        // requests are no longer counted.
        purchasedCardsSent = ((IEnumerable<int>)purchasedCards).ToList();
        purchasedCardsConfirmed = ((IEnumerable<int>)purchasedCards).ToList();
        this.remainingCardsList = ((IEnumerable<int>)remainingCardsList).ToList();
        // Example: a room maximum of 25 with 7 purchased gives 18 free slots for every button.
        int cards = maxRoomCards - purchasedCardsSent.Count;
        for (int i = 0; i < buyButtons.Length; i++)
        {
            buyButtons[i]?.UpdateState(cards);
        }
        if ((bool)LabelNumCardsBought)
        {
            LabelNumCardsBought.text = purchasedCardsSent.Count.ToString();
        }
    }

    public void CancelLastBuy()
    {
        // Makes the sent list the confirmed one, discarding requests since the last server update.
        purchasedCardsSent = purchasedCardsConfirmed;
    }

    /// <summary>
    /// The countdown is stopped whether the buttons are hidden or shown.
    /// </summary>
    public void HideBuyButtons(bool hide)
    {
        tabButtons.SetActive(!hide);
        tabContent.SetActive(!hide);
        timerWidget.Running = false;
    }

    /// <summary>
    /// With the flag false, the next pot update that allows gift use runs the enable logic in
    /// UpdateGiftCardsWithPot again.
    /// </summary>
    public void ResetUseGiftCards()
    {
        for (int i = 0; i < buyButtons.Length; i++)
        {
            if (buyButtons[i] != null)
            {
                buyButtons[i].CanUseGiftCards = false;
            }
        }
    }

    /// <summary>
    /// Cancels a pending EnableBuyButtons before the node is destroyed.
    /// </summary>
    protected override void OnDie()
    {
        CancelInvoke("EnableBuyButtons");
        base.OnDie();
    }
}
