/*
 * Collects chat messages from several sources and renders them as pooled message boxes: server
 * lobby-chat events, tweets from configured accounts, a rate-limited pending queue and periodic
 * localized announcements. Each incoming message passes IsChatMessageValid in AddNewMessage and is
 * appended to cachedMessages under a lock. OnUpdate then drains cachedMessages whenever no roll
 * animation is in progress. For each entry it calls UpdateMessageList, which adds a box to the
 * scrolling full-chat holder and, for the newest entry, a short-lived notification box. Roll
 * toggles are deferred through requestedRoll and applied in OnUpdate only once every cached
 * message has been displayed. InitializePositions must run before any box can appear, because
 * SpawnMessage returns null while MenuMetro is unset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using TaldaRio;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.UI.Events;
using TaldaRio.Model.Twitter;
using Sfs2X.Entities.Data;
using TaldaRio.Model.Friend;
using GameObject = UnityEngine.GameObject;
using Settings = TaldaRio.Settings;

/// <summary>
/// Widget that owns both chat views: a collapsed view showing one notification box at a time, and
/// an unrolled full-chat view with a dimmed backdrop, an input field and a scrollable history.
/// </summary>
public class WidgetChat : TaldaRio.Widget
{
    /// <summary>
    /// Sorting layer given to the whole widget and to newly spawned boxes while the full chat is
    /// open; ROLLED_SORTING_LAYER is used while it is collapsed.
    /// </summary>
    public const string UNROLLED_SORTING_LAYER = "Top";
    public const string ROLLED_SORTING_LAYER = "UI";

    /// <summary>
    /// Selects which labels SpawnMessage shows for a message and which background color the box
    /// gets when no BackgroundColor is set.
    /// </summary>
    public enum ChatMessageType
    {
        UserMessage = 0,
        SystemMessage = 1,
        TwitterStatus = 2
    }

    /// <summary>
    /// Fractions of the screen width that bound a tweet image's width in SpawnMessage; on a
    /// 1000-wide screen the image width is kept between 100 and 400.
    /// </summary>
    public const float TWITTER_MIN_IMAGE_SIZE = 0.1f;
    public const float TWITTER_MAX_IMAGE_SIZE = 0.4f;

    /// <summary>
    /// When set, OnAwake instantiates this prefab under the widget and looks up every chat child
    /// inside it; otherwise the children are looked up directly under this object.
    /// </summary>
    public GameObject chatPrefab;
    private GameObject chatInstance;
    private Transform chatRoot;
    private MenuMetroButton MenuMetro;
    private GameObject minislotsButton;
    private Transform avatar;

    public delegate void OnMessagesUpdatedDelegate(WidgetChat chat);

    /// <summary>
    /// Invoked after each roll toggle and after each newest (animated) message, so listeners can
    /// refresh unread counts.
    /// </summary>
    public OnMessagesUpdatedDelegate OnMessagesUpdated;

    /// <summary>
    /// Value type, so each assignment or list access works on a copy; SpawnMessage and its lambdas
    /// capture a copy of the message they display.
    /// </summary>
    public struct LoggedChatMessage
    {
        public string Message;
        public string SenderName;
        public long SenderID;
        public string Locale;
        public bool IsLobbyMessage;
        public TaldaRio.ProjectSettings.DeviceType Device;
        public ChatMessageType Type;
        public Color TextColor;
        /// <summary>
        /// When null, SpawnMessage picks the box color from Type and from whether the sender is the
        /// local player.
        /// </summary>
        public Color? BackgroundColor;
        public string URL;
        /// <summary>
        /// Carries the TwitterStatus for TwitterStatus messages; SpawnMessage casts it back to read
        /// the user avatar and the attached media.
        /// </summary>
        public object ExtraData;
        /// <summary>
        /// Set to true to stop the message from raising UnreadMessages and to disable input on its
        /// avatar button.
        /// </summary>
        public bool HideFlagNotification;

        /// <summary>
        /// Omits colors, device, URL and extra data; used only for readable logging.
        /// </summary>
        public override string ToString()
        {
            return string.Format ("Message:{0}, SenderName:{1}, SenderID: {2}, Locale:{3}, IsLobbyMessage:{4}, Type:{5}", Message, SenderName, this.SenderID, Locale, IsLobbyMessage, Type);
        }
    }

    /// <summary>
    /// Counts animated messages that arrive while the chat is collapsed, unless they are flagged
    /// HideFlagNotification; reset to zero when the chat is unrolled.
    /// </summary>
    public int UnreadMessages { get; private set; }
    public bool IsChatUnrolled { get; private set; }

    /// <summary>
    /// The single notification box shown over the collapsed chat; it is replaced when a newer
    /// message arrives and set to null when its lifetime delay ends.
    /// </summary>
    public GameObject CurrentMessageBox { get; private set; }
    /// <summary>
    /// Fixed-capacity history, of queuedMessagesSize entries, holding the messages that were
    /// spawned successfully in UpdateMessageList.
    /// </summary>
    public FixedSizedQueue<LoggedChatMessage> queuedMessages { get; private set; }
    /// <summary>
    /// Static and shared by every instance; filled once in HandleAutoMessages and paired by index
    /// with periodicUrls.
    /// </summary>
    public static List<string> periodicMessages = new List<string>();
    public static List<string> periodicUrls = new List<string>();

    /// <summary>
    /// -1 means the periodic settings have not been read yet; HandleAutoMessages replaces it with
    /// the configured interval on its first pass.
    /// </summary>
    private int periodicMessageInterval = -1;
    private bool periodicMessagesEnabled = true;

    /// <summary>
    /// Static, so the periodic rotation continues where it left off when a new chat widget is
    /// created.
    /// </summary>
    private static float nextMessageTime = -1;
    private static int currentMessageIndex = -1;

    /// <summary>
    /// Reads the saved chat locale preference, falls back to the current UI locale, and maps the
    /// result through LocaleCodeChat; the value is passed to every OnCheckValidMessage validator.
    /// </summary>
    public string ChatLocale
    {
        get { return LocaleCodes.LocaleCodeChat (PlayerPrefs.GetString ("game.chat.locale", Locales.Instance.LocaleCode)); }
    }

    /// <summary>
    /// Set in OnStart; a lobby message is accepted outside the lobby scene only when this flag is
    /// true.
    /// </summary>
    private bool registerLobbyChat;
    public bool HideMiniChat;
    /// <summary>
    /// Chooses how an avatar tap opens a profile: a game-client request when false, the scene's
    /// OpenPlayerProfile when true.
    /// </summary>
    public bool UseProfileApiRest = false;
    /// <summary>
    /// Added to Node.openWidgetContainers while the full chat is open and removed when it
    /// collapses.
    /// </summary>
    private TaldaRio.WidgetContainer container;

    private Button chatUnrollButton;
    private GameObject chatButtonPlaceholder;
    private GameObject dimBackdrop;
    private GameObject fullChatHolder;
    private GameObject messageTemplate;
    /// <summary>
    /// Pool that clones messageTemplate for every message box; boxes go back to it when they are
    /// trimmed, replaced or slid out.
    /// </summary>
    private GameObjectPool.Pool pool;
    private Transform boxTemplate;
    /// <summary>
    /// Background colors for server and system messages, for other players' messages and for the
    /// local player's messages, as chosen in SpawnMessage.
    /// </summary>
    private Color serverBoxColor = new Color (0.95686275f, 0.95686275f, 0.95686275f, 255.0f);
    private Color otherBoxColor = new Color (0.6509804f, 0.9019608f, 1.0f, 255.0f);
    private Color ownBoxColor = new Color (0.68235296f, 0.9254902f, 0.6627451f, 255.0f);
    public Color DimColor = new Color (0.9529412f, 0.9529412f, 0.9529412f, 0.7764706f);
    private TextField chatInputField;
    private Transform chatInputFieldBG;

    private ScrollZone chatScrollZone;

    /// <summary>
    /// Inbound messages in arrival order; entries at index lastMessageDone and beyond have not been
    /// displayed yet.
    /// </summary>
    private List<LoggedChatMessage> cachedMessages = new List<LoggedChatMessage> ();
    /// <summary>
    /// Messages released one at a time by HandleAutoMessages, at most one every pendingMessageRate
    /// seconds.
    /// </summary>
    private Queue<LoggedChatMessage> pendingMessages = new Queue<LoggedChatMessage> ();
    /// <summary>
    /// Seconds between releases from pendingMessages; a negative value keeps queued messages from
    /// being released.
    /// </summary>
    private float pendingMessageRate = -1;
    private float nextQueuedMessageTime = -1;
    /// <summary>
    /// Cap on cachedMessages; going past it in UpdateMessageList trims the oldest cached entry and
    /// the oldest full-chat box.
    /// </summary>
    public int maxNumberCachedMessages = 20;
    private int queuedMessagesSize = 50;

    /// <summary>
    /// X positions cached in InitializeObjectPositions: avatarLeftPos is used for the local
    /// player's messages and avatarRightPos for everyone else's.
    /// </summary>
    private float avatarLeftPos;
    private float avatarRightPos;
    /// <summary>
    /// Resting local Y or X positions of the notification box, the input field and the full-chat
    /// holder; the roll animations slide out from these positions and back to them.
    /// </summary>
    private float currentMessageBoxOutPosition;
    private float chatInputOutPosition;
    private float fullChatOutPosition;
    /// <summary>
    /// Duration, in seconds, of each roll and slide animation, and also the length of the lockout
    /// window checked by IsUpdatingUI.
    /// </summary>
    private float rollTime = 0.35f;
    private bool hasPositioned;

    /// <summary>
    /// Roll button sorting order captured after positioning, restored by
    /// ResetRollButtonSortingOrder.
    /// </summary>
    private int rollButtonRolledSortingOrder;
    private int chatLabelRolledSortingOrder;

    /// <summary>
    /// Every delegate in this multicast list must return true for a message to be accepted; see
    /// IsChatMessageValid.
    /// </summary>
    public OnCheckValidMessageDelegate OnCheckValidMessage;

    public delegate bool OnCheckValidMessageDelegate (LoggedChatMessage msg, string chatLocale);
    /// <summary>
    /// Index of the next cachedMessages entry to display; OnUpdate advances it, and trimming in
    /// UpdateMessageList moves it back by one.
    /// </summary>
    private int lastMessageDone = 0;
    /// <summary>
    /// Set by RequestToggleFullChat and consumed in OnUpdate, so a toggle never starts in the
    /// middle of an animation or while messages are still being drained.
    /// </summary>
    private bool requestedRoll = false;
    /// <summary>
    /// Real time of the last toggle or spawned message; IsUpdatingUI compares it against rollTime.
    /// </summary>
    private float lastUITransitionTime;

    /// <summary>
    /// Lowercased screen names of accepted tweet authors; an empty list means no tweet is shown.
    /// </summary>
    private List<string> validTwitterAccounts = new List<string> ();

    /// <summary>
    /// Builds the widget's runtime structure. It instantiates the prefab, wires the roll button,
    /// input field and scroll zone, creates the full-chat holder and the message pool, and disables
    /// the widget when no ChatBoxTemplate child exists.
    /// </summary>
    protected override void OnAwake ()
    {
        base.OnAwake ();
        // Registers this widget for the framework update loop, which drives OnUpdate.
        GameController.RegisterUpdateCallback (this, false, false);
        if (chatInstance == null && chatPrefab != null) {
            chatInstance = Instantiate (chatPrefab) as GameObject;
            chatInstance.transform.parent = transform;
            chatInstance.transform.localPosition = Vector3.zero;
            chatRoot = chatInstance.transform;
        } else {
            chatRoot = transform;
        }
        container = gameObject.AddComponent<ChatWidgetContainer> ();

		PropagateTouch = true;
        IsChatUnrolled = false;
        boxTemplate = chatRoot.Find ("ChatBoxTemplate");
        if (boxTemplate != null) {
            messageTemplate = boxTemplate.gameObject;
            messageTemplate.GetOrAddComponent<WidgetChatMessage> ();
            // Message boxes are cloned from the template; the pool starts with 10 and grows
            // automatically as more are requested.
            pool = GameObjectPool.Instance.InitPool (messageTemplate, new GameObjectPool.PoolConfig (10, -1, GameObjectPool.PoolBehaviorType.AutoGrow));
            // Y position where the notification box rests; rolled boxes start 200 units below it
            // and slide up to it.
            currentMessageBoxOutPosition = messageTemplate.transform.localPosition.y;
            chatUnrollButton = GetChildButton ("ChatRollButton");
            // The button only requests a toggle; OnUpdate performs it once no animation is in
            // progress and the message backlog is drained.
            chatUnrollButton.OnTouched += delegate(Button _but) {
                RequestToggleFullChat ();
            };
            chatUnrollButton.transform.localRotation = Quaternion.Euler (0, 0, 0);
            chatInputField = GetChildWidget<TextField> ("ChatInputField");
            chatInputField.OnDoneDelegate += OnEnteredChatMessage;
            chatInputField.gameObject.SetActive (false);
            chatInputFieldBG = chatRoot.Find ("ChatInputBackground");
            chatInputFieldBG.gameObject.SetActive (false);
            chatScrollZone = GetChildWidget<ScrollZone> ("ChatScrollZone");
            // Places the scroll zone at the template's world position, so the holder's local
            // origin matches where new boxes are spawned.
            chatScrollZone.transform.position = messageTemplate.transform.position;
            chatScrollZone.OnScrolled += OnScrollChat;
            chatScrollZone.ShouldLimitScroll = true;
            // Scrolling starts locked at zero; UpdateMessageList lowers ScrollLimitsY.x as boxes
            // pile up above the holder's origin.
            chatScrollZone.ScrollLimitsX = Vector2.zero;
            chatScrollZone.ScrollLimitsY = Vector2.zero;
            chatScrollZone.PropagateTouch = true;
			
            if (!fullChatHolder) {
                // Parent of every full-chat box; OnScrollChat moves it vertically and the roll
                // animations slide it sideways.
                fullChatHolder = new GameObject ("ChatFullHolder");
                fullChatHolder.transform.parent = chatScrollZone.transform;
                fullChatHolder.transform.localPosition = Vector3.zero;
                fullChatHolder.AddComponent<TaldaRio.Node> ();
                fullChatHolder.SetActive (false);
                // Captures the holder's resting X, which is 0 here since it was just placed at the
                // local origin.
                fullChatOutPosition = fullChatHolder.transform.localPosition.x;
            }
            if (cachedMessages != null) {
                cachedMessages = new List<LoggedChatMessage> ();
            }
            // Starts with an empty history, so lastMessageDone begins at 0.
            ClearCachedMessages ();
            lastMessageDone = cachedMessages.Count;
            if (HideMiniChat) {
                chatUnrollButton.gameObject.SetActive (false);
            }
			
            enabled = boxTemplate != null;
        } else {
            // Without a template, messageTemplate stays null, which makes AddNewMessage,
            // QueueNewMessage and both receivers drop every message.
            enabled = false;
        }
        // Created on both paths, so queuedMessages is never null after OnAwake.
        queuedMessages = new FixedSizedQueue<LoggedChatMessage> (queuedMessagesSize);
        Button reportBtn = GetChildButton ("ReportButton");
        if (reportBtn) {
            reportBtn.OnTouched = delegate(Button _) {
                OpenPopup<PopupRules> (delegate(PopupRules p) { p.Init (); }, null);
            };
        }
        // Release interval for pendingMessages, read once from the server chat configuration.
        pendingMessageRate = Settings.DefaultGameServerSettings.Configuration.Chat.QueueRate;
    }

    protected override void OnStart ()
    {
        var bs = ProjectSettings.GetInstance ();
        // True only when the project enables lobby chat and the current scene is the lobby.
        registerLobbyChat = bs.GameSettings.HasLobbyChat && Node.CurrentScene.IsLobby;
        base.OnStart ();
    }

    /// <summary>
    /// Public entry point that lays out the chat against the scene's menu button and roll-button
    /// placeholder; until it runs, SpawnMessage refuses to spawn because MenuMetro is null.
    /// </summary>
    public void InitializePositions()
    {
        var bs = ProjectSettings.GetInstance ();
        // In a lobby without lobby chat, the whole widget is deactivated instead of positioned.
        if (Node.CurrentScene.IsLobby && !bs.GameSettings.HasLobbyChat) {
            gameObject.SetActive (false);
        } else if (boxTemplate != null) {
            InitializePositionsWithBoxTemplate ();
        }
        // Repositions the roll button beside the minislots widget; it does nothing unless
        // CacheElementsForPositioning has already cached the placeholder.
        UpdateIngameMinislotsButton ();

    }

	/// <summary>
	/// Order matters: references are cached first, then the roll button is moved, and only then are
	/// widths derived from the roll button's final position.
	/// </summary>
	private void InitializePositionsWithBoxTemplate()
	{
        ClearCachedMessages ();
        CacheElementsForPositioning();
        UpdateIngameMinislotsButton();
        InitializeObjectPositions();
	}

    private void ClearCachedMessages()
    {
        cachedMessages.Clear (); // No history.
        // Resetting the index together with the list keeps OnUpdate from reading past the end of
        // the emptied list.
        lastMessageDone = 0;
    }

    private void CacheElementsForPositioning()
    {
        // Prefers the scene's menu button and otherwise finds the MetroButton object, adding the
        // component if it is missing.
        MenuMetro = Node.CurrentScene.MenuMetroButton != null ? Node.CurrentScene.MenuMetroButton : GetGameObject ("MetroButton").GetOrAddComponent<MenuMetroButton> ();
        minislotsButton = GetChildGameObject("IngameMinislotsWidget");
        avatar = messageTemplate.transform.Find ("ChatMessageAvatar");
        chatButtonPlaceholder = GetGameObject("ChatRollButtonPlaceholder");
    }

    private void UpdateIngameMinislotsButton()
    {
        if (chatButtonPlaceholder) {
            Vector3 newPosition = chatButtonPlaceholder.transform.position;
            if (minislotsButton && IsMinislotsButtonAllowed()) {
                minislotsButton.GetComponent<IngameMinislotsWidget>().Show();
                Bounds bounds = minislotsButton.GetMaxBounds ();
                // Moves the roll button left by the minislots width plus half its own width; with
                // a bounds width of 120 and an extent of 30 it ends up 150 units left of the
                // placeholder.
                newPosition += Vector3.left * (bounds.size.x + (chatUnrollButton.GetComponent<Renderer> ().bounds.extents.x));
            }
            chatUnrollButton.transform.position = newPosition;
        }
    }

    private void InitializeObjectPositions()
    {
        // Places the template avatar just right of the menu button (button width plus half the
        // avatar width) and raises it by a third of the button's height.
        avatar.position = MenuMetro.transform.position + Vector3.right * (MenuMetro.gameObject.GetComponent<Renderer> ().bounds.size.x + avatar.GetComponent<Renderer> ().bounds.extents.x) + Vector3.up * (MenuMetro.gameObject.GetComponent<Renderer> ().bounds.size.y * 0.33f);
        tk2dSlicedSprite boxBackground = messageTemplate.GetOrAddComponent<TaldaRio.Node> ().GetChildWidget<tk2dSlicedSprite> ("ChatMessageBackground");
        // The box background spans from the avatar's right edge to the roll button's left edge,
        // minus a 15-unit gap, with a fixed height of 80.
        boxBackground.dimensions = new Vector2 (chatUnrollButton.GetComponent<Renderer> ().bounds.min.x - avatar.GetComponent<Renderer> ().bounds.max.x - 15, 80.0f);
        // X of an avatar on the left side, used for the local player's messages.
        avatarLeftPos = MenuMetro.transform.position.x + MenuMetro.gameObject.GetComponent<Renderer> ().bounds.size.x + avatar.GetComponent<Renderer> ().bounds.extents.x;
        // X of an avatar on the right side, just left of the roll button, used for other players'
        // messages.
        avatarRightPos = chatUnrollButton.transform.position.x - chatUnrollButton.GetComponent<Renderer> ().bounds.extents.x - avatar.GetComponent<Renderer> ().bounds.extents.x;
        chatInputField.transform.position = Vector3.right * avatar.GetComponent<Renderer> ().bounds.min.x + Vector3.up * avatar.GetComponent<Renderer> ().bounds.center.y;
        // The input field fills the space between the menu button and the roll button, less 50
        // units; its height is kept.
        chatInputField.GetComponent<tk2dSlicedSprite> ().dimensions = new Vector2 (chatUnrollButton.GetComponent<Renderer> ().bounds.min.x - MenuMetro.transform.GetComponent<Renderer> ().bounds.max.x - 50, chatInputField.GetComponent<tk2dSlicedSprite> ().dimensions.y);
        // Resting X of the input field, from which ToggleFullChat slides it in and out.
        chatInputOutPosition = chatInputField.transform.localPosition.x;
        {
            tk2dTextMesh messageLabel = messageTemplate.GetComponent<TaldaRio.Node> ().GetChildLabel ("ChatMessageLabel");
            // Text wraps 50 units inside the box background so it stays within the bubble.
            messageLabel.wordWrapWidth = (int)(boxBackground.dimensions.x - 50);
            // The template itself is hidden; only pooled clones are shown.
            messageTemplate.SetActive (false);
            // The backdrop creation and the sorting-order bump run once, so calling
            // InitializePositions again does not add another backdrop or stack more offsets.
            if (!hasPositioned) {
                AddDim ();

                //Decal chat
                gameObject.IncSortingOrderRecursively (Node.CurrentScene.ChatBaseSortlingLayer + 1);

                gameObject.SetSortingLayerRecursively (ROLLED_SORTING_LAYER);
            }
            if (chatUnrollButton != null) {
                // Remembers the roll button's order after the bump, for
                // ResetRollButtonSortingOrder.
                rollButtonRolledSortingOrder = chatUnrollButton.GetSortingOrder ();
            }
            hasPositioned = true;
        }
    }

    /// <summary>
    /// True only in a game scene that is a BaseGameScene and reports HasMinislotsButton; false
    /// whenever the scene is missing or is not a game scene.
    /// </summary>
    private bool IsMinislotsButtonAllowed()
    {
        if (Node.CurrentScene == null) {
            return false;
        } else if (!Node.CurrentScene.IsGame) {
            return false;        
        }
        BaseGameScene gameScene = Node.CurrentScene as BaseGameScene;
        if (gameScene == null) {
            return false;
        }
        return gameScene.HasMinislotsButton;
    }

	/// <summary>
	/// Subscribes to lobby chat messages on every call; tweet statuses are subscribed to only when
	/// Twitter is enabled in the server chat configuration and at least one account is listed.
	/// </summary>
	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerExtension("lobby.message", this.OnReceivedChatMessage);
		
		var twitterSettings = Settings.DefaultGameServerSettings.Configuration.Chat.Twitter;
		if (twitterSettings.Enabled)
		{
		    string[] accounts = twitterSettings.Accounts;
		    if (accounts != null && accounts.Length > 0)
		    {
		        // Stored lowercase so OnReceivedTwitterStatus can match screen names regardless of
		        // case.
		        validTwitterAccounts = accounts.To<string, string>().ToLower();
		        SubscribeToServerExtension("twitter.status", this.OnReceivedTwitterStatus);
		    }
		}
	}

    /// <summary>
    /// Claims every point, so touches anywhere reach this widget; PropagateTouch lets them continue
    /// to the widgets below.
    /// </summary>
    public override bool ContainsPoint(Vector2 point)
    {
    	return true;
    }

    /// <summary>
    /// Each frame outside the rollTime lockout, it first displays all undisplayed cached messages;
    /// only when none are left does it perform a requested toggle. Automatic messages are handled
    /// after that.
    /// </summary>
    protected override void OnUpdate ()
    {
        base.OnUpdate ();

        if (!IsUpdatingUI () && messageTemplate != null) {

            lock (cachedMessages) {
                if (lastMessageDone < cachedMessages.Count &&
                    cachedMessages.Count > 0) {
                    while (lastMessageDone < cachedMessages.Count && cachedMessages.Count > 0) {
                        // Only the last entry of the backlog is animated as a notification; older
                        // entries are added to the full chat without one.
                        UpdateMessageList (lastMessageDone == cachedMessages.Count - 1);
                        lastMessageDone++;
                    }
                } else if ( requestedRoll ) {
                    requestedRoll = false;
                    ToggleFullChat ();
                }
            }
            // Pending and periodic messages are also held back during the lockout, because this
            // call sits inside the same check.
            HandleAutoMessages ();
        }
    }

    /// <summary>
    /// Builds a screen-sized dim backdrop from a single pixel texture of DimColor; it starts fully
    /// transparent, and ToggleFullChat fades it in and out.
    /// </summary>
    private void AddDim ()
    {
        var tex = new Texture2D (1, 1);
        tex.SetPixel (0, 0, DimColor);
        tex.Apply ();
        dimBackdrop = new GameObject ();
        dimBackdrop.name = "DIM";
        SpriteRenderer sr = dimBackdrop.AddComponent<SpriteRenderer> ();
        Rect rect = new Rect (0, 0, tex.width, tex.height);
        // One pixel per unit, so the later scale by the camera's screen extents makes the sprite
        // exactly cover the screen.
        Sprite newSprite = Sprite.Create (tex, rect, new Vector2 (0.5f, 0.5f), 1);
        sr.sortingLayerName = chatInputField.GetComponent<Renderer> ().sortingLayerName;
        sr.sortingOrder = 0;
        sr.material.mainTexture = tex;
        sr.sprite = newSprite;
        var color = sr.color;
        color.a = 0;
        sr.color = color;

        dimBackdrop.transform.parent = transform;
        // Placed at z -1 in world space, centered at the origin.
        Vector3 newPos = new Vector3 (0, 0, -1);
        dimBackdrop.transform.position = newPos;

        var cam = ScreenUtils.GetGameCamera ().GetComponent<tk2dCamera> ();
        dimBackdrop.transform.localScale = new Vector3 (cam.ScreenExtents.width, cam.ScreenExtents.height, 1);
        dimBackdrop.AddComponent<TaldaRio.Node> ();
    }

    /// <summary>
    /// With rollTime 0.35 and a transition at real time 10.0, this stays true until 10.35, blocking
    /// message display and toggles for that window.
    /// </summary>
    private bool IsUpdatingUI ()
    {
        return Time.realtimeSinceStartup - lastUITransitionTime < rollTime;
    }

    /// <summary>
    /// Deferred toggle; see the requestedRoll field.
    /// </summary>
    public void RequestToggleFullChat ()
    {
        requestedRoll = true;
    }

    public void SetRollButtonSortingOrder(int soringOrder)
    {
        if (chatUnrollButton != null) {
            // Lets other code raise or lower the roll button's draw order temporarily.
            chatUnrollButton.gameObject.SetSortingOrder (soringOrder);
        }
    }

    public void ResetRollButtonSortingOrder()
    {
        if (chatUnrollButton != null) {
            chatUnrollButton.gameObject.SetSortingOrder (rollButtonRolledSortingOrder);
        }
    }

    /// <summary>
    /// Switches between the collapsed and unrolled states. Both directions rotate the roll button,
    /// move the notification box, fade the backdrop, slide the input field and the full-chat holder
    /// by 2000 units, and then update the sorting layer, notifications and the mini game.
    /// </summary>
    void ToggleFullChat ()
    {
        // Starts the rollTime lockout so OnUpdate shows no messages and takes no new toggle while
        // the animations run.
        lastUITransitionTime = Time.realtimeSinceStartup;
        if (IsChatUnrolled) {
            // Collapsing: the idle notification box reappears 200 units below its rest position
            // and slides up to it.
            IsChatUnrolled = false;
            chatUnrollButton.RunAction (TaldaRio.NodeActionRotateTo.Create (rollTime, 0));
            // A box with actions still running is left alone, so its own animation is not
            // overridden.
            if (CurrentMessageBox && !CurrentMessageBox.GetComponent<TaldaRio.Node> ().HasRunningActions ()) {
                CurrentMessageBox.gameObject.SetActive (true);
                CurrentMessageBox.transform.localPosition = new Vector3 (CurrentMessageBox.transform.localPosition.x, currentMessageBoxOutPosition - 200, CurrentMessageBox.transform.localPosition.z);
                var newRolledMessageBox = CurrentMessageBox.GetComponent<TaldaRio.Node>();
				newRolledMessageBox.RunAction (NodeActionSequence.Create (
					NodeActionMoveTo.Create (rollTime, newRolledMessageBox.transform.localPosition + 200 * Vector3.up),
					NodeActionDelay.Create (Settings.DefaultGameServerSettings.Configuration.Chat.LastLifetime).OnFinish ((a) => {
						// The box slides out after LastLifetime seconds only if no newer message
						// has replaced it in the meantime.
						if (CurrentMessageBox == newRolledMessageBox.gameObject) {
							CurrentMessageBox = null;
							newRolledMessageBox.GetComponent<TaldaRio.Node> ().RunAction (NodeActionSequence.Create (
								NodeActionMoveTo.Create (rollTime, (Vector2)newRolledMessageBox.transform.localPosition + 2000 * Vector2.right),
								NodeActionInvoke.Create (() => {
									pool.Return (newRolledMessageBox.gameObject);
								})
							));
						}
					})
				));
            }

            // The chat stops counting as an open widget container once it is collapsed.
            Node.openWidgetContainers.Remove (container);
            dimBackdrop.GetComponent<TaldaRio.Node> ().RunAction (NodeActionFadeOut.Create (rollTime * .2f));
            if (chatInputField) {
                chatInputField.gameObject.SetActive (true);
                chatInputField.transform.localPosition = new Vector3 (chatInputOutPosition, chatInputField.transform.localPosition.y, chatInputField.transform.localPosition.z);
                // The field slides 2000 units to the right, is then hidden with its background,
                // and is moved back by 2000, so the next unroll starts from the resting position.
                chatInputField.GetComponent<TaldaRio.Node> ().RunAction (NodeActionSequence.Create (
					NodeActionMoveTo.Create (rollTime, chatInputField.transform.localPosition + 2000 * Vector3.right), 
					NodeActionInvoke.Create (() => { 
						chatInputField.gameObject.SetActive (false); 
						chatInputFieldBG.gameObject.SetActive (false);
						chatInputField.transform.localPosition -= 2000 * Vector3.right;
					})
				));
            }

            if (fullChatHolder) {
                // Same slide-out as the input field, and the holder is likewise moved back to its
                // resting X after it is hidden.
                fullChatHolder.SetActive (true);
                fullChatHolder.transform.localPosition = new Vector3 (fullChatOutPosition, fullChatHolder.transform.localPosition.y, fullChatHolder.transform.localPosition.z);
                fullChatHolder.GetComponent<TaldaRio.Node> ().RunAction (NodeActionSequence.Create (
					NodeActionMoveTo.Create (rollTime, fullChatHolder.transform.localPosition + 2000 * Vector3.right), 
					NodeActionInvoke.Create (() => { 
						fullChatHolder.gameObject.SetActive (false);
						fullChatHolder.transform.localPosition -= 2000 * Vector3.right;
					})
				));
            }
        } else {
            // Force scroll reset
            chatScrollZone.ForceDisplacemet (new Vector2 (0.0f, -chatScrollZone.ScrollPosition.y));

            // Restore roll button sorting order
            ResetRollButtonSortingOrder ();

            // Opening the full chat clears the unread counter, since every message becomes
            // visible.
            IsChatUnrolled = true;
            UnreadMessages = 0;
            // The roll button turns 180 degrees while the chat is unrolled and returns to 0 when
            // it collapses.
            chatUnrollButton.RunAction (TaldaRio.NodeActionRotateTo.Create (rollTime, 180.0f));
            // An idle notification box slides down 200 units and is hidden, but stays
            // CurrentMessageBox so collapsing can show it again.
            if (CurrentMessageBox && !CurrentMessageBox.GetComponent<TaldaRio.Node> ().HasRunningActions ()) {
                var unrollMsgBox = CurrentMessageBox;
                unrollMsgBox.transform.localPosition = new Vector3 (unrollMsgBox.transform.localPosition.x, currentMessageBoxOutPosition, unrollMsgBox.transform.localPosition.z);
                unrollMsgBox.GetComponent<TaldaRio.Node>().RunAction (NodeActionSequence.Create (
                    NodeActionMoveTo.Create (rollTime, unrollMsgBox.transform.localPosition + 200 * Vector3.down), 
                    NodeActionInvoke.Create (() => { 
                        unrollMsgBox.gameObject.SetActive (false); 
                    })
                ));
            }

            // Registered as an open container while the full chat is shown.
            Node.openWidgetContainers.Add (container);
            dimBackdrop.GetComponent<TaldaRio.Node> ().RunAction (NodeActionFadeIn.Create (rollTime * .5f));
            if (chatInputField) {
                chatInputField.gameObject.SetActive (true);
                // The input field starts 2000 units to the left and slides into its resting X; the
                // holder below does the same.
                chatInputField.transform.localPosition = new Vector3 (chatInputOutPosition - 2000, chatInputField.transform.localPosition.y, chatInputField.transform.localPosition.z);
                chatInputField.GetComponent<TaldaRio.Node> ().RunAction (NodeActionMoveTo.Create (rollTime, chatInputField.transform.localPosition + 2000 * Vector3.right));
                chatInputFieldBG.gameObject.SetActive (true);
            }

            if (fullChatHolder) {
                fullChatHolder.SetActive (true);
                fullChatHolder.transform.localPosition = new Vector3 (fullChatOutPosition - 2000, fullChatHolder.transform.localPosition.y, fullChatHolder.transform.localPosition.z);
                fullChatHolder.GetComponent<TaldaRio.Node> ().RunAction (NodeActionMoveTo.Create (rollTime, fullChatHolder.transform.localPosition + 2000 * Vector3.right));
            }
        }
		
        // With HideMiniChat, the roll button is visible only while the chat is unrolled.
        if (HideMiniChat) {
            chatUnrollButton.gameObject.SetActive (IsChatUnrolled);
        }
        // Moves the whole widget to the layer that matches the new state.
        gameObject.SetSortingLayerRecursively (!IsChatUnrolled ? ROLLED_SORTING_LAYER : UNROLLED_SORTING_LAYER);
		
        Node.CurrentScene.UpdateNotifications ();
        if (OnMessagesUpdated != null) {
            OnMessagesUpdated (this);
        }

        // The full chat hides the scene's mini game; collapsing shows it again.
        if (IsChatUnrolled) {
            Scene.HideMiniGame();
        } else {
            Scene.ShowMiniGame ();
        }
    }

    /// <summary>
    /// Displays the cachedMessages entry at lastMessageDone. It spawns a full-chat box, trims the
    /// history past maxNumberCachedMessages, pushes earlier boxes up to make room, and, when
    /// animate is true, handles the notification box and the unread count.
    /// </summary>
    private void UpdateMessageList (bool animate)
    {
        if (messageTemplate == null) {
            //changeScene was called, give up.
            return;
        }
              
        // Every displayed message restarts the rollTime lockout, which delays any pending toggle
        // and any later messages.
        lastUITransitionTime = Time.realtimeSinceStartup;
        // Keeps the index inside the list after entries have been removed.
        lastMessageDone = Mathf.Clamp (lastMessageDone, 0, cachedMessages.Count - 1);

        var msg = cachedMessages[lastMessageDone];
        GameObject newMessageBox = SpawnMessage (msg);
        // A box that could not be spawned is dropped from the cache instead of being retried.
        if ( newMessageBox == null ) {
            // message wont show, remove from cache
            if (cachedMessages.InRange(lastMessageDone)) {
                cachedMessages.RemoveAt (lastMessageDone);
            }
            return;
        }

        // Only successfully spawned messages enter the fixed-size history.
        queuedMessages.Enqueue (msg);

        // With the default cap of 20, a 21st cached entry removes entry 0 and moves
        // lastMessageDone back by one, so it still points at the same message.
        if (cachedMessages.Count > maxNumberCachedMessages) {
            PSLog.L (CommonLogCategories.Chat).Invoke (PSLog.Format ("TOO MUCH CHAT ... cleaning cachedMessages:{0} maxNumberCachedMessages:{1} children:{2}", cachedMessages.Count, maxNumberCachedMessages, fullChatHolder.transform.childCount));
            cachedMessages.RemoveAt (0);
            lastMessageDone = Mathf.Max(0, lastMessageDone - 1);

            // The "zzz" sentinel sorts after every "ChatMsg" name, so the loop finds the child
            // whose name sorts first, which is the oldest box.
            string minChild = "zzz";
            GameObject messageToClean = null;
            foreach (Transform child in fullChatHolder.transform)
            {
                if (String.Compare (child.name, minChild) < 0) {
                    minChild = child.name;
                    messageToClean = child.gameObject;
                }
            }

            if (messageToClean) {
                pool.Return (messageToClean);
            }
        }

        var newMessageWidget = newMessageBox.GetComponent<TaldaRio.Node> ();

        // Vertical step for this message: the box height plus 15 units of spacing.
        float newSpriteHeigth = newMessageWidget.GetChildWidget<tk2dSlicedSprite> ("ChatMessageBackground").dimensions.y + 15;
        // Moves each existing box up by that step and lowers the scroll limit so the topmost box
        // can still be reached.
        foreach ( Transform child in fullChatHolder.transform )
        {
            child.localPosition += Vector3.up * newSpriteHeigth;
            float dimY = ((Transform)child).GetComponent<TaldaRio.Node> ().GetChildWidget<tk2dSlicedSprite> ("ChatMessageBackground").dimensions.y;
            // For a child at local y 300 with height 80, the limit becomes at most -300 + 80 + 30
            // = -190.
            chatScrollZone.ScrollLimitsY.x = Mathf.Min (chatScrollZone.ScrollLimitsY.x, -child.localPosition.y + dimY + 30);
        }
        newMessageWidget.transform.parent = fullChatHolder.transform;
        // The new box sits in holder space at the step height plus another 15 units above the
        // origin.
        newMessageWidget.transform.localPosition = (newSpriteHeigth + 15) * Vector3.up;
        // The child count is padded to three digits, for example 7 becomes ChatMsg007, so name
        // order matches insertion order, which the trimming search above relies on.
        newMessageWidget.name = "ChatMsg" + fullChatHolder.transform.childCount.ToString ("000");
        // When the full chat is open and scrolled to the top, the holder drops by one step and
        // animates back up; when the view is scrolled away from the top, the scroll is offset so
        // the visible content does not jump.
        if (IsChatUnrolled && chatScrollZone.ScrollPosition.y <= 0) {
            // Animates
            fullChatHolder.transform.localPosition -= newSpriteHeigth * Vector3.up;
            fullChatHolder.GetComponent<TaldaRio.Node> ().RunAction (NodeActionMoveTo.Create (rollTime, fullChatHolder.transform.localPosition + newSpriteHeigth * Vector3.up));
        } else if (chatScrollZone.ScrollPosition.y > 0) {
            chatScrollZone.ForceDisplacemet (new Vector2 (0.0f, -newSpriteHeigth));
        }

        // Only the newest message of a backlog gets a notification box and counts as unread.
        if (animate) {
            if (IsChatUnrolled) {
				// While unrolled, a fresh notification copy silently replaces the current one, so
				// the newest message is shown when the chat collapses.
				GameObject newBoxInChat = HideMiniChat ? null : SpawnMessage (msg, true);
                var unrolledBoxInScene = newBoxInChat == null ? null : newBoxInChat.GetComponent<TaldaRio.Node> ();
				if (unrolledBoxInScene) {
                    unrolledBoxInScene.name = "LastChatMsg";
					pool.Return (CurrentMessageBox);
					CurrentMessageBox = unrolledBoxInScene.gameObject;
				}
            } else if (!HideMiniChat) {
                // While collapsed, a new notification box is spawned, and the previous one slides
                // 2000 units to the right and returns to the pool.
                GameObject newRolledMessageBox = SpawnMessage (msg, true);
                if (newRolledMessageBox != null) {
                    newRolledMessageBox.GetComponent<TaldaRio.Node>().name = "LastChatMsg";
                    if (CurrentMessageBox) {
                        var oldBox = CurrentMessageBox;
                        oldBox.GetComponent<TaldaRio.Node> ().RunAction (NodeActionSequence.Create (
                            NodeActionMoveTo.Create (rollTime, (Vector2)oldBox.transform.localPosition + 2000 * Vector2.right),
                            NodeActionInvoke.Create (() => {
                                pool.Return (oldBox);
                            })
                        ));
                    }
                    var newMessagePN = newRolledMessageBox.GetComponent<TaldaRio.Node>();
                    // An idle new box starts 200 units below its rest position, slides up, waits
                    // LastLifetime seconds, and then slides out unless a newer box has become
                    // current.
                    if (!newMessagePN.HasRunningActions ()) {
                        newRolledMessageBox.transform.localPosition = new Vector3 (newRolledMessageBox.transform.localPosition.x, currentMessageBoxOutPosition - 200, newRolledMessageBox.transform.localPosition.z);
                        float messageRollTime = Settings.DefaultGameServerSettings.Configuration.Chat.LastLifetime;
                        NodeActionMoveTo moveToAction = NodeActionMoveTo.Create (rollTime, newRolledMessageBox.transform.localPosition + 200 * Vector3.up);
                        NodeActionDelay rollTimedelay = NodeActionDelay.Create (messageRollTime);
                        NodeActionInvoke invokeActions = NodeActionInvoke.Create (delegate() {
                            if (CurrentMessageBox != newRolledMessageBox.gameObject) {
                                //invalidated. abort.
                                return;
                            }
                            CurrentMessageBox = null;
                            newRolledMessageBox.GetComponent<TaldaRio.Node>().RunAction (NodeActionSequence.Create (
                                NodeActionMoveTo.Create (rollTime, (Vector2)newRolledMessageBox.transform.localPosition + 2000 * Vector2.right), 
                                NodeActionInvoke.Create (() => {
                                    pool.Return (newRolledMessageBox);
                                })
                            ));
                        });
                        newMessagePN.RunAction (NodeActionSequence.Create (moveToAction, rollTimedelay, invokeActions));
                    }
                    // Set whether or not the lifetime animation started, so the newest box always
                    // replaces the previous one.
                    CurrentMessageBox = newRolledMessageBox.gameObject;
                }
            }
            // Only collapsed-state messages without HideFlagNotification raise the unread count.
            if (!IsChatUnrolled && !msg.HideFlagNotification) {
                ++UnreadMessages;
            }
            Node.CurrentScene.UpdateNotifications ();
            if (OnMessagesUpdated != null) {
                OnMessagesUpdated (this);
            }
        }
    }

    /// <summary>
    /// Reads and clears the input, then raises a ChatSendValidateEvent whose callback submits the
    /// text only when it is judged valid; when no listener handles the event, the text is submitted
    /// at once.
    /// </summary>
    private void OnEnteredChatMessage (TextField field)
    {
        string message = field.GetText ();
        field.Clear ();
        
        // Trigger validation event first
        bool macroTriggered = PersistentEventManager<TaldaRio.Events.GlobalEventManager>.TriggerEvent (new ChatSendValidateEvent (this, message, delegate(bool isValid) {
            if (isValid) {
                SubmitMessageInternal(message);
            }
        }));
        
        // If no listener handled it, submit it directly
        if (!macroTriggered) {
            SubmitMessageInternal(message);
        }
    }
    
    // Reusable method to submit messages directly to chat
    private void SubmitMessageInternal(string message)
    {
        if (!String.IsNullOrEmpty (message)) {
            gameClient.SendChatMessage (message);
            chatScrollZone.ForceDisplacemet (new Vector2 (0.0f, -chatScrollZone.ScrollPosition.y));
        }
    }
    
    /// <summary>
    /// Rejects messages that name a device other than this one (Unknown matches every device) and
    /// messages from blocked users; the remaining messages must then pass every OnCheckValidMessage
    /// delegate.
    /// </summary>
    protected bool IsChatMessageValid(LoggedChatMessage msg)
    {
        bool isMessageTypeValid = true;
        if (msg.Device != TaldaRio.ProjectSettings.DeviceType.Unknown && msg.Device != ProjectSettings.GetInstance ().GetDeviceType()) {
            isMessageTypeValid = false;
        }
        if (IsUserBlocked(msg.SenderID)) {
            isMessageTypeValid = false;
        }

        if (isMessageTypeValid && OnCheckValidMessage != null) {
            // Walks the invocation list so each validator's own result is checked, and stops at
            // the first validator that returns false.
            foreach (OnCheckValidMessageDelegate del in OnCheckValidMessage.GetInvocationList()) {
                if (del != null && !del (msg, ChatLocale)) {
                    isMessageTypeValid = false;
                    break;
                }
            }
        }
        return isMessageTypeValid;
    }

    /// <summary>
    /// Linear scan of the friend manager's blocked list; returns false without scanning when the
    /// friends feature is off.
    /// </summary>
    private bool IsUserBlocked(long _id)
    {
        if (!gameClient.FeaturesFriends ()) {
            return false;
        }
        List<UserNotifcation> blocked = FriendListManager.Instance.BlockedList.GetListData ();

        for ( int i = 0; i < blocked.Count; ++i ) {
            if (blocked[i].User.Id == _id) {
                return true;
            }
        }
        return false;
    }

    #region OnReceive (chat/twitter)
    /// <summary>
    /// Turns a Twitter status push into a TwitterStatus chat message when its author's lowercased
    /// screen name is in validTwitterAccounts, and logs a warning otherwise.
    /// </summary>
    void OnReceivedTwitterStatus(ISFSObject status)
    {
        if (messageTemplate == null) { return; }

        TwitterStatus tweet = SFSObjectWrapper<TwitterStatus>.CreateOrNull (status);

        if (validTwitterAccounts.Contains(tweet.User.ScreenName.ToLowerInvariant()))
        {
            // Tweets use the local UI locale, the Unknown device so every device accepts them, and
            // the tweet's status URL for the tap-to-open button.
            LoggedChatMessage msg = new LoggedChatMessage()
            {
                Message = tweet.GetText(),
                SenderName = tweet.User.DisplayName,
                Locale = Locales.Instance.LocaleCode,
                IsLobbyMessage = false,
                ExtraData = tweet,
                TextColor = Color.black,
                Type = ChatMessageType.TwitterStatus,
                Device = ProjectSettings.DeviceType.Unknown,
                URL = tweet.GetStatusURL()
            };

            AddNewMessage(msg);
        }
        else
        {
            PSLog.W (CommonLogCategories.Chat).Invoke (PSLog.Format ("No Valid twitter accounts configured. No tweets will be shown."));
        }
    }

    /// <summary>
    /// Parses a lobby.message payload into a chat message. The main array at key "d" supplies the
    /// text (index 0), the locale (index 1), a sender array (index 4) and a benefits array (index
    /// 5).
    /// </summary>
    void OnReceivedChatMessage (ISFSObject parameters)
    {
        if (messageTemplate == null || !GameClient.Instance.IsChatEnabled) {
            return;
        }

        var mainarray = parameters.GetArray ("d");
        // A missing zone string counts as "LOBBY".
        bool isLobbyMessage = parameters.GetString("z", "LOBBY") == "LOBBY";
        var childArray = mainarray.GetArray (4);

        // Lobby messages are dropped when the scene is not the lobby and registerLobbyChat is
        // false.
        if (isLobbyMessage && !registerLobbyChat && !Node.CurrentScene.IsLobby) {
            return;
        }

        // Without a sender array the name is empty and the ID is 0, which makes the message a
        // system message below.
        string senderName = childArray == null ? string.Empty : childArray.GetString(1, string.Empty);
        long senderID = childArray == null ? 0 : childArray.GetLong (6, 0);

        // A message counts as a user message when it has either a sender ID or a name; only when
        // both are missing is it a system message.
        LoggedChatMessage msg = new LoggedChatMessage () {
            Message = mainarray.GetString (0, string.Empty).Trim (),
            SenderName = senderName,
            SenderID = senderID,
            Locale = mainarray.GetUtfString (1),
            IsLobbyMessage = isLobbyMessage,
            Type = (senderID != 0 || senderName != string.Empty) ? ChatMessageType.UserMessage : ChatMessageType.SystemMessage,
            TextColor = Color.black,
            Device = ProjectSettings.DeviceType.Unknown
        };
        var benefitsArray = mainarray.GetArray (5);
        if (benefitsArray == null) {
            // An absent benefits array is replaced with an empty one so the extraction below
            // always has an array to read.
            benefitsArray = new SFSArray ();
        }

        //Extract benefits
        var benefits = SFSObjectWrapper<Benefit>.CreateFromArray (benefitsArray);
        if (benefits != null) {
            foreach (var benef in benefits) {
                // Only the first LobbyChatColor benefit applies; GetColorValue gets the current
                // black as its fallback.
                if (benef.Description == Benefit.BenefitDesc.LobbyChatColor) {
                    msg.TextColor = benef.GetColorValue (msg.TextColor);
                    break;
                }
            }
        }

        AddNewMessage (msg);
    }
    #endregion

    /// <summary>
    /// Entry point for every message source; valid messages are appended under the cachedMessages
    /// lock and shown by the next OnUpdate outside the lockout.
    /// </summary>
    public void AddNewMessage (LoggedChatMessage newChatMessage)
    {
        if (!IsChatMessageValid (newChatMessage) || messageTemplate == null) {
            return;
        }

        lock ( cachedMessages ) {
            cachedMessages.Add (newChatMessage);
        }
    }

    /// <summary>
    /// Requests a pooled box and fills it according to the message type; with notification true,
    /// the box uses the notification sorting order, truncates its text and leaves out the tweet
    /// image and the URL button. Any exception returns the box to the pool and yields null.
    /// </summary>
    private GameObject SpawnMessage (LoggedChatMessage msg, bool notification = false)
    {
        // Returns null until positioning has cached MenuMetro, or when there is no scene.
        if ( MenuMetro == null || Node.CurrentScene == null ) {
            return null;
        }
        GameObject ret = null;
        try {
            ret = pool.Request ();
            WidgetChatMessage newMessage = ret.GetOrAddComponent<WidgetChatMessage> ();
            ret.SetSortingLayerRecursively (!IsChatUnrolled ? ROLLED_SORTING_LAYER : UNROLLED_SORTING_LAYER);
            newMessage.transform.position = messageTemplate.transform.position;
            newMessage.transform.parent = messageTemplate.transform.parent;
            newMessage.gameObject.SetActive (true);
            int baseSortingOrder = CalculeBaseSortingOrder (notification);
            // The local player's messages are those whose sender ID equals the player's ID; they
            // get the left-side avatar and an unflipped box.
            bool isUserClientMessage = gameClient.GetPlayerTalsavikId () == msg.SenderID;

            // Create background and content
            tk2dSlicedSprite boxBackground = newMessage.GetChildWidget<tk2dSlicedSprite> ("ChatMessageBackground");
            // An explicit BackgroundColor wins; otherwise system and tweet messages use
            // serverBoxColor, the local player's messages use ownBoxColor and everyone else's use
            // otherBoxColor.
            boxBackground.color = msg.BackgroundColor != null ? msg.BackgroundColor.Value : (msg.Type != ChatMessageType.UserMessage ? serverBoxColor : (!isUserClientMessage ? otherBoxColor : ownBoxColor));
            // Draw order inside a box: background at base + 1, labels and avatar at base + 2,
            // avatar border at base + 3.
            boxBackground.gameObject.SetSortingOrder (baseSortingOrder + 1);

            // Place Avatar (on useful cases)
            URLRemoteSprite avatar = SpawnedMessageAvatar (newMessage, baseSortingOrder, isUserClientMessage, notification);

            tk2dTextMesh serverMessageLabel = newMessage.GetChildLabel ("ChatServerMessageLabel");
            tk2dTextMesh messageUsername = newMessage.GetChildLabel ("ChatUsernameLabel");
            tk2dTextMesh messageLabel = newMessage.GetChildLabel ("ChatMessageLabel");
            URLRemoteSprite remoteSprite = newMessage.GetChildWidget<URLRemoteSprite> ("ChatURLRemoteSprite");

            //Configure message data
            if (msg.Type == ChatMessageType.UserMessage) {
                serverMessageLabel.SetActive (false);
                remoteSprite.SetActive (false);
                messageUsername.gameObject.SetSortingOrder (baseSortingOrder + 2);
                messageUsername.text = msg.SenderName;
                messageUsername.color = msg.TextColor;
                messageUsername.anchor = !isUserClientMessage ? TextAnchor.UpperRight : TextAnchor.UpperLeft;
                messageLabel.gameObject.SetSortingOrder (baseSortingOrder + 2);
                messageLabel.text = ProcessPromptMessage (msg.Message, notification, messageLabel, avatar);
                messageLabel.color = msg.TextColor;
                messageLabel.anchor = !isUserClientMessage ? TextAnchor.UpperRight : TextAnchor.UpperLeft;

                // Resize background
                Bounds msgLabelBounds = messageLabel.GetEstimatedMeshBoundsForString (messageLabel.text);
                Bounds msgUserBounds = messageUsername.GetEstimatedMeshBoundsForString (messageUsername.text);
                // The box is 50 units wider than the wider label and 20 units taller than both
                // labels together; labels 200 and 120 wide, 40 and 20 high, give 250 by 80.
                Vector2 dimensions = new Vector2 (Mathf.Max (msgLabelBounds.size.x, msgUserBounds.size.x) + 50, msgLabelBounds.size.y + msgUserBounds.size.y + 20);

                // Fill with avatar image 
                if (msg.SenderID > 0) {
                    avatar.LoadFromURL (AvatarRemoteSprite.GenerateResourceURL (msg.SenderID, AvatarRemoteSprite.AvatarType.MediumAvatar));
                }

				var avatarButton = avatar.GetOrAddComponent<TaldaRio.Button>();
                avatarButton.ContainsEvenIfNotVisible = true;
                // Tapping the avatar opens the sender's profile by the route UseProfileApiRest
                // selects.
                avatarButton.OnTouched = delegate(Button _) {            
                    if ( !UseProfileApiRest ) {
                        gameClient.RequestUserProfile (msg.SenderID);
                    } else {
                        TaldaRio.Node.CurrentScene.OpenPlayerProfile (msg.SenderID);
                    }
                };
                avatarButton.HasInput = !msg.HideFlagNotification;
                PlaceAndScaleBoxBackground (boxBackground, isUserClientMessage, dimensions, avatar);
                PlaceAsNormalMessage (boxBackground, messageLabel, messageUsername);
            } else if (msg.Type == ChatMessageType.SystemMessage) {
                messageLabel.SetActive (false);
                messageUsername.SetActive (false);
                remoteSprite.SetActive (false);
                serverMessageLabel.text = ProcessPromptMessage (msg.Message, notification, messageLabel, avatar);
                serverMessageLabel.anchor = TextAnchor.UpperRight;
                serverMessageLabel.gameObject.SetSortingOrder (baseSortingOrder + 2);

                Bounds msgSysBounds = serverMessageLabel.GetEstimatedMeshBoundsForString (serverMessageLabel.text);
                // System boxes are sized from the single server label, with 50 extra units of
                // width and 40 of height.
                Vector2 dimensions = new Vector2 (msgSysBounds.size.x + 50, msgSysBounds.size.y + 40);

                PlaceAndScaleBoxBackground (boxBackground, isUserClientMessage, dimensions, avatar);
                PlaceAsSystemMessage (boxBackground, serverMessageLabel);
            } else if (msg.Type == ChatMessageType.TwitterStatus) {
                TwitterStatus sentTweet = msg.ExtraData as TwitterStatus;
                // The first media entity is used only in full-chat boxes; notification boxes show
                // no tweet image.
                ITwitterEntity entity = notification ? null : sentTweet.GetFirstValidEntity ();
                remoteSprite.SetActive (!notification && entity != null);
                serverMessageLabel.SetActive (false);
                messageUsername.gameObject.SetSortingOrder (baseSortingOrder + 2);
                messageUsername.text = msg.SenderName;
                messageUsername.color = Color.blue;
                messageUsername.anchor = !isUserClientMessage ? TextAnchor.UpperRight : TextAnchor.UpperLeft;
                messageLabel.gameObject.SetSortingOrder (baseSortingOrder + 2);
                messageLabel.text = ProcessPromptMessage (msg.Message, notification, messageLabel, avatar);
                messageLabel.color = msg.TextColor;
                messageLabel.anchor = !isUserClientMessage ? TextAnchor.UpperRight : TextAnchor.UpperLeft;

                // Resize background
                Bounds msgLabelBounds = messageLabel.GetEstimatedMeshBoundsForString (messageLabel.text);
                Bounds msgUserBounds = messageUsername.GetEstimatedMeshBoundsForString (messageUsername.text);

                if (!notification && entity != null) {
                    Rect screenRect = ScreenUtils.GetScreenRect();
                    float maxScreenSize = screenRect.width;
                    // Image width follows the text width, clamped to 10–40% of the screen; on a
                    // 1000-wide screen, text 50 wide gives 100 and text 600 wide gives 400.
                    float newNormSize = Mathf.Clamp (msgLabelBounds.size.x, maxScreenSize * TWITTER_MIN_IMAGE_SIZE, maxScreenSize * TWITTER_MAX_IMAGE_SIZE);
                    var normalSizeRSprite = new Vector2 (0, 0);
                    // Default 2:1 ratio, used when the entity is not a media entity or no best
                    // size fits; in that case the sprite is also set to scale to fit.
                    float aspectRatio = 2;
                    TwitterMediaEntity imageEntity = entity as TwitterMediaEntity;
                    if ( imageEntity != null && imageEntity.CalcBestSize (newNormSize) ) {
                        aspectRatio = imageEntity.BestSize.AspectRation;
                    } else {
                        remoteSprite.ScaleToFit = true;
                    }
                    normalSizeRSprite = new Vector2 (newNormSize, newNormSize / aspectRatio);
                    remoteSprite.ScaleToSize (normalSizeRSprite);
                }

                // An inactive image contributes empty bounds, so it adds no size to the box.
                Bounds remoteSpriteBounds = remoteSprite.IsActive ? remoteSprite.GetBounds () : new Bounds ();
                // Width is the widest of the text, the username and the image, plus 50; height
                // adds the image height plus 20 only when the image is shown.
                Vector2 dimensions = new Vector2 (Mathf.Max (new float[] { msgLabelBounds.size.x, msgUserBounds.size.x, remoteSprite.IsActive ? remoteSpriteBounds.size.x : 0 }) + 50, msgLabelBounds.size.y + msgUserBounds.size.y + (remoteSprite.IsActive ? remoteSpriteBounds.size.y + 20 : 0) + 20);

                if (remoteSprite.IsActive) {
                    remoteSprite.gameObject.SetSortingOrder (baseSortingOrder + 2);
                remoteSprite.LoadFromURL (entity.GetRemoteResource());
                }

                // Fill with avatar
                avatar.LoadFromURL (sentTweet.User.ProfileImageURL);

                PlaceAndScaleBoxBackground (boxBackground, isUserClientMessage, dimensions, avatar);
                PlaceAsTwitterStatus (boxBackground, messageLabel, messageUsername, remoteSprite, remoteSpriteBounds);
            }

            // Optional URL Button
            if (!notification && !String.IsNullOrEmpty (msg.URL)) {
                var boxBackgroundButton = boxBackground.gameObject.GetOrAddComponent<TaldaRio.Button> ();
                boxBackgroundButton.ScaleOnTouch = false;
                boxBackgroundButton.UseMaxBounds = false;
                boxBackgroundButton.OnTouched = delegate(Button _) {
                    ToggleFullChat();
                    Utils.OpenInWebView (msg.URL, false, true, true);
                };
            }

            // Other players' boxes are shifted left by four avatar widths.
            if (!isUserClientMessage) {
                PlaceMessageBox (newMessage, avatar);
            }
            return ret;
        } catch ( Exception e ) {
            PSLog.F (CommonLogCategories.Chat, true, e).Invoke (PSLog.Format ("Failed to spawn chat message with error: {0}", e));
            if (ret != null) {
                pool.Return (ret);
                ret = null;
            }
            return null;
        } finally {
            //nothing to be done
        }
    }

    /// <summary>
    /// Configures the box's avatar sprite: it caches downloads in memory for one day (86400
    /// seconds), sets the sorting orders, and places it on the left for the local player and on the
    /// right for others.
    /// </summary>
    private URLRemoteSprite SpawnedMessageAvatar (Node messageBox, int baseSortOrder, bool isUserClientMessage, bool notification)
    {
        URLRemoteSprite avatar = messageBox.GetChildWidget<URLRemoteSprite> ("ChatMessageAvatar");
        if ( avatar == null ) {
            return avatar;
        }
        avatar.CacheType = DownloadController.CacheType.ExpireTimeMem;
        avatar.Cachevalue = (int)TimeSpan.FromDays(1).TotalSeconds;
        avatar.gameObject.SetSortingOrder (baseSortOrder + 2);
        avatar.GetChildBaseSprite ("ChatAvatarBorderSprite").gameObject.SetSortingOrder (baseSortOrder + 3);
        avatar.transform.position = new Vector3 (!isUserClientMessage ? avatarRightPos : avatarLeftPos, avatar.transform.position.y, avatar.transform.position.z);
        return avatar;
    }

    /// <summary>
    /// Flips the background horizontally for other players' messages and sets its size. It is
    /// placed 10 units plus half an avatar width beside the avatar, on the side given by the flip.
    /// With a 60-wide avatar, another player's box sits 40 units left of the avatar.
    /// </summary>
    private void PlaceAndScaleBoxBackground (tk2dSlicedSprite boxBackground, bool isUserClientMessage, Vector2 dimensions, Component avatar)
    {
        Vector3 boxScale = boxBackground.transform.localScale;
        boxScale.x = !isUserClientMessage ? -1 : 1;
        boxBackground.transform.localScale = boxScale;
        boxBackground.dimensions = dimensions;
        Vector3 boxPos = boxBackground.transform.position;
        Vector3 avatarPos = avatar.transform.position;
        boxPos.x = avatarPos.x + boxScale.x * (10 + avatar.GetComponent<Renderer> ().bounds.size.x * .5f);
        boxBackground.transform.position = boxPos;
    }

    /// <summary>
    /// Moves the whole box left by four times the avatar's rendered width, 240 units for a 60-wide
    /// avatar.
    /// </summary>
    private void PlaceMessageBox (Component messageBox, Component avatar)
    {
        Vector3 msgPos = messageBox.transform.position;
        msgPos.x -= avatar.GetComponent<Renderer> ().bounds.size.x * 4;
        messageBox.transform.position = msgPos;
    }

    /// <summary>
    /// The x scale sign from PlaceAndScaleBoxBackground mirrors the offsets: the username goes 30
    /// units and the text 33 units from the box, to the right for the local player and to the left
    /// for others.
    /// </summary>
    private void PlaceAsNormalMessage (Component boxBackground, Component messageLabel, Component messageUsername)
    {
        Vector3 dim = boxBackground.transform.localScale;
        Vector3 boxPos = boxBackground.transform.position;
        var userPos = messageUsername.transform.position;
        userPos.x = boxPos.x + dim.x * 30;
        messageUsername.transform.position = userPos;
        var msgPos = messageLabel.transform.position;
        msgPos.x = boxPos.x + dim.x * 33;
        messageLabel.transform.position = msgPos;
    }

    /// <summary>
    /// Same 33-unit mirrored offset as normal message text, applied to the server label.
    /// </summary>
    private void PlaceAsSystemMessage (Component boxBackground, Component serverMessageLabel)
    {
        Vector3 dim = boxBackground.transform.localScale;
        Vector3 boxPos = boxBackground.transform.position;
        Vector3 msgPos = serverMessageLabel.transform.position;
        msgPos.x = boxPos.x + dim.x * 33;
        serverMessageLabel.transform.position = msgPos;
    }

    /// <summary>
    /// Places the username and the text as in PlaceAsNormalMessage, and centers an active image
    /// horizontally near the bottom of the box, 10 units above the box height measured down from
    /// its position.
    /// </summary>
    private void PlaceAsTwitterStatus (Component boxBackground, Component messageLabel, Component messageUsername, Component urlRemoteSprite, Bounds remoteSpriteBounds)
    {
        Vector3 dim = boxBackground.transform.localScale;
        Vector3 boxPos = boxBackground.transform.position;
        Bounds boxBounds = boxBackground.GetBounds ();
        Vector3 userPos = messageUsername.transform.position;
        userPos.x = boxPos.x + dim.x * 30;
        messageUsername.transform.position = userPos;
        Vector3 msgPos = messageLabel.transform.position;
        msgPos.x = boxPos.x + dim.x * 33;
        messageLabel.transform.position = msgPos;
        if (urlRemoteSprite.IsActive ()) {
            Vector3 boxCenter = boxBounds.center;
            Vector2 urlPos = new Vector2 (boxCenter.x, boxPos.y - boxBounds.size.y + remoteSpriteBounds.size.y * .5f + 10);
            urlRemoteSprite.transform.position = urlPos;
        }
    }

    /// <summary>
    /// Truncates notification text that is too wide for the collapsed bar, measuring in widths of
    /// the character "0"; full-chat text passes through unchanged. With text 600 wide, a limit of
    /// 400 and a character width of 10, 20 characters are outside and 60 − 20 = 40 are kept before
    /// "...".
    /// </summary>
    private string ProcessPromptMessage (string message, bool notification, tk2dTextMesh messageLabel, Component avatar)
    {
        var messageBounds = messageLabel.GetEstimatedMeshBoundsForString (message);
        float maxMessageSizeToShow = CalculePromptMessageMaxSize (avatar);
        if (notification && messageBounds.size.x > maxMessageSizeToShow) {
            var charBounds = messageLabel.GetEstimatedMeshBoundsForString ("0");
            int charsOutside = (int)((messageBounds.size.x - maxMessageSizeToShow) / charBounds.size.x);
            int charsToShow = Mathf.FloorToInt (messageBounds.size.x / charBounds.size.x) - charsOutside;
            return message.Substring (0, Mathf.Min (message.Length - 1, charsToShow)) + "...";
        } else {
            return message;
        }
    }

    /// <summary>
    /// Space between the menu button and the roll button, less the avatar width and a 100-unit
    /// margin.
    /// </summary>
    private float CalculePromptMessageMaxSize (Component avatar)
    {
        Bounds bounds = chatUnrollButton.GetComponent<Renderer> ().bounds;
        return bounds.min.x - MenuMetro.GetBounds().max.x - avatar.GetBounds().size.x - 100;
    }

    /// <summary>
    /// Full-chat boxes sort just above the scene's chat base order; notification boxes sort 4 below
    /// the menu button's lowest order.
    /// </summary>
    private int CalculeBaseSortingOrder (bool notification)
    {
        return !notification ? Node.CurrentScene.ChatBaseSortlingLayer + 1 : MenuMetro.MinSortingOrder - 4;
    }

    /// <summary>
    /// Keeps the holder's Y in step with the scroll position, so scrolling moves every full-chat
    /// box at once.
    /// </summary>
    void OnScrollChat (ScrollZone scroll)
    {
        if (fullChatHolder) {
            var holderpos = fullChatHolder.transform.localPosition;
            holderpos.y = scroll.ScrollPosition.y;
            fullChatHolder.transform.localPosition = holderpos;
        }
    }

    /// <summary>
    /// Validates the message, then holds it for a timed release; HandleAutoMessages later passes it
    /// to AddNewMessage, which validates it again.
    /// </summary>
    public void QueueNewMessage (LoggedChatMessage newChatMessage)
    {
        if (!IsChatMessageValid (newChatMessage) || messageTemplate == null) {
            return;
        }

        //store it
        pendingMessages.Enqueue (newChatMessage);
        // When the queue was empty, the next release timer is cleared so this message is released
        // on the next handled frame.
        if (pendingMessages.Count == 1) { //fast forward
            nextQueuedMessageTime = -1;
        }
    }

    public void ClearQueuedMessages()
    {
        pendingMessages.Clear ();
    }

    /// <summary>
    /// Releases at most one pending message per call, then runs the periodic rotation, which reads
    /// its settings and localized texts on the first call only.
    /// </summary>
    public void HandleAutoMessages ()
    {
        // With a rate of 2 and a release at time 10, the next release happens after time 12.
        if (pendingMessageRate >= 0 && pendingMessages.Count > 0 && Time.time > nextQueuedMessageTime) {
            nextQueuedMessageTime = Time.time + pendingMessageRate;
            AddNewMessage (pendingMessages.Dequeue ());
        }

        if (periodicMessagesEnabled == false) {
            return;
        }

        // Reads the settings on the first pass only; when periodic messages are disabled or the
        // interval is not positive, periodicMessagesEnabled is turned off for good.
        if (periodicMessageInterval == -1) {
            periodicMessagesEnabled = Settings.DefaultGameServerSettings.Configuration.Chat.Periodic.Enabled;

            if (!periodicMessagesEnabled) {
                return;
            }

            periodicMessageInterval = Settings.DefaultGameServerSettings.Configuration.Chat.Periodic.Interval; // Only get the setting once
            if (periodicMessageInterval <= 0) {
                periodicMessagesEnabled = false;
                return;
            }
            
            // Game-specific entries come first and common ones are appended after them, with
            // messages and URLs paired by list position.
            periodicMessages = Locales.Instance.GetMatching(new Wildcard("Chat.Periodic.Game.Messages.*.msg", RegexOptions.IgnoreCase));
            periodicUrls = Locales.Instance.GetMatching(new Wildcard("Chat.Periodic.Game.Messages.*.url", RegexOptions.IgnoreCase));
            // Now get the common ones and append them
            //common messages and urls are correlated by index
            periodicMessages.AddRange(Locales.Instance.GetMatching(new Wildcard("Chat.Periodic.Common.Messages.*.msg", RegexOptions.IgnoreCase)));
            periodicUrls.AddRange(Locales.Instance.GetMatching(new Wildcard("Chat.Periodic.Common.Messages.*.url", RegexOptions.IgnoreCase)));
        }


        // Posts only when messages exist and every message has a URL at the same index, at most
        // once per interval.
        if (periodicMessages.Count > 0 &&
            periodicMessages.Count == periodicUrls.Count && 
            Time.time > nextMessageTime) {
            
            nextMessageTime = Time.time + periodicMessageInterval;

            // The index wraps: starting from -1 with three messages, it yields 0, 1, 2, 0 and so
            // on.
            currentMessageIndex = (currentMessageIndex + 1) % periodicMessages.Count;

            // Periodic posts are system messages with an empty sender and ID 0; their URL makes
            // full-chat boxes tappable.
            LoggedChatMessage msg = new LoggedChatMessage () {
                Message = periodicMessages[currentMessageIndex],
                SenderName = string.Empty,
                SenderID = 0,
                Locale = Locales.Instance.LocaleCode,
                IsLobbyMessage = false,
                Type = ChatMessageType.SystemMessage,
                TextColor = Color.black,
                Device = ProjectSettings.DeviceType.Unknown,
                URL = periodicUrls[currentMessageIndex]
            };

            AddNewMessage (msg);
        }
    }
}
