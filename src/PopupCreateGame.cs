/*
 * Drives a popup where the player sets up a new match: number of players, a bet picked on a
 * discrete slider, optional private, rounds, pairs and fast modifiers, and which friends to
 * invite. Init fills the bet slider and the social panel and applies the current game mode.
 * OnStart shows the enabled modifier panels, asks the server for inventory of the item behind each
 * paid modifier, and restores saved choices from PlayerPrefs. Checkbox handlers keep the player
 * count, pairs and private consistent with the selected GameMode through
 * CheckAndResolveNumPlayersGameModeConflicts. Inventory replies and store.buy replies set the
 * has*GameItem flags, and CreateGame buys each missing item in turn before requesting the room.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TaldaRio;
using TaldaRio.Extensions;
using PriroVio;
using Sfs2X.Entities.Data;
using TaldaRio.FacebookSDK;
using System.Linq;
using Settings = TaldaRio.Settings;




public class PopupCreateGame : Popup
{
    /// <summary>
    /// Prefab instantiated by DrawFriends for each friend slot, and for a challenged user who is a
    /// friend.
    /// </summary>
    public GameObject CreateGameFriendWidget;
    /// <summary>
    /// Prefab DrawFriends uses when the challenged user is not in the friend list.
    /// </summary>
    public GameObject CreateGameNonFriendWidget;
    /// <summary>
    /// Base id for inventory requests. The private, pairs and fast requests use this value plus 0,
    /// 1 and 2, and OnReceivedInventory routes replies by the same offsets. Taking the tick count
    /// modulo Int32.MaxValue keeps the value in int range.
    /// </summary>
    private readonly int inventoryBaseRequestId = (int) (DateTime.UtcNow.Ticks % Int32.MaxValue);

    /// <summary>
    /// Modifier panels made visible by LoadGameConfigs, later reordered and positioned by
    /// SortGameConfigs.
    /// </summary>
    private readonly List<Node> displayedGameOptions = new List<Node>();
    /// <summary>
    /// Friend widgets currently on screen. DrawFriends destroys and rebuilds them, and
    /// GetFriendsChecked reads their selection state.
    /// </summary>
    private readonly List<CreateGameFriendWidget> listFriends = new List<CreateGameFriendWidget>();

    /// <summary>
    /// First item of each modifier's equipment type, or null when that type has no items. These are
    /// the items that get bought and looked up in inventory.
    /// </summary>
    private Item privateGameItem;
    private Item pairsGameItem;
    private Item fastGameItem;

    /// <summary>
    /// Set when the player owns the matching item, when the server makes the modifier free, or when
    /// a store.buy reply names the item. CreateGame buys the item while its flag is false.
    /// </summary>
    private bool hasPrivateGameItem;
    private bool hasPairsGameItem;
    private bool hasFastGameItem;

    /// <summary>
    /// Index into GameClient.Instance.GameModes. Init seeds it from CurrentGameModeId, and the
    /// prev/next buttons step it.
    /// </summary>
    private int currentGameModeIndex = 0;

    /// <summary>
    /// Which modifier panels to show. Init overwrites all four; before that, private, fast and
    /// pairs default to true and rounds to false.
    /// </summary>
    private bool hasRounds;
    private bool hasPrivate = true;
    private bool hasFast = true;
    private bool hasPairs = true;
    /// <summary>
    /// Upper bound applied to betCoins in DrawBet and in the slider handler.
    /// </summary>
    private const int max = 500000000;

    /// <summary>
    /// Smallest bet, and the unit every slider stop is built from. Init replaces the 6000 default.
    /// </summary>
    private long minCoins = 6000;
    /// <summary>
    /// Bet sent with the room request and the share link, kept at or below max.
    /// </summary>
    private long betCoins;

    private tk2dTextMesh labelBetPrice;

    private CheckBox checkBoxPlayers2;
    private CheckBox checkBoxPlayers3;
    private CheckBox checkBoxPlayers4;

    private Node privateGameConfig;
    private Node roundsGameConfig;
    private Node pairsGameConfig;
    private Node fastGameConfig;

    private CheckBox checkBoxPrivateGame;
    private CheckBox checkBoxRoundsGame;
    private CheckBox checkBoxPairsGame;
    private CheckBox checkBoxFastGame;
    private DiscreteSlider sliderBar;

    private Button buttonInviteFriendsFacebook;
    private Button buttonInviteFriendsNative;
    /// <summary>
    /// Minimum bet for rounds games, read from the server settings. A value of zero or less turns
    /// the rounds check off.
    /// </summary>
    private long roundsGameMinimumBet;

	/// <summary>
	/// Share of the player's coins, in percent, used to pick the starting bet.
	/// </summary>
	private int defaultSliderPercent = 30;
    /// <summary>
    /// Coin value of each slider stop in ascending order, built by DrawBet.
    /// </summary>
    private float[] sliderSlicesCoins;

    /// <summary>
    /// PlayerPrefs keys written by SaveConfig and read back by LoadPrefsConfig. The private option
    /// is not stored.
    /// </summary>
    private const string NUM_PLAYERS_KEY = "creategame.players";
    private const string ROUNDS_KEY = "creategame.rounds";
    private const string PAIRS_KEY = "creategame.pairs";
    private const string FAST_KEY = "creategame.fast";

    /// <summary>
    /// Set once saved prefs have been restored, so that inventory replies no longer auto-check
    /// pairs and fast over the saved choices.
    /// </summary>
    private bool usingPrefs;

    /// <summary>
    /// Zero or above when challenging one user. The -1 default from Init means an open game with
    /// the friends list.
    /// </summary>
    private long challengedUserId;
    private string nickname;
    private bool isFriend;

    /// <summary>
    /// Looks up currentGameModeIndex in the client's mode list on every read, so it always reflects
    /// the latest index without caching.
    /// </summary>
    private GameMode currentGameMode {
        get {
            return GameClient.Instance.GameModes[currentGameModeIndex];
        }
    }

    protected override void OnAwake() {
        base.OnAwake();
        Button closeButton = GetChildButton("ButtonClose");
        closeButton.OnTouched = delegate (Button sender) {
            Close();
        };

        Button b = GetChildButton("ButtonCreate");
        b.OnTouched = delegate (Button sender) {
            CreateGame();
        };

        buttonInviteFriendsFacebook = GetChildButton("ButtonInviteFriendsFacebook");
        buttonInviteFriendsFacebook.OnTouched = delegate (Button sender) {
            // The Facebook invite popup opens only after EnsureLoggedIn calls back, and it opens
            // on the scene handed to WithAnyScene.
            FacebookController.EnsureLoggedIn(
                () => this.WithAnyScene(s =>
                {
                    s.OpenPopup<PopupInviteFriends>(p => p.Init());
                })
            );
        };

        buttonInviteFriendsNative = GetChildButton("ButtonInviteFriendsNative");
        buttonInviteFriendsNative.OnTouched = delegate (Button sender) {
            GetLinkAndShareIt();
        };

        // PreloadChildren must run first because HideGameConfigs reads the nodes it caches. All
        // four modifier panels start hidden until LoadGameConfigs shows the enabled ones.
        PreloadChildren();
        HideGameConfigs();
        roundsGameMinimumBet = Settings.DefaultGameServerSettings.Options.RoundsGameMinimumBet;

        // After the intro finishes, a rounds option that is already checked is re-checked against
        // the player's coins and the current bet.
        OnIntroFinished += delegate (Popup self) {
            if (checkBoxRoundsGame.IsChecked()) {
                CheckMinimumBetForRoundsGame();
            }
        };
    }

    /// <summary>
    /// Asks GetShareLink for a match link. An empty result covers both request errors and replies
    /// without a url, and it shows a localized error popup; otherwise the link goes to the native
    /// share controller.
    /// </summary>
    private void GetLinkAndShareIt()
    {
        GetShareLink((link) =>
        {
            if (string.IsNullOrEmpty(link))
            {
                var localized = Locales.Instance.Get("PSLoginError.error5");
                GameController.GetCurrentScene().Map(currentScene =>
                {
                    currentScene.OpenPopup<PopupError>(popup => popup.SetText(localized));
                });
            }
            else
            {
                PSPluginController.Instance.ShareController.ShareUrl(link, "Iniciar partida");
            }

        });
    }

    /// <summary>
    /// Calls the host's match-link endpoint with the session token, current bet and player count as
    /// query data, then hands the reply's url field to Callback. Callback gets an empty string on
    /// an HTTP error or when the reply has no url key, so callers need only one emptiness check.
    /// </summary>
    private void GetShareLink(Action<string> Callback)
    {
        var url = $"{ProjectSettings.GetGameHost()}/api/user/match/{ProjectSettings.GetGameName()}/{ProjectSettings.GetPlatformLabel()}/link";

        var data = new Dictionary<string, object>()
        {
            {"talsavikToken", GameClient.Instance.TalsavikToken },
            {"coins", this.betCoins.ToString() },
            {"players", GetNumPlayers().ToString() }
        };

        url = url.BuildURL(data, false);

        HTTPClient.Instance.Get(url, (HTTPClient.ResponseData response) =>
        {
            if (response.HasError)
            {
                Callback(string.Empty);
                return;
            }

            if (!response.ResultHash.ContainsKey("url"))
            {
                Callback(string.Empty);
                return;
            }

            Callback(response.ResultHash.GetString("url", string.Empty));
            return;



        }, 30);
    }

    /// <summary>
    /// LoadGameConfigs reads the has* flags set by Init. Saved prefs are applied last so that they
    /// override the defaults chosen during game mode setup. Any one of the four keys is enough to
    /// trigger the restore.
    /// </summary>
    protected override void OnStart() {
        base.OnStart();
        LoadGameConfigs();
        InitPlayerButtonsDelegates();

        if (PlayerPrefs.HasKey(NUM_PLAYERS_KEY) || 
            PlayerPrefs.HasKey(ROUNDS_KEY) || 
            PlayerPrefs.HasKey(PAIRS_KEY) || 
            PlayerPrefs.HasKey(FAST_KEY)) 
        {
            LoadPrefsConfig();
        }
    }

    /// <summary>
    /// Caches the three player-count checkboxes, the four modifier panels and the checkbox inside
    /// each panel. Every panel must have a child named CheckBox.
    /// </summary>
    private void PreloadChildren() {
        checkBoxPlayers2 = GetChildCheckBox("CheckBoxPlayers2");
        checkBoxPlayers3 = GetChildCheckBox("CheckBoxPlayers3");
        checkBoxPlayers4 = GetChildCheckBox("CheckBoxPlayers4");

        privateGameConfig = GetChildNode("ImagePrivateGame");
        roundsGameConfig = GetChildNode("ImageRoundsGame");
        pairsGameConfig = GetChildNode("ImagePairsGame");
        fastGameConfig = GetChildNode("ImageFastGame");

        checkBoxPrivateGame = privateGameConfig.GetChildCheckBox("CheckBox");
        checkBoxRoundsGame = roundsGameConfig.GetChildCheckBox("CheckBox");
        checkBoxPairsGame = pairsGameConfig.GetChildCheckBox("CheckBox");
        checkBoxFastGame = fastGameConfig.GetChildCheckBox("CheckBox");
    }

    /// <summary>
    /// Hooks the player-count and modifier checkboxes, then resolves mode conflicts once for the
    /// initial state.
    /// </summary>
    private void InitPlayerButtonsDelegates() {
        SetCheckBoxPlayersDelegate(checkBoxPlayers2);
        SetCheckBoxPlayersDelegate(checkBoxPlayers3);
        SetCheckBoxPlayersDelegate(checkBoxPlayers4);

        // Pairs needs four players, so touching pairs selects the four-player box through that
        // box's own handler, which runs SetNumPlayers. When the mode forces pairs, the pairs box
        // is checked again, so the player cannot clear it.
        checkBoxPairsGame.OnTouched += delegate {
            if (!checkBoxPlayers4.IsChecked()) {
                checkBoxPlayers4.OnTouched(checkBoxPlayers4);
            }
            if (currentGameMode.ForcePairs) {
                checkBoxPairsGame.Check();
            }
            CheckAndResolveNumPlayersGameModeConflicts();
        };

        checkBoxPrivateGame.OnTouched += delegate {
            CheckAndResolveNumPlayersGameModeConflicts();
        };

        checkBoxRoundsGame.OnTouched += delegate {
            CheckMinimumBetForRoundsGame();
        };

        CheckAndResolveNumPlayersGameModeConflicts();
    }

    /// <summary>
    /// Runs only when a positive rounds minimum exists and rounds is checked. If the player has
    /// fewer coins than the minimum, rounds is unchecked and a popup opens whose accept button
    /// closes it and requests coin packs. If the player can afford the minimum but the bet is
    /// lower, the bet is raised to the first slider stop at or above the minimum.
    /// </summary>
    private void CheckMinimumBetForRoundsGame() {
        if (roundsGameMinimumBet > 0 && checkBoxRoundsGame.IsChecked()) {
            if (GameClient.Instance.Player.UserVariables.Coins < roundsGameMinimumBet) {
                checkBoxRoundsGame.SetChecked(false);
                Node.CurrentScene.OpenPopup<PopupGeneric>(popup =>
                                                             {
                                                                 popup.Init(Locales.Instance.Get("PopupGeneric.RoundsGameNotEnoughCoinsTitle"), 
                                                                            Locales.Instance.Get("PopupGeneric.RoundsGameNotEnoughCoinsDesc", Convert.ToString(roundsGameMinimumBet)), 
                                                                            1);
                                                                 popup.buttonAccept.OnTouched = (Button button) => 
                                                                 {
                                                                     popup.Close();
                                                                     GameClient.Instance.RequestCurrencyPacks(CurrencyType.Coins);
                                                                 };
                                                            });
            } else if (betCoins < roundsGameMinimumBet) {
                SetBetToBeGreaterThan(roundsGameMinimumBet);
            }
        }
    }

    /// <summary>
    /// Moves the slider to the first stop that reaches floorValue.
    /// </summary>
    private void SetBetToBeGreaterThan(long floorValue) {
        int indexWithMoreCoinsThanDesired = GetFirstSliceWithMoreCoinsThan(floorValue);
        sliderBar.SetValue(sliderSlicesCoins[indexWithMoreCoinsThanDesired]);
    }

    /// <summary>
    /// Linear scan of the ascending stops. Example: with stops 6000 to 30,000 in steps of 6000 and
    /// coins of 10,000, it returns index 1 (12,000). It throws when even the top stop is below
    /// coins, so callers must pass a floor the slider can reach.
    /// </summary>
    private int GetFirstSliceWithMoreCoinsThan(long coins) {
        for (int i = 0; i < sliderSlicesCoins.Length; i++) {
            if (sliderSlicesCoins[i] >= coins) {
                return i;
            }
        }
        throw new Exception("No slice found with more coins than desired!");
    }

    /// <summary>
    /// Same scan, but it returns the stop's value floored to whole coins. Unlike the index version,
    /// it falls back to minCoins instead of throwing when no stop is high enough.
    /// </summary>
    private long GetFirstBetWithMoreCoinsThan(long bet) {
        for (int i = 0; i < sliderSlicesCoins.Length; i++) {
            if (sliderSlicesCoins[i] >= bet) {
                return (long)Mathf.Floor(sliderSlicesCoins[i]);
            }
        }
        return minCoins;
    }

    /// <summary>
    /// Behaves like a radio button: clears all three boxes, checks the touched one, then
    /// re-resolves pairs and private against the new count.
    /// </summary>
    private void SetNumPlayers(CheckBox checkBox) {
        checkBoxPlayers2.Uncheck();
        checkBoxPlayers3.Uncheck();
        checkBoxPlayers4.Uncheck();
        checkBox.Check();

        CheckAndResolveNumPlayersGameModeConflicts();
    }

    /// <summary>
    /// Restores a saved count; any value other than 3 or 4 selects two players. Unlike the checkbox
    /// overload, this one does not resolve mode conflicts.
    /// </summary>
    private void SetNumPlayers(int amount) {
        checkBoxPlayers2.Uncheck();
        checkBoxPlayers3.Uncheck();
        checkBoxPlayers4.Uncheck();
        switch (amount) {
            case 2:
                checkBoxPlayers2.Check();
                break;
            case 3:
                checkBoxPlayers3.Check();
                break;
            case 4:
                checkBoxPlayers4.Check();
                break;
            default:
                checkBoxPlayers2.Check();
                break;
        }
    }

    /// <summary>
    /// Each player box gets its own handler that captures that box.
    /// </summary>
    private void SetCheckBoxPlayersDelegate(CheckBox checkBoxPlayer) {
        checkBoxPlayer.OnTouched += delegate(Button sender) {
            SetNumPlayers(checkBoxPlayer);
        };
    }

    /// <summary>
    /// The opener calls this with the modifier flags and the minimum bet. A negative
    /// challengedFriendId gives the normal title and create labels, otherwise the challenge text.
    /// labelBetPrice must be fetched before DrawBet writes to it. currentGameModeIndex is taken
    /// from CurrentGameModeId, which must therefore be a valid index into GameModes before
    /// ApplyGameMode runs.
    /// </summary>
    public void Init(bool hasRounds, bool hasPairs, bool hasFast, bool hasPrivate, int minCoins, int defaultGameModeIndex = 0, long challengedFriendId = -1, string _nickname = "", bool _isFriend = false) {
        this.hasRounds = hasRounds;
        this.hasPairs = hasPairs;
        this.hasFast = hasFast;
        this.hasPrivate = hasPrivate;
        this.minCoins = minCoins;
        betCoins = minCoins;

        labelBetPrice = GetChildLabel("LabelBetPrice");

        tk2dTextMesh labelTitle = GetChildLabel("LabelTitle");
        labelTitle.text = Locales.Instance.Get(challengedFriendId < 0 ? "PopupCreateGame.title" : "PopupCreateGame.challenge");

        tk2dTextMesh labelCreate = GetChildLabel("LabelCreate");
        labelCreate.text = Locales.Instance.Get(challengedFriendId < 0 ? "PopupCreateGame.create" : "PopupCreateGame.challenge");

        DrawBet();
        this.challengedUserId = challengedFriendId;
        this.nickname = _nickname;
        this.isFriend = _isFriend;
        RefreshSocialUI();
        currentGameModeIndex = GameClient.Instance.CurrentGameModeId;
        ApplyGameMode();
        InitGameModeConfig();
    }

    /// <summary>
    /// Wires the mode arrows. With a single mode, the arrows and the mode label are hidden and the
    /// create label is moved to the centre of the button.
    /// </summary>
    private void InitGameModeConfig() {
        Button buttonPrev = GetChildButton("ButtonGameModePrev");
        Button buttonNext = GetChildButton("ButtonGameModeNext");

        buttonPrev.OnTouched = delegate (Button sender) {
            // The stepped index goes through Mod with the mode count, so it cycles over GameModes.
            currentGameModeIndex = (currentGameModeIndex - 1).Mod(GameClient.Instance.GameModes.Count);
            ApplyGameMode();
        };

        buttonNext.OnTouched = delegate (Button sender) {
            currentGameModeIndex = (currentGameModeIndex + 1).Mod(GameClient.Instance.GameModes.Count);
            ApplyGameMode();
        };

        if (GameClient.Instance.GameModes.Count == 1) {
            buttonPrev.SetActive(false);
            buttonNext.SetActive(false);
            tk2dTextMesh labelMode = GetChildLabel("ButtonCreate/LabelMode");
            if (labelMode) {
                labelMode.SetActive(false);
            }
            tk2dTextMesh labelCreate = GetChildLabel("ButtonCreate/LabelCreate");
            if (labelCreate) {
                labelCreate.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Rebuilds the player boxes for the mode and resolves conflicts. It then checks pairs when
    /// four players are chosen under a ForcePairs mode, and shows the mode's localized name or
    /// hides the label when the mode has no LocaleKey.
    /// </summary>
    private void ApplyGameMode() {
        InitGameMode();
        CheckAndResolveNumPlayersGameModeConflicts();

        GameMode gameMode = currentGameMode;

        if (gameMode.ForcePairs && checkBoxPlayers4.IsChecked()) {
            checkBoxPairsGame.Check();
        }

        tk2dTextMesh label = GetChildLabel("ButtonCreate/LabelMode");
        if (gameMode.LocaleKey == null) {
            label.SetActive(false);
        } else {
            label.text = Locales.Instance.Get(gameMode.LocaleKey);
        }
    }

    /// <summary>
    /// Reports whether numPlayers fits the current mode and checkbox state. The count must be in
    /// AllowedNumPlayers; two or three players rule out pairs; three players also need the private
    /// box when the mode sets ThreePlayersOnlyInPrivate. Four players pass once they are allowed.
    /// </summary>
    private bool CheckNumPlayersGameModeConflicts(int numPlayers) {
        GameMode gameMode = currentGameMode;
        bool pairs = checkBoxPairsGame.IsChecked();
        bool twoPlayersOnly = checkBoxPrivateGame.IsChecked();

        if (!gameMode.AllowedNumPlayers.Contains(numPlayers)) {
            return false;
        }

        switch (numPlayers) {
            case 2:
                if (pairs) {
                    return false;
                }
                break;
            
            case 3:
                if (pairs) {
                    return false;
                }
                if (gameMode.ThreePlayersOnlyInPrivate && !twoPlayersOnly) {
                    return false;
                }
                break;
            
            case 4:
                break;
        }

        return true;
    }

    /// <summary>
    /// Shows only the boxes for counts the mode allows. The first count in AllowedNumPlayers order
    /// ends up checked and later ones unchecked, so an allowed list of 4, 2 makes four players the
    /// default. Boxes for counts that are not allowed are hidden but keep their checked state.
    /// </summary>
    private void InitGameMode() {
        checkBoxPlayers2.SetActive(false);
        checkBoxPlayers3.SetActive(false);
        checkBoxPlayers4.SetActive(false);
        bool defaultSelected = false;

        foreach (var players in currentGameMode.AllowedNumPlayers) {
            switch (players) {
                case 2:
                    checkBoxPlayers2.SetChecked(!defaultSelected);
                    checkBoxPlayers2.SetActive(true);
                    defaultSelected = true;
                    break;
                case 4:
                    checkBoxPlayers4.SetChecked(!defaultSelected);
                    checkBoxPlayers4.SetActive(true);
                    defaultSelected = true;
                    break;
                case 3:
                    checkBoxPlayers3.SetChecked(!defaultSelected);
                    checkBoxPlayers3.SetActive(true);
                    defaultSelected = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Applies the mode rules to the chosen count. Four players under ForcePairs checks pairs, any
    /// other count clears pairs, and three players under ThreePlayersOnlyInPrivate checks private.
    /// FindNumPlayers ignores hidden boxes and returns 0 when none is checked, and 0 clears pairs.
    /// </summary>
    private void CheckAndResolveNumPlayersGameModeConflicts() {
        int numPlayers = FindNumPlayers();


        if (numPlayers == 4 && currentGameMode.ForcePairs) {
            checkBoxPairsGame.Check();
        }

        if (numPlayers != 4 && checkBoxPairsGame.IsChecked()) {
            checkBoxPairsGame.Uncheck();
        }

        if (numPlayers == 3 && currentGameMode.ThreePlayersOnlyInPrivate) {
            checkBoxPrivateGame.Check();
        }
    }

    private void UpdatePanelPlayers() {
    }

    /// <summary>
    /// Hides all four modifier panels. The rounds panel's price and currency icon are also hidden
    /// here, and this class does not show them again.
    /// </summary>
    private void HideGameConfigs() {
        privateGameConfig.gameObject.SetActive(false);
        roundsGameConfig.gameObject.SetActive(false);
        pairsGameConfig.gameObject.SetActive(false);
        fastGameConfig.gameObject.SetActive(false);
        roundsGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
        roundsGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows each enabled modifier panel. A free modifier counts as owned and loses its price
    /// display. A paid one sends an inventory request with an id offset (0 private, 1 pairs, 2
    /// fast) that lets OnReceivedInventory match the reply. SortGameConfigs then positions the
    /// shown panels.
    /// </summary>
    private void LoadGameConfigs() {
        var itemsByEquipmentType = gameClient.ItemsByEquipmentType;

        // Gets the first item from each equipment type. Specific equipment types are used for each modality.
        privateGameItem = itemsByEquipmentType.GetOrDefault("lobby.private.game", null).NullToEmpty().FirstOrDefault();
        pairsGameItem = itemsByEquipmentType.GetOrDefault("lobby.pair.game", null).NullToEmpty().FirstOrDefault();
        fastGameItem = itemsByEquipmentType.GetOrDefault("lobby.fast.game", null).NullToEmpty().FirstOrDefault();

        if (hasRounds) {
            AddGameConfig(roundsGameConfig);
        }

        if (hasPrivate) {
            AddGameConfig(privateGameConfig);

            if (gameClient.FreePrivateGame) {
                hasPrivateGameItem = true;
                privateGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
                privateGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
            } else {
                RequestInventory(privateGameItem, inventoryBaseRequestId);
            }
        }

        if (hasPairs) {
            AddGameConfig(pairsGameConfig);

            if (gameClient.FreePairsGame) {
                hasPairsGameItem = true;
                pairsGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
                pairsGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
            } else {
                RequestInventory(pairsGameItem, inventoryBaseRequestId + 1);
            }
        }

        if (hasFast) {
            AddGameConfig(fastGameConfig);

            if (gameClient.FreeFastGame) {
                hasFastGameItem = true;
                fastGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
                fastGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
            } else {
                RequestInventory(fastGameItem, inventoryBaseRequestId + 2);
            }
        }

        SortGameConfigs();
    }

    /// <summary>
    /// Inventory replies arrive through the store.inventory extension and go to
    /// OnReceivedInventory.
    /// </summary>
    protected override void RegisterServerCommands() {
        base.RegisterServerCommands();
        SubscribeToServerExtension("store.inventory", OnReceivedInventory);
    }

    /// <summary>
    /// Records the panel for layout and makes it visible.
    /// </summary>
    private void AddGameConfig(Node configNode) {
        displayedGameOptions.Add(configNode);
        configNode.gameObject.SetActive(true);
    }

    /// <summary>
    /// Layout order for the modifier panels, keyed by node name.
    /// </summary>
    private static readonly string[] gameConfigOrdering = { "ImagePrivateGame", "ImagePairsGame", "ImageRoundsGame", "ImageFastGame" };
    /// <summary>
    /// Sorts the shown panels by their index in gameConfigOrdering; a name missing from the array
    /// gets -1 and sorts first. Panel i is then moved to the child GameConfigVirtualPosition{i}, so
    /// one such anchor must exist per shown panel. Example: with only rounds and fast shown, rounds
    /// goes to anchor 0 and fast to anchor 1.
    /// </summary>
    private void SortGameConfigs() {
        displayedGameOptions.Sort((n1, n2) => Array.IndexOf(gameConfigOrdering, n1.name) - Array.IndexOf(gameConfigOrdering, n2.name));
        for (int i = 0; i < displayedGameOptions.Count; i++) {
            var node = displayedGameOptions[i];
            var position = GetChildTransform("GameConfigVirtualPosition" + i);
            node.transform.localPosition = position.localPosition;
        }
    }

    /// <summary>
    /// Routes a reply by the id offset used when requesting. Replies with no request id, or with an
    /// id outside the three offsets, are ignored.
    /// </summary>
    private void OnReceivedInventory(ISFSObject obj) {
        var inventory = new Inventory(obj);

        if (inventory.RequestId == inventoryBaseRequestId && inventory.RequestId.HasValue) {
            UpdateConfigItem(privateGameConfig, privateGameItem, inventory);
        }
        if (inventory.RequestId == inventoryBaseRequestId + 1 && inventory.RequestId.HasValue) {
            UpdateConfigItem(pairsGameConfig, pairsGameItem, inventory);
        }
        if (inventory.RequestId == inventoryBaseRequestId + 2 && inventory.RequestId.HasValue) {
            UpdateConfigItem(fastGameConfig, fastGameItem, inventory);
        }
    }

    /// <summary>
    /// Sends an inventory request only for an item with a scope and exactly one equipment type,
    /// because the request takes a single type. Any other item is logged with a dump of its
    /// contents.
    /// </summary>
    private void RequestInventory(Item sample, int requestId) {
        var sampleScope = sample.Scope;
        var sampleEquipmentTypes = sample.EquipmentTypes;
        if (sampleScope != null && sampleEquipmentTypes.Length == 1) {
            gameClient.RequestInventory(sampleScope.Value, sampleEquipmentTypes[0], requestId);
        } else {
            PSLog.L(CommonLogCategories.Inventory, true)(PSLog.Format("RequestInventory: Not the item you're looking for: " + sample.GetDump()));
        }
    }

    /// <summary>
    /// Looks for an owned entry that shares the sample's first equipment type. When one is found,
    /// the matching ownership flag is set, the price is hidden, and, unless saved prefs were
    /// loaded, pairs (with four players) or fast is switched on. When none is found, the price
    /// shows credits or coins according to CreateGameItemsPreferCredits, and a missing cost shows
    /// 0.
    /// </summary>
    private void UpdateConfigItem(Node configNode, Item sample, Inventory inventory) {
        var inventoryForType = inventory.Items.Find(item => sample.EquipmentTypes[0].Equals(item.Item.EquipmentTypes[0]));
        if (inventoryForType != null) {
            if (sample.Equals(privateGameItem)) {
                hasPrivateGameItem = true;
            }
            if (sample.Equals(pairsGameItem)) {
                hasPairsGameItem = true;
                if (!usingPrefs) {
                    checkBoxPairsGame.Check();
                    SetNumPlayers(checkBoxPlayers4);
                }
            }
            if (sample.Equals(fastGameItem)) {
                hasFastGameItem = true;
                if (!usingPrefs) {
                    checkBoxFastGame.Check();
                }
            }
            // Auto-checking pairs can clash with the current count or mode, so the rules are
            // re-applied.
            CheckAndResolveNumPlayersGameModeConflicts();
        }
        var labelPrice = configNode.GetChildLabel("LabelPrice");
        var spriteCurrency = configNode.GetChildSprite("SpriteCurrency");
        if (inventoryForType == null) {
            var preferredCredits = Settings.DefaultGameServerSettings.Options.CreateGameItemsPreferCredits;
            var coins = 0;
            var credits = 0;
            if (sample.CostCoins != null) {
                coins = sample.CostCoins.Value;
            }
            if (sample.CostCredits != null) {
                credits = sample.CostCredits.Value;
            }
            labelPrice.text = preferredCredits ? credits.ToString() : coins.ToString();
            spriteCurrency.SetSprite(preferredCredits ? "credits" : "coin");
        } else {
            labelPrice.gameObject.SetActive(false);
            spriteCurrency.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With no friends, the right panel is hidden and a no-buddies text is shown. Otherwise the
    /// panel and the Facebook invite button are shown, the disconnected panel is hidden and the
    /// friend widgets are rebuilt.
    /// </summary>
    public void RefreshSocialUI() {
        if (gameClient.Player.Friends.Count == 0) {
            transform.Find("PanelRight").gameObject.SetActive(false);
            GetChildLabel("LabelNoFriends").text = Locales.Instance.Get("PopupCreateGame.noBuddies");
        } else {
            transform.Find("PanelRight").gameObject.SetActive(true);
            buttonInviteFriendsFacebook.gameObject.SetActive(true);
            transform.Find("PanelRightDisconnected").gameObject.SetActive(false);

            DrawFriends();
        }
    }

    /// <summary>
    /// Builds the slider stops from the player's coins in multiples of minCoins, then picks a
    /// starting bet near defaultSliderPercent of those coins.
    /// </summary>
    private void DrawBet() {
        long userCoins = gameClient.Player.UserVariables.Coins;
        float minCoinPercentage = userCoins * defaultSliderPercent / 100f;

        // The stop count grows with coins in bands where stops are 1, 2, 10, 20 or 200 times
        // minCoins apart. At 4460 times minCoins or more, the slider is capped at 100 stops.
        // Example with minCoins 6000 and 600,000 coins: the coins are at least 100 but below 180
        // times minCoins, so numSlice = (600,000 - 120,000) / 12,000 + 19 = 59, giving 60 stops.
        long numSlice =
            userCoins >= minCoins * 100
                ? userCoins >= minCoins * 180
                    ? userCoins >= minCoins * 660
                        ? userCoins >= minCoins * 1060
                            ? userCoins >= minCoins * 4460
                                ? 99
                                : ((userCoins - minCoins * 660) / (minCoins * 200)) + 80 - 1
                            : ((userCoins - minCoins * 260) / (minCoins * 20)) + 60 - 1
                        : ((userCoins - minCoins * 60) / (minCoins * 10)) + 40 - 1
                    : ((userCoins - minCoins * 20) / (minCoins * 2)) + 20 - 1
                : userCoins / minCoins - 1;


        // A player with fewer than two minCoins' worth of coins still gets two stops, and the
        // starting bet is forced to minCoins. Example: 6000 coins at minCoins 6000 gives 6000 /
        // 6000 - 1 = 0, which is raised to 1, so the stops are 6000 and 12,000.
        if (numSlice < 1) {
            numSlice = 1;
            minCoinPercentage = minCoins;
        }
        sliderSlicesCoins = new float[numSlice + 1];

        // auxCount is the 1-based stop number. Stops 1 to 20 are auxCount times minCoins; stops 21
        // to 40 step by 2 minCoins, 41 to 60 by 10, 61 to 80 by 20 and 81 to 99 by 200; stop 100
        // is the player's exact coins. In the 600,000 example, stop 60 is 120,000 + 40 × 12,000 =
        // 600,000.
        for (int i = 0; i <= numSlice; i++) {
            int auxCount = i + 1;
            sliderSlicesCoins[i] = userCoins >= minCoins * 100 && auxCount > 20
                                    ? userCoins >= minCoins * 180 && auxCount > 40
                                        ? userCoins >= minCoins * 660 && auxCount > 60
                                            ? userCoins >= minCoins * 1060 && auxCount > 80
                                                ? userCoins >= minCoins * 4460 && auxCount > 99
                                                    ? userCoins
                                                    : (minCoins * 660) + ((auxCount - 80) * (minCoins * 200))
                                                : (minCoins * 260) + ((auxCount - 60) * (minCoins * 20))
                                            : (minCoins * 60) + ((auxCount - 40) * (minCoins * 10))
                                        : (minCoins * 20) + ((auxCount - 20) * (minCoins * 2))
                                    : auxCount * minCoins;
        }

        sliderBar = GetChildWidget<DiscreteSlider>("Slider");

        // A 30 percent share below minCoins starts the bet at minCoins; otherwise the bet starts
        // at the first stop at or above the share. Example: 30,000 coins at minCoins 6000 give
        // stops 6000 to 30,000 and a share of 9000, so the bet starts at 12,000.
        long currentCoin = minCoinPercentage < minCoins ? minCoins : GetFirstBetWithMoreCoinsThan((long)minCoinPercentage);
        betCoins = currentCoin;

        sliderBar.Values = sliderSlicesCoins;

        if (betCoins > max) {
            betCoins = max;
        }
        labelBetPrice.text = betCoins.ToStringLocale();
        sliderBar.SetValue(betCoins);
		// With more coins than minCoins, the bet follows the slider's sanitized value, floored and
		// capped at max. Otherwise the slider is pinned to minCoins. Every change re-checks the
		// rounds minimum.
		sliderBar.OnValueChanged += delegate (float oldValue, float newValue, float sanitizedValue) {

			if (userCoins > minCoins)
			{
				betCoins = (long)Mathf.Floor(sanitizedValue);
				if (betCoins > max)
				{
					betCoins = max;
					sliderBar.SetValue(betCoins);
				}

			}
			else
			{
				betCoins = minCoins;
				sliderBar.SetValue(betCoins);
			}


			labelBetPrice.text = betCoins.ToStringLocale();

            CheckMinimumBetForRoundsGame();
        };
    }

    /// <summary>
    /// Removes the previous widgets, then fills the friend area for one of three cases: a
    /// challenged friend, a challenged non-friend, or an open game.
    /// </summary>
    private void DrawFriends() {
        for (int index = 0; index < listFriends.Count; index++) {
            var widget = listFriends[index];
            listFriends[index] = null;
            Destroy(widget.gameObject);
        }
        listFriends.Clear();
        // A friend challenge shows only that friend at VirtualListFriend1. If the id is not in the
        // friend list, nothing is drawn.
        if (challengedUserId >= 0) {
            if (isFriend) {
                foreach (var friend in gameClient.Player.Friends) {
                    if (challengedUserId == friend.TalsavikId) {
                        GameObject virtualListFriendPosition = GetChildGameObject("VirtualListFriend1");
                        GameObject friendCreateGameObject = InstantiateObject(CreateGameFriendWidget, virtualListFriendPosition.transform, Vector3.zero);
                        CreateGameFriendWidget friendCreateGame = friendCreateGameObject.GetComponent<CreateGameFriendWidget>();
                        friendCreateGame.Init(friend, defaultZ, challengedUserId == friend.TalsavikId);
                        listFriends.Add(friendCreateGame);
                        break;
                    }
                }
            } else {
                // A non-friend challenge uses the non-friend prefab with the stored id and
                // nickname. This widget is not added to listFriends.
                GameObject virtualListFriendPosition = GetChildGameObject("VirtualListFriend1");
                GameObject nonFriendCreateGameObject = InstantiateObject(CreateGameNonFriendWidget, virtualListFriendPosition.transform, Vector3.zero);
                CreateGameNonFriendWidget nonFriendCreateGame = nonFriendCreateGameObject.GetComponent<CreateGameNonFriendWidget>();
                nonFriendCreateGame.Init(challengedUserId, nickname, defaultZ);
            }
        } else {
            // Open game: each child spot under PanelRight/VirtualListFriends gets the next online
            // friend in list order until the online friends run out.
            int i = 0;
            foreach (Transform embeddedFriendSpot in transform.Find("PanelRight").Find("VirtualListFriends")) {
                List<Friend> onlineFriends = gameClient.Player.Friends.FindAll(f => f.Online);
                if (i >= onlineFriends.Count) {
                    break;
                }
                GameObject friendCreateGameObject = InstantiateObject(CreateGameFriendWidget, embeddedFriendSpot.transform);
                friendCreateGameObject.transform.position = embeddedFriendSpot.gameObject.transform.position;

                CreateGameFriendWidget friendCreateGame = friendCreateGameObject.GetComponent<CreateGameFriendWidget>();
                friendCreateGame.Init(onlineFriends[i], defaultZ);

                listFriends.Add(friendCreateGame);
                i++;
            }
        }
        // This label shows the number of offline friends.
        GetChildLabel("LabelDisconnectedFriends").text = Locales.Instance.Get("PopupCreateGame.online", GetNumDisconnectedFriends());
    }

    /// <summary>
    /// Runs inside the transition's intro callback. The options are read once, so later checkbox
    /// changes do not alter this request. Private, pairs and fast count only when their item
    /// exists.
    /// </summary>
    private void CreateGame() {
        Traveler.Instance.PerformIntro(new Traveler.TravelStyle(1, Color.black, true, null), delegate {
            bool privateGame = privateGameItem != null && checkBoxPrivateGame.IsChecked();
            bool roundsGame = checkBoxRoundsGame.IsChecked();
            bool pairsGame = pairsGameItem != null && checkBoxPairsGame.IsChecked();
            bool fastGame = fastGameItem != null && checkBoxFastGame.IsChecked();
            string[] invitees = GetFriendsChecked();
            int numPlayers = GetNumPlayers();
            bool useCredits = Settings.DefaultGameServerSettings.Options.CreateGameItemsPreferCredits;

            // Buys the first chosen modifier item that is not yet owned; once all are owned, it
            // requests the room. The mode name is sent only when more than one mode exists.
            Action step = () => {
                if (privateGame && !hasPrivateGameItem) {
                    gameClient.RequestStoreBuy(privateGameItem, useCredits ? CurrencyType.Credits : CurrencyType.Coins);
                } else if (pairsGame && !hasPairsGameItem) {
                    gameClient.RequestStoreBuy(pairsGameItem, useCredits ? CurrencyType.Credits : CurrencyType.Coins);
                } else if (fastGame && !hasFastGameItem) {
                    gameClient.RequestStoreBuy(fastGameItem, useCredits ? CurrencyType.Credits : CurrencyType.Coins);
                } else {
                    if (GameClient.Instance.GameModes.Count == 1) {
                        gameClient.RequestNewRoom(
                            numPlayers,
                            betCoins,
                            privateGame,
                            roundsGame,
                            pairsGame,
						    fastGame,
                            invitees
                        );
                    } else {
                        gameClient.RequestNewRoom(
                            numPlayers,
                            betCoins,
                            privateGame,
                            roundsGame,
                            pairsGame,
						    fastGame,
                            invitees,
                            currentGameMode.Name
                        );
                    }
                }
            };

            // Each store.buy reply marks the bought item as owned and runs step again. So with
            // private and fast both chosen and unowned, the sequence is buy private, buy fast,
            // then request the room.
            SubscribeToServerExtension("store.buy", (ISFSObject obj) => {
                var itemId = obj.GetInt("id");
                if (privateGameItem != null && itemId == privateGameItem.Id) {
                    hasPrivateGameItem = true;
                }
                if (pairsGameItem != null && itemId == pairsGameItem.Id) {
                    hasPairsGameItem = true;
                }
                if (fastGameItem != null && itemId == fastGameItem.Id) {
                    hasFastGameItem = true;
                }

                step();
            });

            // The chosen mode becomes the client's current mode before the first step runs.
            GameClient.Instance.CurrentGameModeId = currentGameModeIndex;
            step();

            // A remembered quick-play mode is dropped when it differs from the mode just used.
            if (PlayerPrefs.HasKey("lobby.playnow.remember") && !currentGameMode.Name.Equals(PlayerPrefs.GetString("lobby.playnow.remember"))) {
                PlayerPrefs.DeleteKey("lobby.playnow.remember");
            }

            // Saved after the request is sent, so the next popup restores these choices.
            SaveConfig();
        });
    }

    /// <summary>
    /// Stores the player count and the rounds, pairs and fast boxes as 1 or 0. With pairs checked,
    /// the stored count is 4 because GetNumPlayers forces it.
    /// </summary>
    private void SaveConfig() {
        PlayerPrefs.SetInt(NUM_PLAYERS_KEY, GetNumPlayers());
        PlayerPrefs.SetInt(ROUNDS_KEY, checkBoxRoundsGame.IsChecked() ? 1 : 0);
        PlayerPrefs.SetInt(PAIRS_KEY, checkBoxPairsGame.IsChecked() ? 1 : 0);
        PlayerPrefs.SetInt(FAST_KEY, checkBoxFastGame.IsChecked() ? 1 : 0);
    }

    /// <summary>
    /// Restores saved choices. A missing key means two players or an unchecked box, and only a
    /// stored 1 checks a box.
    /// </summary>
    private void LoadPrefsConfig() {
        usingPrefs = true;

        SetNumPlayers(!PlayerPrefs.HasKey(NUM_PLAYERS_KEY) ? 2 : PlayerPrefs.GetInt(NUM_PLAYERS_KEY));

        int rounds = !PlayerPrefs.HasKey(ROUNDS_KEY) ? 0 : PlayerPrefs.GetInt(ROUNDS_KEY);
        int pairs = !PlayerPrefs.HasKey(PAIRS_KEY) ? 0 : PlayerPrefs.GetInt(PAIRS_KEY);
        int fast = !PlayerPrefs.HasKey(FAST_KEY) ? 0 : PlayerPrefs.GetInt(FAST_KEY);

        checkBoxRoundsGame.SetChecked(rounds == 1);
        checkBoxPairsGame.SetChecked(pairs == 1);
        checkBoxFastGame.SetChecked(fast == 1);
    }

    private void OpenNotEnoughCoins() {
        OpenPopup<PopupSystem>(delegate(PopupSystem p) {
            string message = Locales.Instance.Get("PopupSystem.ErrorMessage.2");
            p.Init(message, 2, null, false, null, true, null, false, true, PopupSystem.AdviceType.Warning);
        });
    }

    /// <summary>
    /// Count sent to the server: pairs forces 4; otherwise it is the first checked box among 2, 3
    /// and 4, defaulting to 2. Unlike FindNumPlayers, it does not check whether the box is visible.
    /// </summary>
    private int GetNumPlayers() {
        return checkBoxPairsGame.IsChecked() ? 4 : checkBoxPlayers2.IsChecked() ? 2 : checkBoxPlayers3.IsChecked() ? 3 : checkBoxPlayers4.IsChecked() ? 4 : 2;
    }

    /// <summary>
    /// Considers only visible boxes, and returns 0 when none of them is checked.
    /// </summary>
    private int FindNumPlayers() {
        if (checkBoxPlayers2.IsActive() && checkBoxPlayers2.IsChecked()) {
            return 2;
        } else if (checkBoxPlayers3.IsActive() && checkBoxPlayers3.IsChecked()) {
            return 3;
        } else if (checkBoxPlayers4.IsActive() && checkBoxPlayers4.IsChecked()) {
            return 4;
        }
        return 0;
    }

    private long GetTotalCost() {
        long totalCost = betCoins;

        if (checkBoxPrivateGame.IsChecked() && !hasPrivateGameItem) {
            totalCost += privateGameItem.CostCoins ?? 0;
        }

        if (checkBoxPairsGame.IsChecked() && !hasPairsGameItem) {
            totalCost += pairsGameItem.CostCoins ?? 0;
        }

        if (checkBoxFastGame.IsChecked() && !hasFastGameItem) {
            totalCost += fastGameItem.CostCoins ?? 0;
        }

        return totalCost;
    }

    /// <summary>
    /// A challenge invites only the stored nickname. Otherwise it returns the selected widgets'
    /// nicknames in list order, in an array sized by GetNumFriendsChecked.
    /// </summary>
    private string[] GetFriendsChecked() {
        if (challengedUserId >= 0) {
            string[] invites = {nickname};
            return invites;
        }
        string[] allInvites = new string[GetNumFriendsChecked()];
        int j = 0;
        foreach (var friend in listFriends) {
            if (friend.IsSelected()) {
                allInvites[j] = friend.GetNickname();
                j++;
            }
        }
        return allInvites;
    }

    private int GetNumFriendsChecked() {
        return listFriends.Count(friend => friend.IsSelected());
    }

    private int GetNumDisconnectedFriends() {
        return gameClient.Player.Friends.Count(friend => !friend.Online);
    }
}
