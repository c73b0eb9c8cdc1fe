/*
 * Runs one bingo or tombola room on the client: it takes server statuses, drawn balls, purchases
 * and room variables, and switches the screen between store time, which shows the buy widget and
 * timer, and a running game, which shows the play widget and the cards. Each frame OnUpdate first
 * applies any pending BingoStatus through ProcessBingoStatus, then releases queued balls one by
 * one at their server time to OnNewBall, which updates the HUD and, with auto mark on, marks cells
 * through CardContainerLUT and consumedBalls. Card list changes are serialized through
 * updateCardListRequests into RefreshCards, which rebuilds the grid and initialises each board
 * from its 16-byte block in callbacks. Status processing waits while that queue is non-empty.
 * Newbie and rookie tutorials, lucky ball, extra ball, gift card and tournament popups hang off
 * the same handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Bingo.Widgets;
using TaldaRio;
using TaldaRio.Analytics;
using TaldaRio.Bingo;
using TaldaRio.Events;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;
using Bingo;
using Bingo.SFX;
using Bingo.Settings;
using Assets.Scripts.Bingo;
using Jobs = TaldaRio.Jobs;

/// <summary>
/// Scene controller for a single room; handlers registered in RegisterServerCommands feed the state
/// below, and Unity lifecycle overrides (OnAwake, OnStart, OnUpdate) drive it.
/// </summary>
public class BingoGameScene : BingoBaseGameScene
{
	//current scene game state
	private enum State
	{
		/// <summary>
		/// ClearGameState stores this value, cast to int, in the inherited currentGameState.
		/// </summary>
		New,
		Playing,
		OneLine,
		TwoLine,
		FullHouse
	}

	public delegate void OnPotUpdate(bool canUseGiftCards);

	#region constants
	/// <summary>
	/// Card byte arrays are read in blocks of this size, with the card id in the first byte; 48
	/// bytes give 3 cards, and integer division drops a trailing partial block, so 50 bytes also
	/// give 3.
	/// </summary>
	public const int BYTES_PER_CARD = 16;
	/// <summary>
	/// Subtracted from the room variable "dS" before it goes to the buy widget timer, so 45000
	/// becomes 42000.
	/// </summary>
	public const int STORE_TIME_OFFSET = 3000;
	/// <summary>
	/// Length of consumedBalls; ball numbers at or above it are never recorded as consumed.
	/// </summary>
	public const int MAX_BALLS = 100;

	public const float SPRING_DIST = 128f;

	public const float SCROLL_LIMIT_OFFSET = 200f;
	public const float CARD_CONTAINER_1ROW_OFFSETY = -90f;
	public const float CARD_CONTAINER_2ROW_OFFSETY = 20f;

	#endregion

	/// <summary>
	/// Filled by OnBingoB with every ball event, drained one ball at a time by OnUpdate into
	/// nextBall, and cleared by ResetScene.
	/// </summary>
	private Queue<BingoBall> bingoBallsQueue = new Queue<BingoBall>();
	/// <summary>
	/// Changed only through UpdatePrize, which also refreshes every board's state when the value
	/// differs.
	/// </summary>
	public BingoWinners.Type NextPrice { get; private set; }

	private BingoInfoWidget infoWidget;
	private BingoBuyWidget buyWidget;
	private BingoPlayWidget playWidget;
	private Button buttonExitGame;
	private Button buttonGiftCards;
	private tk2dSprite spriteLuckyBall;

	/// <summary>
	/// Ball waiting for its release time; null means nothing is staged.
	/// </summary>
	private BingoBall nextBall = null;

	/// <summary>
	/// Becomes true after the first processed status, so only that first status can knock the
	/// GAME_JOIN decision point.
	/// </summary>
	public bool initialBingoStatusCalled { get; private set; }
	/// <summary>
	/// Flat list copied from the status: indices 0 to 5 hold three pairs of prize id and minimum
	/// bought cards, and from index 6 on each pair is a CardContainerLUT key followed by a prize
	/// id.
	/// </summary>
	private readonly List<int> ballPrizes = new List<int>();

	/// <summary>
	/// -1 means no lucky ball chosen, 0 is set once the chosen ball has been drawn, any other value
	/// is the chosen ball number.
	/// </summary>
	public int LuckyBall { get; private set; }

	/// <summary>
	/// Maps a ball number to the card cells showing it; cleared at the start of every RefreshCards
	/// and read when marking cells and placing cell gifts.
	/// </summary>
	public Dictionary<int, List<CardCellWidget>> CardContainerLUT = new Dictionary<int, List<CardCellWidget>>();
	/// <summary>
	/// Boards in the order the container created them; UpdateGridSize clears it before each
	/// rebuild, and index i is matched with the i-th 16-byte card block.
	/// </summary>
	public List<CardBoardWidget> CardListOrdered = new List<CardBoardWidget>();

	/// <summary>
	/// Raw bytes of the most recent purchased card list, set by UpdateCardsListWorker;
	/// GetNumCardsBought derives the card count from it.
	/// </summary>
	private byte[] lastBoughtCards;
	public int NumBoughtCards { get; private set; }
	/// <summary>
	/// Drum of the last presented ball; SelectCard scans it when the player marks a card by hand.
	/// </summary>
	private byte[] lastBalls = new byte[0];
	/// <summary>
	/// Indexed by ball number; UpdateCardsBalls sets an entry after handling that number, so a
	/// number is processed once even though every new drum repeats earlier balls.
	/// </summary>
	private bool[] consumedBalls = new bool[MAX_BALLS];

	/// <summary>
	/// Recomputed from each status; ShowOrHideWidgets uses it to pick the buy or the play layout.
	/// </summary>
	private bool isStoreTime = true;

	public RowContainer CardContainer { get; private set; }

	/// <summary>
	/// Used as a set of card ids; adding the first id starts the hot-card music and removing the
	/// last one hands control back to CheckForBackgroundMusic.
	/// </summary>
	public Dictionary<byte, bool> HotCards = new Dictionary<byte, bool>();

	/// <summary>
	/// When true, OnNewBall marks cells automatically and card touches are ignored.
	/// </summary>
	public bool IsAutoMark;
	public ShaderPreset CellPreset_Coins;
	public ShaderPreset CellPreset_Credits;
	public ShaderPreset CellPreset_Points;
	public ShaderPreset CellPreset_Normal;
	public ShaderPreset CellPreset_Marked;

	/// <summary>
	/// Replaced whenever a utils.existExtraBall reply arrives.
	/// </summary>
	public ExtraBall ExtraBallInfo;

	/// <summary>
	/// Overwritten by the "cptv" flag on every ball event; chest popups open only when it is true,
	/// and ShowCompetitiveMessage runs its popup only when it is false.
	/// </summary>
	public bool isCompetitive = false;

	private TimerWidget timer;
	private Vector2 timerInitialPos;

	/// <summary>
	/// Counts balls presented since the buy widget was last shown; the fifth ball can trigger the
	/// daily bonus request.
	/// </summary>
	private int ballCount = 0;

	private bool hasSuperBingo;

	/// <summary>
	/// Set in rookie rooms; ProcessBingoStatus consumes it once to reload the scene.
	/// </summary>
	private bool doReset = false;

	public GameObject cellParticlesPrefab;
	public List<GameObject> cellParticlesPool;
	public Shader StencilContentShader;
	public OnPotUpdate OnPotUpdateDelegate;

	private RemoteSprite BackgroundImage;
	private tk2dSprite SpriteBorderLeft;
	private tk2dSprite SpriteBorderRight;
	/// <summary>
	/// Gate with a count of one whose completion calls UpdateGameBackground; the background
	/// download callback knocks it.
	/// </summary>
	private Jobs.MultiGate preLoadGate;
	private BingoMiniLobby minilobby;
	private tk2dTextMesh labelGameId;
	/// <summary>
	/// Id of the current game taken from the "idGame" status value and shown in labelGameId.
	/// </summary>
	private long gameId;
	private SettingsCornerMenuButton buttonAutoMark;
	private BingoStatus lastStatus;
	/// <summary>
	/// Status taken from the client in OnStart; OnUpdate processes it before any pending status and
	/// then clears it.
	/// </summary>
	private BingoStatus initialStatus;
	/// <summary>
	/// Until a status has been processed, ball events are queued but do not start the game.
	/// </summary>
	private bool firstStatusReceived;
	public BingoTournamentWidget TournamentsWidget;
	private BingoTutorialUtils tutorialUtils;
	private bool isFirstGame;
	/// <summary>
	/// Compared against superBingoHotBall in OpenLocoBingoTutorial; both come from the "bingo" room
	/// variables.
	/// </summary>
	private int hotBallNumber;
	private int superBingoHotBall;
	/// <summary>
	/// Buy buttons hooked by the newbie buy tutorial, kept so the touch handler can unhook them
	/// all.
	/// </summary>
	private List<Button> buyButtons;
	/// <summary>
	/// Price from the last utils.existLuckyBall reply, compared with the player's credits in the
	/// buy tutorial.
	/// </summary>
	private int LuckyBallPrice;
	/// <summary>
	/// FIFO of bought and remaining card arrays; the head stays queued while it is being applied,
	/// so a count of one on enqueue means the queue was idle.
	/// </summary>
	private Queue<Pair<byte[], byte[]>> updateCardListRequests = new Queue<Pair<byte[], byte[]>>();

	/// <summary>
	/// One-shot flag: ShowBuyWidget sends the double or nothing status request and clears it.
	/// </summary>
	public bool ShouldRequestDoubleOrNothingStatus { get; set; }

	/// <summary>
	/// Extra ball details from a utils.existExtraBall payload; missing keys give 0 balls, card -1,
	/// not free, 0 coins and not available.
	/// </summary>
	public struct ExtraBall
	{
		/// <summary>
		/// Chaining to this() initialises the struct's auto-property backing fields before the
		/// setters run, which C# requires in a struct constructor.
		/// </summary>
		public ExtraBall(ISFSObject extraBall) : this()
		{
			NumberExtraBalls = extraBall.GetInt("numberExtraBalls", 0);
			IdCard = extraBall.GetInt("idCard", -1);
			IsFree = extraBall.GetBool("free", false);
			CoinsWon = extraBall.GetFloat("win", 0f);
			IsExtraBallAvailable = extraBall.GetBool("isExtraBall", false);
		}

		public bool IsExtraBallAvailable { get; private set; }
		public int NumberExtraBalls { get; private set; }
		public int IdCard { get; private set; }
		public bool IsFree { get; private set; }
		public float CoinsWon { get; private set; }
	}

	protected override void OnAwake()
	{
		// The game client check guards the rookie room queries; the remaining setup runs even
		// without a client.
		base.OnAwake();
		if (bingoGameClient != null)
		{
			buttonExitGame = GetChildButton("ButtonExitGame");
			buttonExitGame.SetActive(!bingoGameClient.IsInRookieRoom());

			// Rookie rooms hide the exit button, disable the chat roll button and flag the scene
			// for one reload on the first status.
			if (bingoGameClient.IsInRookieRoom())
			{
				doReset = true;
				Button chatRollButton = GetChildButton("ChatRollButton");
				if (chatRollButton)
					chatRollButton.Disable();
			}
		}

		buttonAutoMark = GetChildWidget<SettingsCornerMenuButton>("ButtonAutoMark");
		if (buttonAutoMark != null)
		{
			// The key is assigned first, then SettingsValue is read into IsAutoMark, and later
			// toggles go through SetAutoMark.
			buttonAutoMark.SettingsKey = "bingo.automark";
			IsAutoMark = buttonAutoMark.SettingsValue;
			buttonAutoMark.OnValueChanged = (SettingsCornerMenuButton button, bool value) => { SetAutoMark(value); };
		}

		spriteLuckyBall = GetChildSprite("SpriteLuckyBall");

		var luckyBallCheck = GetChildSprite("LuckyBallCheck");
		if (luckyBallCheck)
			luckyBallCheck.SetVisible(false);

		cellParticlesPool = new List<GameObject>();
		// Seven particle objects are created inactive up front and kept in cellParticlesPool.
		for (int i = 0; i < 7; i++)
		{
			GameObject cellParticles = InstantiateObject(cellParticlesPrefab, transform, Vector3.zero);
			cellParticles.SetActive(false);
			cellParticlesPool.Add(cellParticles);
		}

		// Starting values: no lucky ball chosen and no cards bought.
		LuckyBall = -1;
		NumBoughtCards = 0;

		CardContainer = GetChildWidget<RowContainer>("CardContainer");
		// Callbacks are wired before any grid is built: each new board is registered by
		// OnCardBoardInit, auto mark is reapplied when a build ends, and SortMethod orders boards
		// by remaining cells.
		CardContainer.OnCellInit = OnCardBoardInit;
		CardContainer.OnInitFinished = OnInitFinished;
		CardContainer.SortMethod = SortMethod;
		CardContainer.DeactivateOnHidden = true;

		if (bingoGameClient != null)
			CardContainer.InitPool(bingoGameClient.GetRoomMaxCards());

		buttonGiftCards = GetChildButton("ButtonGiftCards");
		// The server's reply arrives on store.amountOfFreeCardsToGift and is handled by
		// OnReceivedAmountOfCardsToGift.
		buttonGiftCards.OnTouched = widget =>
		{
			bingoGameClient.RequestAmountOfCardsToGift();
		};

		var avatar = GetChildAvatar("UserAvatar");
		if (avatar)
			avatar.InitImage(GameController.Instance.Client.GetPlayerTalsavikId(), 0.58f, 0.58f, 0f, Vector3.zero, avatar.GetSortingLayer(), avatar.GetSortingOrder() - 1);

		timer = GetChildWidget<TimerWidget>("TimerWidget");
		// Saved so ShowTimer can slide the timer back to its layout position after HideTimer moved
		// it off screen.
		timerInitialPos = timer.transform.localPosition;

		infoWidget = GetChildWidget<BingoInfoWidget>("InfoWidget");

		// Removing before adding keeps the theme handler registered once even if this runs again.
		OnHandleTheme -= OnHandleGameTheme;
		OnHandleTheme += OnHandleGameTheme;

		BackgroundImage = GetChildWidget<RemoteSprite>("Background");
		SpriteBorderLeft = GetChildSprite("SpriteBorderLeft");
		SpriteBorderRight = GetChildSprite("SpriteBorderRight");

		minilobby = GetChildWidget<BingoMiniLobby>("MiniLobby");
		// Hidden until OnReceivedMinilobby reports this room as visible.
		minilobby.Map(m => m.SetActive(false));

		labelGameId = GetChildLabel("LabelGameId");

		tutorialUtils = GetComponent<BingoTutorialUtils>();

		isFirstGame = true;
	}

	public override void OpenPayTable()
	{
		base.OpenPayTable();
		TournamentsWidget.OpenPayTable();
	}

	/// <summary>
	/// A positive "cardsToGift" opens the gift popup with that amount; zero or a missing key shows
	/// the out-of-cards message.
	/// </summary>
	private void OnReceivedAmountOfCardsToGift(ISFSObject obj)
	{
		var amountOfCardsToGift = obj.GetInt("cardsToGift", 0);
		if (amountOfCardsToGift > 0)
			OpenPopupUnique<PopupBingoGiftCards>("Bingo/Prefabs/Popups", popup => popup.Init(amountOfCardsToGift));
		else
			ShowMessage(Locales.Instance.Get("PopupBingoGiftCards.outOfCards"), Locales.Instance.Get("PopupBingoGiftCards.outOfCardsTitle"), null, null, true, null, false, true);
	}

	/// <summary>
	/// Ignored before a game starts and for ids already present; only the first id added to an
	/// empty set starts the hot-card music, looping with -1f.
	/// </summary>
	public void AddHotCard(byte id)
	{
		if (gameStarted && !HotCards.ContainsKey(id))
		{
			if (HotCards.Count == 0)
			{
				CurrentShouter.EnableMusic(true);
				CurrentShouter.ShoutMusic(BingoShouterKeys.BackgroundMusicHotCard, -1f);
			}

			HotCards.Add(id, true);
		}
	}

	/// <summary>
	/// The count check runs before removal, so a count of one means this is the last hot card and
	/// the background music is rechecked.
	/// </summary>
	public void RemoveHotCard(byte id)
	{
		if (!gameStarted || !HotCards.ContainsKey(id))
			return;

		if (HotCards.Count == 1)
			CheckForBackgroundMusic();

		HotCards.Remove(id);
	}

	/// <summary>
	/// Board scale follows the bought card count: 1 card gives 2, 2 cards give 1.5, more give 1.
	/// Boards accept touches only in manual mode, and nothing happens while the container is
	/// building or has no boards.
	/// </summary>
	private void SetAutoMark(bool mark)
	{
		IsAutoMark = mark;

		// if there's a cardcontainer, and it's not building now...
		if (CardContainer != null && !CardContainer.IsBuilding && CardListOrdered.Count > 0)
		{
			// ...iterate all accepted cards in container...
			for (int i = 0; i < CardListOrdered.Count; i++)
			{
				int numCardsBought = GetNumCardsBought();
				float scale = numCardsBought == 1 ? 2f : numCardsBought == 2 ? 1.5f : 1f;
				CardListOrdered[i].DefaultScale = new Vector3(scale, scale); CardListOrdered[i].Enable(!mark);
			}
		}
	}

	protected override void OnStart()
	{
		base.OnStart();

		// A new scene starts unstopped; the flag is later sent with the exit room request.
		gameStopped = false;

		infoWidget.Init(RoomName, bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE), bingoGameClient.GetRoomSticker());

		// Hiding the widgets also caches buyWidget, which UpdateBingovariables needs for its timer
		// update.
		HideBuyWidget();
		HidePlayWidget();

		if (bingoGameClient != null)
		{
			UpdateBingovariables(bingoGameClient.GetRoomVariables("bingo"));
			bingoGameClient.RequestNumberGiftedcards();
		}

		spriteLuckyBall.SetActive(false);

		// The gift button is hidden in rookie rooms, when gifts are switched off, or for rookie
		// players.
		if (bingoGameClient.IsInRookieRoom() || !BingoGameClient.HasGiftButton || gameClient.Player.IsRookie)
			buttonGiftCards.SetActive(false);

		// Rookie rooms start the tutorial and lock the lucky ball purchase.
		if (bingoGameClient.IsInRookieRoom())
		{
			showTutorial = true;
			buyWidget.DisableLuckyBallBuyButton();
		}
		ApplyAutomarkConfiguration();

		// Taken now but processed on the next OnUpdate, alongside any later pending status.
		initialStatus = bingoGameClient.ConsumeLastStatus(RoomName);
	}

	/// <summary>
	/// Rooms without auto check hide the toggle and force manual marking.
	/// </summary>
	private void ApplyAutomarkConfiguration()
	{
		BingoGameClient bingoClient = gameClient as BingoGameClient;
		if (buttonAutoMark != null && !bingoClient.GetRoomAutoCheck())
		{
			buttonAutoMark.gameObject.SetActive(false);
			SetAutoMark(false);
		}
	}

	// Register to all server events
	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		// Ball events arrive on "b"; each name below is routed to its handler in this class.
		SubscribeToServerExtension("b", OnBingoB);
		SubscribeToServerExtension("bingo.msg", OnBingoMsg);
		SubscribeToServerExtension("bingo.winners", OnBingoWinners);
		SubscribeToServerExtension("utils.existExtraBall", OnUtilsExitsExtraBall);
		SubscribeToServerExtension("utils.playExtraBall", OnUtilsPlayExtraBall);
		SubscribeToServerExtension("utils.existLuckyBall", OnUtilsExistsLuckyBall);
		SubscribeToServerExtension("utils.playLuckyBall", OnUtilsPlayLuckyBall);
		SubscribeToServerExtension("store.buy", OnStoreBuy);
		SubscribeToServerExtension("store.numberOfGiftedCards", OnStoreNumGiftCards);
		SubscribeToServerExtension("store.amountOfFreeCardsToGift", OnReceivedAmountOfCardsToGift);
		SubscribeToServerExtension("bingoTournament.finish", OnReceivedTournamentFinish);
	}

	/// <summary>
	/// The player is looked up in the winners first and then in the ranking; if found in neither,
	/// null is passed to the popup.
	/// </summary>
	private void OnReceivedTournamentFinish(ISFSObject obj)
	{
		var tournament = SFSObjectWrapper<BingoTournament>.CreateOrNull(obj.GetObject("tournament"));
		var winners = SFSObjectWrapper<BingoTournamentPlayer>.CreateFromArray(obj.GetSFSArray("winners"));
		var ranking = SFSObjectWrapper<BingoTournamentPlayer>.CreateFromArray(obj.GetSFSArray("ranking"));

		BingoTournamentPlayer player = winners.Find(w => w.Id == gameClient.GetPlayerTalsavikId());
		bool isWinner = player != null;

		if (player == null)
			player = ranking.Find(r => r.Id == gameClient.GetPlayerTalsavikId());

		// Closing first replaces any end-of-tournament popup that is still open.
		ClosePopup<PopupBingoEndTournament>();
		OpenPopup<PopupBingoEndTournament>("Bingo/Prefabs/Popups", popup => popup.Init(player, isWinner));
	}

	/// <summary>
	/// Waits the given delay, then one frame at a time while the game end popup is open, and opens
	/// the popup only if no instance is found by its clone name and the room is not a rookie room.
	/// </summary>
	protected override IEnumerator OpenDoubleOrNothingPopup(long nextPrize, float delay)
	{
		yield return new WaitForSeconds(delay);
		while (IsPopupOpen<PopupBingoGameEnd>())
			yield return null;

		var popup = GameObject.Find("PopupDoubleOrNothing(Clone)");

		// don't open the double or nothing popup if it's already open or if in rookie room
		if (popup == null && !bingoGameClient.IsInRookieRoom())
			OpenPopup<PopupDoubleOrNothing>(popupInstance => popupInstance.Init(nextPrize, nextPrize));
	}

	// override the super class so that we also request the card gifts amount if a payment was received
	protected override void OnReceivedPayment(ISFSObject obj)
	{
		base.OnReceivedPayment(obj);

		// A payment can change gift card availability, so the count is requested again.
		bingoGameClient.RequestNumberGiftedcards();
	}

	/// <summary>
	/// An unrolled chat takes the back press first; outside rookie rooms the scene leaves through
	/// the base handler and an exit request, and rookie rooms return false so the press is not
	/// consumed.
	/// </summary>
	public override bool OnBackButtonPressed()
	{
		if (ChatWidget != null && ChatWidget.IsChatUnrolled)
		{
			ChatWidget.RequestToggleFullChat();
			return true;
		}

		if (!bingoGameClient.IsInRookieRoom())
		{
			//For BINGO games the especific behavior is less agressive: if the gameplay has started
			//go to Lobby and wait for game to end, and then exit the room automatically. If the
			//game didn't start yet, go immediately to lobby
			base.OnBackButtonPressed();
			gameClient.RequestExitRoom(gameStopped);
			return true;
		}

		return false;
	}

	protected override void OnUpdate()
	{
		// The status block below runs only when the container exists, no card list update is
		// pending and the client exists and is not paused.
		base.OnUpdate();

		//First:
		//We have to verify if the server's BINGO_STATUS has been updated.
		//The only reason to not process the update is when the client is building the cards or
		//the client is not focused
		if (CardContainer != null && updateCardListRequests.Count == 0 && (bool)PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance && !PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsPausedInProgress)
		{
			BingoStatus bs;
			if (initialStatus != null)
			{
				bs = initialStatus;
			}
			else
			{
				bs = bingoGameClient.GetPendingStatus(RoomName);
			}

			if (bs != null)
			{
				// Queued balls with winners are pushed to the play widget before
				// ProcessBingoStatus, whose ResetScene clears the queue.
				CheckBallsWithPendingWinners();
				ProcessBingoStatus(bs);
				initialStatus = null;
			}

			//Second:
			//We have to verify if the next ball is ready to be presented. For that, we take the
			//ball at the top of the queue (The first ball will wait here if the player haven't
			//purchased any cards and didn't start a game yet) and check its time with the server
			//time passed to this function.
			if (gameStarted && !CardContainer.IsBuilding)
			{
				if (bingoBallsQueue.Count > 0 || nextBall != null)
				{
					// Staging and releasing happen on different frames: a staged ball is released
					// on a later OnUpdate.
					if (nextBall == null)
					{
						nextBall = bingoBallsQueue.Dequeue();  //pop the first ball without triggering it
					}
					else if (CanTriggerNewBall() && nextBall.CachedBallTime + gameClient.TimeOffset - TimeUtils.CurrentTimeMillis() <= 0)
					{
						OnNewBall(nextBall);

						//Third:
						//We will proceed to the next ball. To do that, we'll take the next ball in the
						//queue to be the next ball to check and, if it exists, remove it.
						if (bingoBallsQueue.Count > 0)
						{
							nextBall = bingoBallsQueue.Dequeue();
						}
						else
						{
							nextBall = null;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sends each queued ball that carries winners to the play widget with the flag set to true,
	/// without removing it from the queue.
	/// </summary>
	private void CheckBallsWithPendingWinners()
	{
		if (bingoBallsQueue == null || bingoBallsQueue.Count == 0)
			return;

		foreach (var ball in bingoBallsQueue)
		{
			if (ball.HasWinners)
			{
				playWidget.NewBall(ball, true);
			}
		}
	}

	/// <summary>
	/// Both the play widget and a finished card build must allow the next ball.
	/// </summary>
	private bool CanTriggerNewBall()
	{
		return playWidget.CanTriggerNewBall() && !CardContainer.IsBuilding;
	}

	protected override void InitGame(int maxPlayers)
	{
		base.InitGame(maxPlayers);
		ClearGameState();
	}

	private void ClearGameState()
	{
		currentGameState = (int)State.New;
	}

	private void SendStep()
	{
	}

	/// <summary>
	/// Runs only when both "s" and "tI" are present; the pot is refreshed from "pzl" only while the
	/// buy widget is visible, and a false "s" closes the card loading popup.
	/// </summary>
	private void UpdateBingovariables(ISFSObject bingoVars)
	{
		if (bingoVars != null && bingoVars.ContainsKey("s") && bingoVars.ContainsKey("tI"))
		{
			bool timerHasBingoGame = bingoVars.GetBool("s", false);

			if (IsBuyWidgetVisible())
			{
				long[] prizes = bingoVars.GetLongArray("pzl");
				infoWidget.UpdatePot(prizes);
			}

			buyWidget.UpdateTimer(timerHasBingoGame, bingoVars.GetLong("tI", 0L), bingoVars.GetInt("dG", 0), bingoVars.GetInt("dS", 0) - BingoGameScene.STORE_TIME_OFFSET);
			if (!timerHasBingoGame)
				CloseLoadingCardsPopup();

			// The long value defaults to -1 and is cast to int for the comparison in
			// OpenLocoBingoTutorial.
			hotBallNumber = (int)bingoVars.GetLong("superBingoBall", -1);
			superBingoHotBall = bingoVars.GetInt("superBingoHotBall", 0);
		}
	}

	/// <summary>
	/// Shown once per user when the room's hot ball number reaches the super bingo threshold, with
	/// step 4 for bingo rooms and 5 otherwise, and the shown flag is saved immediately.
	/// </summary>
	private void OpenLocoBingoTutorial()
	{
		if(hotBallNumber >= superBingoHotBall && !BingoUserSettings.SuperBingoTutorialShown)
		{
			if (bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE) == BingoGameClient.BingoGameMode.BINGO)	
				tutorialUtils.OpenNewbieGamesTutorial(new string[] { "SuperBingoPrizeWidget" }, 4, null, null);
			else
				tutorialUtils.OpenNewbieGamesTutorial(new string[] { "SuperBingoPrizeWidget" }, 5, null, null);

			BingoUserSettings.SuperBingoTutorialShown = true;
			GameClient.SaveUserSettings();
		}
	}

	protected override void OnReceivedRoomJoin(ServerCommand command)
	{
		//this is a fortunate event to be sent (never occurred), so we are force quiting it here
		//so it doesn't appear on logs as error...
		UnsubscribeToServerEvent("utils.votingEndedNominated");
		base.OnReceivedRoomJoin(command);
	}

	protected override void OnRoomChangedVariable(RoomVariable var, string varName)
	{
		base.OnRoomChangedVariable(var, varName);

		//Update application variables. In this application we're using only BINGO_VARIABLE
		if (varName.Contains("bingo"))
		{
			UpdateBingovariables(var.GetSFSObjectValue());
		}
	}

	protected override void OnRoomVariablesUpdate(ServerCommand command)
	{
		base.OnRoomVariablesUpdate(command);
		// The tournament widget follows the last joined room: shown if it has "tournamentData",
		// hidden otherwise.
		if(gameClient.GetLastJoinedRoom().ContainsVariable("tournamentData")) // This room has a variables tournament.
		{
			if (!TournamentsWidget.IsActive())
				TournamentsWidget.SetActive(true);
		}
		else
		{
			TournamentsWidget.SetActive(false);
		}
	}

	/// <summary>
	/// Runs once per game, from the first ball after a status: it switches to the play layout,
	/// rebuilds the cards, records statistics from the buy widget's purchase count, then asks for
	/// extra ball info and shows tutorials and messages.
	/// </summary>
	private void OnStartGame()
	{
		CloseLoadingCardsPopup();
		HideTimer();
		HideBuyWidget();
		ShowPlayWidget();
		RefreshCards(() => { });

		CurrentRoomStatistics.GamesPlayed++;
		CurrentRoomStatistics.CardsBought += buyWidget.PurchasedCardsCount;
		CurrentRoomStatistics.LastCardsBought = buyWidget.PurchasedCardsCount;

		CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.GAME_START,
			CurrentRoomStatistics.BuildBingoGameDecisionsClientData());

		if (showTutorial)
			ShowGameTutorialPopups();

		bingoGameClient.RequestExtraBallInfo();

		ShowCompetitiveMessage();
		OpenLocoBingoTutorial();
	}

	private void ShowCompetitiveMessage()
	{
		// The "competitive" popup id keeps a second copy from opening while one is shown.
		if (!isCompetitive && !IsPopupOpen<PopupSystem>("competitive"))
			ShowMessage(Locales.Instance.Get("BingoGameScene.Competitive"), Locales.Instance.Get("BingoGameScene.CompetitiveTitle"), null, "competitive", true, null, true, true);
	}

	private void ShowBuyTutorialPopups()
	{
		if (showTutorial)
		{
			buyWidget.DisableLuckyBallBuyButton();
			tutorialUtils.OpenRookieTutorial(new string[] { "ButtonCards2" }, 0);
		}
	}

	public void StopShowingTutorials()
	{
		showTutorial = false;
	}

	private void ShowGameTutorialPopups()
	{
		showTutorial = false;
		ClosePopup<PopupBingoGenericTutorial>();

		// Points the tutorial at PotBingoPlay when that object is active, otherwise at
		// PotTombolaPlay.
		var potBingo = GetChildGameObject("PotBingoPlay");
		var newPot = potBingo.IsActive() ? potBingo.name : "PotTombolaPlay";

		tutorialUtils.OpenRookieTutorial(new string[] { newPot }, 2);
	}

	/// <summary>
	/// Walks ballPrizes from index 6 in pairs, since the inner i++ plus the loop's i++ advance by
	/// two, and the count check skips an incomplete final pair. With idTypePrice 2 and entries 17,
	/// 2, every cell under key 17 gets the given gift.
	/// </summary>
	private void UpdateCellGifts(int idTypePrice, Benefit.BenefitDesc type)
	{
		for (int i = 6; i < ballPrizes.Count; i++)
		{
			if (ballPrizes.Count > i + 1)
			{
				int numberOfCards = ballPrizes[i++];
				int idOfThePrice = ballPrizes[i];

				if (idTypePrice == idOfThePrice)
				{
					if (CardContainerLUT.ContainsKey(numberOfCards))
					{
						List<CardCellWidget> cells = CardContainerLUT[numberOfCards];

						if (cells != null && cells.Count > 0)
						{
							for (int j = 0; j < cells.Count; j++)
								cells[j].CellGift = type;
						}
					}
				}
			}
		}
	}

	public void OpenLoadingCardsPopup()
	{
		// The "LoadingCards" id ties this loading view to CloseLoadingCardsPopup, and the store
		// popup is closed so it does not cover it.
		ShowLoading("PopupLoading.loading", "LoadingCards");
		ClosePopup<PopupStore>();
	}

	public void CloseLoadingCardsPopup()
	{
		CloseLoading("LoadingCards");
	}

	private void ShowTimer()
	{
		// The timer snaps to x -1000 first so the elastic move always slides in from the left
		// edge.
		var hiddenPos = new Vector2(-1000f, timer.transform.localPosition.y);
		timer.transform.localPosition = hiddenPos;
		timer.RunAction(NodeActionMoveTo.Create(0.6f, timerInitialPos, false, Interpolator.Elastic06OutInst));
	}

	private void HideTimer()
	{
		// move timer widget out of the screen
		timer.RunAction(NodeActionMoveTo.Create(0.6f, new Vector2(-1000f, timer.transform.localPosition.y), false, Interpolator.Elastic06InInst));
	}

	private void CacheBuyWidget()
	{
		if (buyWidget == null)
		{
			// The widget is looked up and initialised with this scene on first use; later calls
			// reuse the cached reference.
			buyWidget = GetChildWidget<BingoBuyWidget>("BuyWidget")
				.NullChain(widget =>
				{
					widget.Init(this);
					return widget;
				});
		}
	}

	public override void NotifyTravelOutroCompleted(AppLifeCycleTravelOutroCompletedEvent e)
	{
		base.NotifyTravelOutroCompleted(e);
		// The buy cards voice plays only when the buy widget is active and the timer Duration is
		// at least 38.
		if(ComponentExt.IsActive(buyWidget) && timer.Duration >= 38)
		{
			BingoVoices.PlayBuyCards();
		}
	}

	/// <summary>
	/// Resets the lucky ball display and LuckyBall to -1, unlocks the lucky ball purchase unless a
	/// tutorial is running, and restarts the ball counter for the next game.
	/// </summary>
	private void ShowBuyWidget()
	{
		if (ShouldRequestDoubleOrNothingStatus)
		{
			gameClient.RequestDoubleOrNothingStatus();
			ShouldRequestDoubleOrNothingStatus = false;
		}

		ShowTimer();
		if(timer.Duration >= 38)
			BingoVoices.PlayBuyCards();

		CacheBuyWidget();
		if (buyWidget != null)
		{
			CloseLoadingCardsPopup();

			buyWidget.gameObject.SetActive(true);
			// -1 is passed as the gifted card count here; OnStoreNumGiftCards and OnStoreBuy later
			// supply real values.
			buyWidget.UpdateGiftedNumberCards(-1, 0);
			tk2dTextMesh luckyBallNumber = GetLabel("LabelLuckyBallNumber");
			if (luckyBallNumber)
				luckyBallNumber.text = string.Empty;

			buyWidget.ShowLuckyBallButton();
			tk2dSprite luckyBallCheck = GetChildSprite("LuckyBallCheck");
			if (luckyBallCheck)
				luckyBallCheck.SetVisible(false);

			if (!showTutorial)
				buyWidget.EnableLuckyBallBuyButton();

			LuckyBall = -1;
		}

		ballCount = 0;

		infoWidget.ActivateBuyWidget(true);
	}

	private void HideBuyWidget()
	{
		CacheBuyWidget();
		if (buyWidget != null)
		{
			buyWidget.gameObject.SetActive(false);
		}

		infoWidget.ActivateBuyWidget(false);
	}

	private bool IsBuyWidgetVisible()
	{
		CacheBuyWidget();
		return buyWidget != null && buyWidget.IsActive;
	}

	private void HideBuyButtons(bool hide)
	{
		buyWidget.HideBuyButtons(hide);
	}

	private void CachePlayWidget()
	{
		if (playWidget == null)
		{
			playWidget = GetChildWidget<BingoPlayWidget>("PlayWidget");
		}
	}

	private void ShowPlayWidget()
	{
		// Showing the play widget ends the first-game state.
		isFirstGame = false;
		if (!showTutorial)
			ClosePopup<PopupBingoGenericTutorial>();
		CachePlayWidget();
		if (playWidget != null)
		{
			labelGameId.Map(l => l.text = string.Format("id: {0}", gameId));
			playWidget.gameObject.SetActive(true);
		}

		// With no lucky ball bought, its button is hidden during play.
		if (LuckyBall == -1)
		{
			buyWidget.HideLuckyBallButton();
		}

		//reset the cards scroll to left extreme
		CardContainer.ScrollTo(0);

		//try to send to the server that we have an action for the mobile rookie tutorial
		if (bingoGameClient.IsInRookieRoom())
		{
			var builder = new UIAnalyticsEventBuilder();
			builder.SetUIAction(UIAction.SHOW);
			builder.SetUIType(UIType.TUTORIAL);
			builder.SetUITime(UITime.NONE);
			builder.SetWidgetName("Mobile_Rookie");
			builder.SetObjectDesc("Game has started");
			TalsavikAnalytics.Instance.RegisterUIEvent(builder.Build());
		}
	}

	private void HidePlayWidget()
	{
		CachePlayWidget();
		if (playWidget != null)
			playWidget.gameObject.SetActive(false);
	}

	private bool IsPlayWidgetVisible()
	{
		CachePlayWidget();
		return playWidget != null && playWidget.IsActive;
	}

	private void SetLuckyBall(int ball)
	{
		LuckyBall = ball;
		buyWidget.ShowLuckyBallButton();
		tk2dTextMesh luckyBallNumber = GetLabel("LabelLuckyBallNumber");
		if (luckyBallNumber)
			luckyBallNumber.text = LuckyBall.ToString();
		buyWidget.DisableLuckyBallBuyButton();
	}

	/// <summary>
	/// Boards are refreshed only when the prize actually changes; indices past CardListOrdered give
	/// null and are skipped.
	/// </summary>
	private void UpdatePrize(BingoWinners.Type newPrice)
	{
		if (NextPrice != newPrice)
		{
			NextPrice = newPrice;

			for (int i = 0; i < CardContainer.SortLength; i++)
			{
				CardBoardWidget cardBoard = i < 0 || i >= CardListOrdered.Count ? null : CardListOrdered[i];
				if (cardBoard)
					cardBoard.UpdateBoardState();
			}
		}
	}

	private void UpdateCardsWinners(List<BingoWinners> winners)
	{
		for (int i = 0; i < CardListOrdered.Count; i++)
			CardListOrdered[i].UpdatePricesWon(winners);
	}

	/// <summary>
	/// Called only from OnUpdate with nextBall, so nextBall and newBall are the same ball here.
	/// </summary>
	private void OnNewBall(BingoBall newBall)
	{
		byte[] balls = newBall.GetDrum();

		playWidget.NewBall(newBall, false);
		ballCount++;

		// The pot is refreshed only when the ball carries at least three prizes.
		if (nextBall.HasPrizes && nextBall.GetPrizes().Length >= 3)
			infoWidget.UpdatePot(nextBall.GetPrizes());

		infoWidget.UpdateSuperBingoState(nextBall.GetDrum().Length);

		// update the winners HUD if there are winners for this ball
		if (nextBall.HasWinners)
			infoWidget.UpdateWinners(newBall.GetWinners(bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE)));

		// Bingo rooms take the next prize from the ball, tombola rooms ask the play widget.
		if (bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE) == BingoGameClient.BingoGameMode.BINGO)
			UpdatePrize(nextBall.NextPrize);
		else
			UpdatePrize(playWidget.GetNextTombolaPrize());

		if (IsAutoMark)
			UpdateCardsBalls(balls);

		if (bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE)
			== BingoGameClient.BingoGameMode.TOMBOLA && newBall.HasWinners)
		{
			UpdateCardsWinners(newBall.GetWinners(bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE)));
		}

		Bingo.SFX.BingoVoices.PlayBallNumber(newBall.GetCurrentDrum());

		lastBalls = balls;

		// Fires when the fifth ball since the buy widget is presented, for new players outside
		// rookie rooms who have not seen the daily bonus.
		if (!bingoGameClient.IsInRookieRoom() && gameClient.IsNewPlayer && !gameClient.dailyBonusShowed && ballCount == 5)
		{
			gameClient.RequestDailyBonus();
		}
	}

	/// <summary>
	/// Drops queued and staged balls and clears boards and consumed numbers so the next status
	/// starts from empty.
	/// </summary>
	private void ResetScene()
	{
		bingoBallsQueue.Clear();
		nextBall = null;

		playWidget.ResetWidget();
		ResetCards();
		ResetConsumedBalls();
	}

	public bool IsBallConsumed(byte ball)
	{
		// Numbers outside the array count as not consumed.
		return ball < consumedBalls.Length && consumedBalls[ball];
	}

	public void ConsumeBall(byte ball)
	{
		if (ball < consumedBalls.Length)
			consumedBalls[ball] = true;
	}

	public void ResetConsumedBalls()
	{
		for (int i = 0; i < consumedBalls.Length; i++)
			consumedBalls[i] = false;
	}

	/// <summary>
	/// Receives the full drum each time, but consumed numbers are skipped, so only new ones do
	/// work: with drum 5, 12, 33 where 5 and 12 are consumed, only 33 is looked up. Only unmarked
	/// cells on bought boards are marked.
	/// </summary>
	public void UpdateCardsBalls(byte[] balls)
	{
		bool newMark = false;
		BingoSFX.CellAudioSFX feedbackSound = BingoSFX.CellAudioSFX.None;

		Dictionary<int, CardBoardWidget> newCardBalls = new Dictionary<int, CardBoardWidget>();

		for (int i = 0; i < balls.Length; i++)
		{
			byte b = balls[i];
			if (!IsBallConsumed(b) && CardContainerLUT.ContainsKey(b))
			{
				var cells = CardContainerLUT[b];
				for (int j = 0; j < cells.Count; j++)
				{
					CardCellWidget cell = cells[j];
					if (!cell.IsMarked && cell.Line.CardBoard.IsBought)
					{
						switch (cell.CellGift)
						{
							// Gift cells open a chest popup only in competitive games.
							case Benefit.BenefitDesc.LobbyCoins:
								if (isCompetitive)
									this.OpenPopupUnique<PopupBingoOpenChest>("Bingo/Prefabs/Popups", p => p.Init(Benefit.BenefitDesc.LobbyCoins, 0.4f));
								break;
							case Benefit.BenefitDesc.LobbyCredits:
								if (isCompetitive)
									this.OpenPopupUnique<PopupBingoOpenChest>("Bingo/Prefabs/Popups", p => p.Init(Benefit.BenefitDesc.LobbyCredits, 0.4f));
								break;
							case Benefit.BenefitDesc.LobbyPoints:
								if (isCompetitive)
									this.OpenPopupUnique<PopupBingoOpenChest>("Bingo/Prefabs/Popups", p => p.Init(Benefit.BenefitDesc.LobbyPoints, 0.4f));
								break;
						}

						// Each mark's sound is folded into one feedback sound, played once after
						// the loop.
						feedbackSound = CardCellWidget.GetFeedbackSound(feedbackSound, cell.Mark());
						newMark = true;

						// Keyed by card id so each changed board is refreshed once even when
						// several of its cells were marked.
						newCardBalls[cell.Line.CardBoard.CardId] = cell.Line.CardBoard;
					}
				}

				ConsumeBall(b);
			}
		}

		// Update all the cards that have changed
		foreach (var cardBoard in newCardBalls)
			cardBoard.Value.UpdateBoardState();

		// Sorting and the sound happen only if at least one cell was marked.
		if (newMark)
		{
			SortCards();
			BingoSFX.PlayCellAudio(feedbackSound);
		}
	}

	/// <summary>
	/// Orders ascending by RemainingCells, so boards closest to completion come first.
	/// </summary>
	private int SortMethod(GameObject a, GameObject b)
	{
		CardBoardWidget ca = a.GetComponent<CardBoardWidget>();
		CardBoardWidget cb = b.GetComponent<CardBoardWidget>();
		return ca.RemainingCells.CompareTo(cb.RemainingCells);
	}

	public void SortCards()
	{
		CardContainer.SortCells();
	}

	/// <summary>
	/// Manual marking: marks this card's unmarked cells that match unconsumed numbers of the last
	/// drum, then refreshes that board once.
	/// </summary>
	public void SelectCard(byte cardId)
	{
		if (lastBalls.Length > 0)
		{
			CardBoardWidget target = null;
			for (int i = 0; i < lastBalls.Length; i++)
			{
				byte b = lastBalls[i];
				if (!IsBallConsumed(b) && CardContainerLUT.ContainsKey(b))
				{
					var cells = CardContainerLUT[b];
					for (int j = 0; j < cells.Count; j++)
					{
						CardCellWidget cell = cells[j];
						if (!cell.IsMarked && cell.Line.CardBoard.CardId == cardId && cell.Line.CardBoard.IsBought)
						{
							cell.Mark();
							target = cell.Line.CardBoard;
						}
					}
				}
			}

			if (target != null)
				target.UpdateBoardState();
		}
	}

	private void OnCardBoardTouched(CardBoardWidget cardBoard, int col, int row, int pos)
	{
		if (!IsAutoMark)
		{
			SelectCard(cardBoard.CardId);
		}
	}

	/// <summary>
	/// Boards are appended in build order, which is the order UpdateCardsListInternal relies on,
	/// and the touch handler captures this cell's position.
	/// </summary>
	private void OnCardBoardInit(GameObject cellContent, int col, int row, int pos)
	{
		CardBoardWidget cardBoard = cellContent.GetComponent<CardBoardWidget>();
		if (cardBoard)
		{
			cardBoard.CardPos = pos;
			CardListOrdered.Add(cardBoard);
			cardBoard.OnTouched = (Button b) => OnCardBoardTouched(b as CardBoardWidget, col, row, pos);
		}
	}

	private void OnInitFinished()
	{
		SetAutoMark(IsAutoMark);
	}

	public void ResetCards()
	{
		CardContainer.ResetOrder();
		for (int i = 0; i < CardListOrdered.Count; i++)
		{
			CardBoardWidget cardBoard = CardListOrdered[i];
			if (cardBoard)
				cardBoard.ResetWidget();
		}
	}

	/// <summary>
	/// Non-tombola rooms use prize types 0 to 2, tombola rooms types 3 to 8, by enum value.
	/// </summary>
	public List<BingoWinners.Type> GetListPrices()
	{
		List<BingoWinners.Type> listPriceTypes = new List<BingoWinners.Type>();

		if (bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE) != BingoGameClient.BingoGameMode.TOMBOLA)
		{
			for (int i = 0; i < 3; i++)
			{
				listPriceTypes.Add((BingoWinners.Type)i);
			}
		}
		else
		{
			for (int i = 3; i < 9; i++)
			{
				listPriceTypes.Add((BingoWinners.Type)i);
			}
		}

		return listPriceTypes;
	}

	/// <summary>
	/// Callbacks collected while a refresh runs; they are invoked together when its build finishes.
	/// </summary>
	Action onRefreshFinished;
	// false: we need to refresh the cards; true: we are doing a refresh
	bool refreshCardsPending = false;

	/// <summary>
	/// While a refresh is pending, a call only queues its callback, and the running build uses
	/// lastBoughtCards as they are when it finishes.
	/// </summary>
	private void RefreshCards(Action onFinished)
	{
		if (onFinished != null)
			onRefreshFinished += onFinished;

		if (!refreshCardsPending)
		{
			refreshCardsPending = true;

			CardContainerLUT.Clear(); // reset the cell's number cache
			UpdateGridSize(() =>
			{
				UpdateCardsListInternal(lastBoughtCards, true);
				// Columns are the bought count over rows, rounded up: 5 cards in 2 rows give 3
				// columns.
				CardContainer.ComputeExtents(CardContainer.Rows, Mathf.CeilToInt((float)GetNumCardsBought() / (float)CardContainer.Rows));

				// Cell gifts for coins, credits and points are placed only when more than eight
				// entries exist and the bought count reaches each prize's minimum.
				if (ballPrizes != null && ballPrizes.Count > 8)
				{
					if (NumBoughtCards >= ballPrizes[1])
						UpdateCellGifts(ballPrizes[0], Benefit.BenefitDesc.LobbyCoins);
					if (NumBoughtCards >= ballPrizes[3])
						UpdateCellGifts(ballPrizes[2], Benefit.BenefitDesc.LobbyCredits);
					if (NumBoughtCards >= ballPrizes[5])
						UpdateCellGifts(ballPrizes[4], Benefit.BenefitDesc.LobbyPoints);
				}

				if (onRefreshFinished != null)
				{
					// even if we need to refresh again, do the granted actions now
					onRefreshFinished();
					onRefreshFinished = null;
				}

				refreshCardsPending = false;
			});
		}
	}

	private void ProcessCardsListRequestsQueue()
	{
		if (updateCardListRequests.Count <= 0)
			return;

		// The head is removed only after its refresh completes, then the next request starts, so
		// requests apply in arrival order.
		UpdateCardsListWorker(updateCardListRequests.Peek(), () =>
		{
			updateCardListRequests.Dequeue();
			ProcessCardsListRequestsQueue();
		});
	}

	public void UpdateCardsList(byte[] bought, byte[] remaining)
	{
		updateCardListRequests.Enqueue(new Pair<byte[], byte[]>(bought, remaining));

		// A count of one means nothing was in progress, so processing starts here; otherwise the
		// running chain picks it up.
		if (updateCardListRequests.Count == 1)
			ProcessCardsListRequestsQueue();
	}

	private void UpdateCardsListWorker(Pair<byte[], byte[]> request, Action onFinished)
	{
		byte[] bought = request.First;

		// The count uses the 16-byte block size, and lastBoughtCards feeds the grid rebuild in
		// RefreshCards.
		NumBoughtCards = bought.Length / BYTES_PER_CARD;
		lastBoughtCards = bought;

		// SpawnRate is set to 0 when the container has no cells yet.
		if (CardContainer.Cells.Count == 0)
			CardContainer.SpawnRate = 0;

		RefreshCards(() => onFinished());
	}

	/// <summary>
	/// One or two cards use one row, more use two, with the same scale steps as SetAutoMark;
	/// onFinished runs from the container's build callback.
	/// </summary>
	public void UpdateGridSize(Action onFinished)
	{
		CardListOrdered.Clear();

		int numBought = GetNumCardsBought();
		int numRows = numBought <= 2 ? 1 : 2;
		float scale = numBought == 1 ? 2f : numBought == 2 ? 1.5f : 1f;

		CardContainer.BuildGrid(numBought, numRows, scale, _ => onFinished());
	}

	private int GetNumCardsBought()
	{
		return lastBoughtCards.Length / BYTES_PER_CARD;
	}

	private void UpdateCardsListInternal(byte[] list, bool bougth)
	{
		if (list.Length > 0)
		{
			// Each 16-byte block initialises the board at the same index, with the room's prize
			// types minus those the play widget reports as already won.
			for (int i = 0, n = list.Length / BYTES_PER_CARD; i < n; i++)
			{
				byte[] data = Utils.CopyOfRange(list, i * BYTES_PER_CARD, (i + 1) * BYTES_PER_CARD);
				byte id = data[0];

				//It's possible that the last card is not being represented or the server is sending fewer bytes,
				//so we need to check if the cardboard 
				if (id >= 0 && i < CardListOrdered.Count)
				{
					CardBoardWidget cb = CardListOrdered[i];
					List<BingoWinners.Type> listPrices = GetListPrices();
					List<BingoWinners.Type> listWon = playWidget.GetPricesAlreadyWon();

					for (int j = 0; j < listWon.Count; j++)
					{
						BingoWinners.Type type = listWon[j];
						listPrices.Remove(type);
					}

					cb.Init(data, bougth, listPrices, bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE));
				}
			}
		}
	}

	/// <summary>
	/// The drum's last entry is the newly drawn ball; the first ball after the first status starts
	/// the game.
	/// </summary>
	private void OnBingoB(ISFSObject obj)
	{
		BingoBall ball = new BingoBall(obj);
		byte[] balls = ball.GetDrum();

		bool isCompetitive = obj.GetBool("cptv", false);
		this.isCompetitive = isCompetitive;

		PSLog.L(BingoLogCategories.Game, true).Invoke(PSLog.Format(BingoLogCategories.Game, "BALL: {0}", balls[balls.Length - 1]));

		if (firstStatusReceived)
		{
			if (!gameStarted)
			{
				gameStarted = true;
				isStoreTime = false;
				OnStartGame();
			}

			if (IsLoadingShown())
				CloseLoadingCardsPopup();
		}

		bingoBallsQueue.Enqueue(ball);

		// A drawn lucky ball opens the prize popup when the "r" room variables hold
		// "benefitLuckyBall".
		if (balls[balls.Length - 1] == LuckyBall)
		{
			ISFSObject rVariables = bingoGameClient.GetRoomVariables("r");
			ISFSObject luckyBall = rVariables.GetSFSObject("benefitLuckyBall");

			if (luckyBall != null)
				OpenPopup<PopupBingoLuckyBallPrize>("Bingo/Prefabs/Popups", p => p.Init(luckyBall, balls[balls.Length - 1]));

			LuckyBall = 0; //Dummy value to hide lucky ball label
		}

		//if in mobile rookie room, know if the ball drew is able to trigger a rookie action
		if (bingoGameClient.IsInRookieRoom() && balls.Length % 10 == 0)
		{
			UIAnalyticsEventBuilder mrookie = new UIAnalyticsEventBuilder();
			mrookie.SetUIAction(UIAction.SHOW);
			mrookie.SetUIType(UIType.TUTORIAL);
			mrookie.SetWidgetName("Mobile_Rookie");
			mrookie.SetUITime(UITime.NONE);
			mrookie.SetObjectDesc(balls[balls.Length - 1].ToSafeString());
			TalsavikAnalytics.Instance.RegisterUIEvent(mrookie.Build());
		}
	}

	private void ProcessBingoStatus(BingoStatus status)
	{
		lastStatus = status;
		// Both branches require the player not to be playing, so store time equals not playing: a
		// running game the player did not buy into still shows the buy widget.
		isStoreTime = (!lastStatus.IsGamePlaying && !lastStatus.IsPlayerPlaying) || (lastStatus.IsGamePlaying && !lastStatus.IsPlayerPlaying);

		ShowOrHideWidgets();

		if (!initialBingoStatusCalled && status.HasParams)
			CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.GAME_JOIN, CurrentRoomStatistics.BuildBingoGameDecisionsClientData());
		initialBingoStatusCalled = true;

		if (bingoGameClient == null)
			return;

		if (buttonExitGame != null)
			buttonExitGame.SetActive(!bingoGameClient.IsInRookieRoom());

		CloseLoadingCardsPopup();

		if (status.HasParams)
		{
			// The rookie reload happens once, when the first status with params arrives after a
			// rookie game.
			if (IsFirstGameAfterRookie() && doReset)
			{
				doReset = false;
				Scene.ReloadScene();
			}
			
			PSLog.L(BingoLogCategories.Status, true).Invoke(PSLog.Format(BingoLogCategories.Status, "Game Playing: ", status.IsGamePlaying));
			// Ball prizes are replaced before the card list update so the refresh places the
			// current gifts.
			ballPrizes.Clear();
			if (status.HasBallPrizes)
				ballPrizes.AddRange(status.GetBallPrizes());
			UpdateCardsList(status.GetPurchasedCards(), status.GetRemainingCards());

			if (bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE) == BingoGameClient.BingoGameMode.BINGO)
				UpdatePrize(BingoWinners.Type.Line);
			else
				UpdatePrize(BingoWinners.Type.Duplo);

			// Reset follows the card list request and clears the ball queue and marks left from
			// the previous game.
			ResetScene();

			buyWidget.OnBingoStatusReceived(status);

			//if we are in the middle of a game we need to instantly change to the
			//play widget and create our cards list
			if (status.IsPlayerPlaying)
			{
				//If a game has already started, there should be no reason to show the buy
				//widget. So, the timer and game id will not be shown
				OpenLoadingCardsPopup();

				// The player has cards but the game has not started, so the buy state is restored.
				if (!status.IsGamePlaying)
				{
					gameStarted = false;

					ShowBuyTutorialPopups();
					infoWidget.ClearState();
				}

				if (status.HasWinners)
				{
					var winners = status.GetWinners(bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE));
					infoWidget.UpdateWinners(winners);
					playWidget.UpdateWinners(winners, false);
					UpdateCardsWinners(winners);
					// Bingo rooms take the prize from the first winner; tombola rooms ask the play
					// widget.
					if (winners.Count > 0 && winners[0] != null)
						if (bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE) == BingoGameClient.BingoGameMode.BINGO)
							UpdatePrize(winners[0].PriceType);
						else
							UpdatePrize(playWidget.GetNextTombolaPrize());
				}
			}
			else // Room is on store-time
			{
				gameStarted = false;
				ShowBuyTutorialPopups();
				infoWidget.ClearState();
			}

			// Hot cards are dropped whenever no game is running so music goes back to the normal
			// track.
			if (!gameStarted)
			{
				HotCards.Clear();
				CheckForBackgroundMusic();
			}

			if (status.HasPrizes)
			{
				long[] prizes = status.GetPrizes();

				if (prizes.Length >= 3)
					infoWidget.UpdatePot(prizes);
			}

			int? luckyBall = status.GetLuckyBall();
			// A lucky ball in the status fills its label and locks the purchase; otherwise the
			// label is cleared and buying is unlocked unless a tutorial runs.
			if (luckyBall != null && luckyBall.HasValue)
				SetLuckyBall(luckyBall.Value);
			else
			{
				tk2dTextMesh luckyBallNumber = GetLabel("LabelLuckyBallNumber");
				if (luckyBallNumber)
					luckyBallNumber.text = string.Empty;

				if (!showTutorial)
					buyWidget.EnableLuckyBallBuyButton();
			}
		}

		//This is only used to show the player the ongoing game id if a game has already started when
		//he entered the room.
		//If a new purchase is made, the play widget will be shown with the id updated to the new game,
		//so this info should never be lost
		long gameId = status.GetLong("idGame");
		if (gameId != 0)
		{
			this.gameId = gameId;

			// The label is written only while empty, so an id already shown is kept.
			if (labelGameId != null && labelGameId.text.Equals(string.Empty))
			{
				labelGameId.Map(l => l.text = string.Format("id: {0}", gameId));
			}
		}

		firstStatusReceived = true;
	}

	/// <summary>
	/// During store time, newbies with enough coins for a card get the buy tutorial, otherwise the
	/// exit or lucky ball tutorial; other players get the gift card tutorial once.
	/// </summary>
	private void ShowOrHideWidgets()
	{
		if (isStoreTime)
		{
			HidePlayWidget();
			ShowBuyWidget();

			if (!showTutorial)
			{
				if (gameClient.Player.UserVariables.IsNewbiePlayer)
				{
					if (gameClient.Player.UserVariables.Coins >= bingoGameClient.GetRoomCardPrize())
					{
						ShowNewbieBuyCardsTutorial();
					}
					else if (!BingoUserSettings.ExitGameTutorialShown && timer.Seconds >= 25)
					{
						ShowExitGameTutorial();
					}
					else
					{
						ShowLuckyBallTutorial();
					}
				}
				else if (!BingoUserSettings.GiftCardsTutorialShown)
				{
					ShowGiftCardsTutorial();
				}
			}
		}
		else
		{
			HideBuyWidget();
			ShowPlayWidget();
		}
	}

	private void ShowNewbieBuyCardsTutorial()
	{
		tutorialUtils.OpenNewbieGamesTutorial(new string[] { "ButtonCards1", "ButtonCards2", "ButtonCards3", "ButtonCards4", "ButtonCards5", "ButtonCards6" },
			0, (GameObject[] objs) =>
			{
				buyButtons = new List<Button>();
				for (int j = 0; j < objs.Length; j++)
				{
					Button b = objs[j].GetComponent<Button>();
					if (b != null)
					{
						buyButtons.Add(b);
						// Removing before adding keeps each button hooked once if the tutorial
						// opens again.
						b.OnTouched -= OnTutorialBuyButtonTouched;
						b.OnTouched += OnTutorialBuyButtonTouched;
					}
				}
			});
	}

	/// <summary>
	/// After a tutorial buy touch, the lucky ball tutorial follows if credits cover its price,
	/// otherwise the exit tutorial when its time condition holds; all buy buttons are then
	/// unhooked.
	/// </summary>
	private void OnTutorialBuyButtonTouched(Button b)
	{
		ClosePopup<PopupBingoGenericTutorial>();
		if (gameClient.Player.UserVariables.Credits >= LuckyBallPrice)
		{
			ShowLuckyBallTutorial();
		}
		else if (!BingoUserSettings.ExitGameTutorialShown && timer.Seconds >= 60)
		{
			ShowExitGameTutorial();
		}

		for (int i = 0; i < buyButtons.Count; i++)
		{
			buyButtons[i].OnTouched -= OnTutorialBuyButtonTouched;
		}
	}

	private void ShowLuckyBallTutorial()
	{
		if (gameClient.Player.UserVariables.IsNewbiePlayer)
		{
			tutorialUtils.OpenNewbieGamesTutorial(new string[] { "ButtonLuckyBall" }, 2, (GameObject[] ball) =>
			{
				Button buttonBall = ball[0].GetComponent<Button>();
				if (buttonBall != null)
				{
					buttonBall.OnTouched -= _ => ClosePopup<PopupBingoGenericTutorial>();
					buttonBall.OnTouched += _ => ClosePopup<PopupBingoGenericTutorial>();
				}
			});

			BingoUserSettings.LuckBallTutorialShown = true;
			GameClient.SaveUserSettings();
		}
	}

	private void ShowExitGameTutorial()
	{
		// Requires the tutorial not yet shown and at least 60 timer seconds, and saves the shown
		// flag.
		if (!BingoUserSettings.ExitGameTutorialShown && timer.Seconds >= 60)
		{
			tutorialUtils.OpenNewbieGamesTutorial(new string[] { "ButtonExitGame" }, 1, null);

			BingoUserSettings.ExitGameTutorialShown = true;
			GameClient.SaveUserSettings();
		}
	}

	private void ShowGiftCardsTutorial()
	{
		if (buttonGiftCards != null)
		{
			// Shown once, and only while the gift button is active in the hierarchy.
			if (buttonGiftCards.IsActiveInHierarchy && !BingoUserSettings.GiftCardsTutorialShown)
			{
				tutorialUtils.OpenNewbieGamesTutorial(new string[] { "ButtonGiftCards" }, 3, (GameObject[] b) =>
				{
					Button buttonBall = b[0].GetComponent<Button>();
					if (buttonBall != null)
					{
						buttonBall.OnTouched += _ => ClosePopup<PopupBingoGenericTutorial>();
					}
				});

				BingoUserSettings.GiftCardsTutorialShown = true;
				GameClient.SaveUserSettings();
			}
		}
	}

	#region ServerEvents
	private void OnBingoMsg(ISFSObject obj)
	{
	}

	private void OnBingoWinners(ISFSObject obj)
	{
	}

	private void OnStoreNumGiftCards(ISFSObject obj)
	{
		// A missing "gc" value sets the gifted count to 0.
		buyWidget.UpdateGiftedNumberCards(obj.GetInt("gc", 0), 0);
	}

	private void OnUtilsPlayExtraBall(ISFSObject obj)
	{
	}

	private void OnUtilsExitsExtraBall(ISFSObject obj)
	{
		ExtraBallInfo = new ExtraBall(obj);
	}

	/// <summary>
	/// The lucky ball popup needs a true "result" and at least one bought card; a "type" of 0 maps
	/// to currency 0 and any other value to 1. Without cards an error popup opens, and a false
	/// result with cards does nothing.
	/// </summary>
	private void OnUtilsExistsLuckyBall(ISFSObject obj)
	{
		bool result = obj.GetBool("result", false);

		if (result && NumBoughtCards > 0)
		{
			int price = obj.GetInt("price", 0);
			LuckyBallPrice = price;
			int currency = obj.GetInt("type", 0);
			bool isFree = obj.GetBool("free", false);
			OpenPopup<PopupBingoLuckyBall>("Bingo/Prefabs/Popups", p => p.Init(price, (CurrencyType)(currency == 0 ? 0 : 1), isFree));
		}
		else if (NumBoughtCards <= 0)
			OpenPopup<PopupError>(p =>
			{
				p.SetText("You need to purchase at least 1 card");
				p.SetFeedback(PopupError.FeedbackType.Neutral);
			});
	}

	private void OnUtilsPlayLuckyBall(ISFSObject obj)
	{
		// Only a completed play sets the lucky ball, defaulting to -1 when the key is missing.
		if (obj.GetBool("complete", false))
		{
			int luckyBall = obj.GetInt("luckyBall", -1);
			SetLuckyBall(luckyBall);
		}
	}

	private void OnStoreBuy(ISFSObject obj)
	{
		PSLog.L(BingoLogCategories.Buy, true).Invoke(PSLog.Format(BingoLogCategories.Buy, "OnStoreBuy: ", (Func<object[]>)(() => new object[] { obj.GetDump() })));

		// Only replies carrying a request id, auto buy data or "c" are handled.
		if (obj.ContainsKey("__[[REQUEST_ID]]__") || obj.ContainsKey("autoBuyData") || obj.ContainsKey("c"))
		{
			int autoBuyGames = 0;
			int autoBuyCards = 0;

			ISFSObject autoBuyData = obj.GetObject("autoBuyData");
			// Auto buy is enabled exactly when autoBuyData exists; otherwise games and cards stay
			// 0.
			buyWidget.EnableAutoBuy(autoBuyData != null);

			if (autoBuyData != null)
			{
				autoBuyGames = autoBuyData.GetInt("games", 0);
				autoBuyCards = autoBuyData.GetInt("cards", 0);
			}
			buyWidget.UpdateAutoBuy(autoBuyCards, autoBuyGames);

			BingoPurchaseInfo purchaseInfo = new BingoPurchaseInfo(obj);

			if (purchaseInfo.HasPurchased)
			{
				buyWidget.UpdateCardsBought(purchaseInfo.GetPurchasedCardsIds(), purchaseInfo.GetRemainingCardsIds());

				//if in mobile rookie, know if the user has bought cards in his tutorial
				if (bingoGameClient.IsInRookieRoom())
				{
					UIAnalyticsEventBuilder mrookie = new UIAnalyticsEventBuilder();
					mrookie.SetUIAction(UIAction.SHOW);
					mrookie.SetUIType(UIType.TUTORIAL);
					mrookie.SetUITime(UITime.NONE);
					mrookie.SetWidgetName("Mobile_Rookie");
					mrookie.SetObjectDesc("Bought {0} cards".Fmt(purchaseInfo.GetPurchasedCardsIds().Length));
					TalsavikAnalytics.Instance.RegisterUIEvent(mrookie.Build());
				}
			}
			else
			{
				buyWidget.CancelLastBuy();
				// A failed buy is rolled back; without HasOnZero the coin packs are requested,
				// with it the loading popup closes.
				if (purchaseInfo.HasOnZero)
					CloseLoadingCardsPopup();
				else
					bingoGameClient.RequestCurrencyPacks(CurrencyType.Coins);
			}

			if (purchaseInfo.HasRemainingGifts)
				buyWidget.UpdateGiftedNumberCards(purchaseInfo.GetRemainingGifts(), purchaseInfo.FreeCardsAmount);

			// The card list is refreshed after a purchase, or when HasOnZero is set.
			if (purchaseInfo.HasPurchased || purchaseInfo.HasOnZero)
			{
				UpdateCardsList(purchaseInfo.GetPurchasedCards(), purchaseInfo.GetRemainingCards());
			}
		}
	}
	#endregion

	/// <summary>
	/// Downloads the background for the selected mode and knocks preLoadGate when the download
	/// callback runs, whatever its result, which applies the background; returns true.
	/// </summary>
	bool OnHandleGameTheme(ref Jobs.MultiGate gate)
	{
		Singleton<ThemeManager, SingletonNoFeatures>.Instance.SetGate(1);
		List<GameMode> gameModes = GameClient.Instance.GameModes;
		preLoadGate = new Jobs.MultiGate(1, UpdateGameBackground);
		DownloadController downloadController = GameController.GetInstance().DownloadController;
		downloadController.DownloadImage(GetBackgroundPath(bingoGameClient.SelectedBingoMode), DownloadController.CacheType.Version, null, (bool success, Texture2D texture) =>
		{
			preLoadGate.Knock();
		});
		return true;
	}

	public static string GetBackgroundPath(BingoGameClient.BingoGameMode mode)
	{
		return Singleton<ThemeManager, SingletonNoFeatures>.Instance.GetBackgroundPath(GetBackgroundSceneName(mode));
	}

	/// <summary>
	/// BINGO gives "game/bingo" via ToLowerInvariant, and NONE gives "game".
	/// </summary>
	public static string GetBackgroundSceneName(BingoGameClient.BingoGameMode mode = BingoGameClient.BingoGameMode.NONE)
	{
		if (mode != BingoGameClient.BingoGameMode.NONE)
		{
			return string.Format("game/{0}", mode.ToString().ToLowerInvariant());
		}
		return "game";
	}

	void UpdateGameBackground()
	{
		// Both borders take the last game mode's color before the remote background is applied.
		SpriteBorderLeft.color = bingoGameClient.LastGameMode.ModeColor;
		SpriteBorderRight.color = bingoGameClient.LastGameMode.ModeColor;
		Singleton<ThemeManager, SingletonNoFeatures>.Instance.ApplyRemoteBackgroundTo(BackgroundImage.gameObject, GetBackgroundSceneName(bingoGameClient.SelectedBingoMode));
	}

	public override void OnReceivedMinilobby(List<Hashtable> rooms)
	{
		// Only the first room matching this scene's name is checked, and it can only make the
		// minilobby visible.
		foreach (Hashtable h in rooms)
		{
			String name = h.GetString("name", string.Empty);
			if (name.Equals(RoomName))
			{
				bool isVisible = h.GetBool("isMinilobbyVisible");
				if (isVisible)
				{
					minilobby.Map(m => m.SetActive(true));
				}
				break;
			}
		}
	}

	protected override void OpenPopupExitGame()
	{
		//each game will implement it's own if necessary...
		//No exit game popup here
	}

	protected override void UnsubscribeFromEvents()
	{
		base.UnsubscribeFromEvents();
		// The room's server event names are dropped one by one after the base cleanup.
		UnsubscribeToServerEvent("b");
		UnsubscribeToServerEvent("bingo.msg");
		UnsubscribeToServerEvent("bingo.status");
		UnsubscribeToServerEvent("bingo.winners");
		UnsubscribeToServerEvent("utils.existExtraBall");
		UnsubscribeToServerEvent("utils.playExtraBall");
		UnsubscribeToServerEvent("utils.existLuckyBall");
		UnsubscribeToServerEvent("utils.playLuckyBall");
		UnsubscribeToServerEvent("store.buy");
		UnsubscribeToServerEvent("store.numberOfGiftedCards");
		UnsubscribeToServerEvent("utils.votingEndedNominated");
		UnsubscribeToServerEvent("store.amountOfFreeCardsToGift");
	}
}
