/*
 * Bingo-side client on top of the SmartFox-based GameClient. It registers handlers for bingo
 * server extensions and events, builds and sends extension requests for rooms, the store, gifts,
 * and extra and lucky balls, and adds asset bundles when a scene travel starts. Incoming bingo and
 * Bingo75 player statuses are parked per room name until a scene pulls them, and a single
 * last-status slot per kind is kept for resuming. Bingo75 gameplay requests are queued, and
 * OnUpdate releases one per new step of the Bingo75 scene, merging runs of mark-number calls and
 * clearing the queue when a response times out. Room lists are cached per game mode and power-ups
 * per room.
 */
using Bingo;
using Bingo.Settings;
using Bingo.SFX;
using Facebook.Unity;
using TaldaRio;
using TaldaRio.Bingo;
using TaldaRio.Extensions;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BingoGameClient : GameClient
{
	/// <summary>
	/// Values are stored as plain ints in CurrentGameModeId through Convert.ToInt32. NONE (-1)
	/// serves as the "not given" default in the room cache lookups and in GetBingoRoomType.
	/// </summary>
	public enum BingoGameMode
	{
		NONE = -1,
		BINGO = 0,
		TOMBOLA = 1,
		BINGO75 = 2
	}

	public const string LOUNGE_TUTORIAL_SWIPE = "loungescene.tutorial.swipe";

	/// <summary>
	/// Cleared whenever a lobby or room join is notified. While it is non-empty during travel,
	/// GetLoadingPopupPath picks the base popup.
	/// </summary>
	public string RoomNameToJoin = string.Empty;

	/// <summary>
	/// Null until a "room.modes" response arrives. An absent "rookies" key yields an empty list.
	/// </summary>
	public List<bool> Rookies;

	/// <summary>
	/// Built lazily by GetCachedRoomPowerUps from the "powerUps" game room variable, keyed by
	/// power-up Uid, and dropped by ClearCachedRoomPowerUps.
	/// </summary>
	Dictionary<string, Bingo75PowerUp> cachedRoomPowerUps;
	/// <summary>
	/// One list per mode. It is replaced wholesale by UpdateRoomList and created on first use by
	/// any of the three cache methods.
	/// </summary>
	Dictionary<BingoGameMode, List<BingoRoom>> cachedRooms;
	/// <summary>
	/// Set to true when a room.reconnect message triggers a join. This class never resets it.
	/// </summary>
	public bool SkipAutoRoomList;

	/// <summary>
	/// Looked up lazily from the current scene in OnUpdate, only while it is still null.
	/// </summary>
	private Bingo75GameScene bingo75GameScene;
	/// <summary>
	/// True from the moment a queued non-status call is sent until ResetQueueCalls runs.
	/// </summary>
	public bool EventWaitingResponse;
	public bool WaitingForPowerUpResponse;
	/// <summary>
	/// Highest scene step for which a queued call has been sent. At -1, any step of 0 or more lets
	/// the next call go out.
	/// </summary>
	private int lastStepSent = -1;
	/// <summary>
	/// Bingo75 calls waiting to be sent, one per step. The second argument of Enqueue is true only
	/// for "bingo75.callBingo".
	/// </summary>
	private QueueDouble<Pair<string, ISFSObject>> queueCalls = new QueueDouble<Pair<string, ISFSObject>>();

	/// <summary>
	/// Backed by the inherited CurrentGameModeId, so setting it and calling SetBingoMode have the
	/// same effect.
	/// </summary>
	public BingoGameMode SelectedBingoMode
	{
		get { return CurrentGameModeId.ToEnum<BingoGameMode>(); }
		set { CurrentGameModeId = Convert.ToInt32(value); }
	}

	public static bool HasGiftButton
	{
		get { return true; }
	}

	/// <summary>
	/// The handler is removed before it is added, so it stays subscribed once even if OnAwake runs
	/// more than once.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		OnFriendsInvited -= UnlockFriendsRoom;
		OnFriendsInvited += UnlockFriendsRoom;
	}

	public void SetBingoMode(BingoGameMode bingoMode)
	{
		CurrentGameModeId = Convert.ToInt32(bingoMode);
	}

	public override bool FeaturesWelcomePopup()
	{
		return false;
	}

	protected override bool FeaturesLobbyChat()
	{
		return false;
	}

	public override bool FeaturesChallengeButton()
	{
		return false;
	}

	public override bool FeaturesGiveCardButton()
	{
		return HasGiftButton;
	}

	public override bool LobbyHasEnvInfo()
	{
		return false;
	}

	public override void NotifyLobbyJoin()
	{
		RoomNameToJoin = string.Empty;
		base.NotifyLobbyJoin();
	}

	/// <summary>
	/// Returns an empty string when the singleton is not a BingoGameClient, and returns the
	/// resource unchanged for bundled rooms. Otherwise it builds a per-mode, per-room path: for
	/// example, BINGO75 in room "x" with "Card" gives "Prefabs/Widgets/Bingo75/x/Card".
	/// </summary>
	public static string GenerateResourcePath(string resource)
	{
		BingoGameClient client = PersistentSingleton<GameClient>.Instance as BingoGameClient;
		if (client == null) return string.Empty;

		if (client.RoomHasBundles()) return resource;
		return "Prefabs/Widgets/{0}/{1}/{2}".Fmt(GetModeToString(client.SelectedBingoMode), client.GetRoomName(), resource);
	}

	/// <summary>
	/// TOMBOLA, NONE and any other value all map to "Tombola".
	/// </summary>
	private static string GetModeToString(BingoGameMode mode)
	{
		switch (mode)
		{
			case BingoGameMode.BINGO: return "Bingo";
			case BingoGameMode.BINGO75: return "Bingo75";
			default: return "Tombola";
		}
	}

	/// <summary>
	/// False when the current room name has no entry in RoomSettings.
	/// </summary>
	public bool RoomHasBundles()
	{
		var rd = RoomSettings.GetRoomByName(GetRoomName());
		return (rd != null) && rd.UsesBundles;
	}

	/// <summary>
	/// Forces the Bundles reference type whenever the current room uses bundles. Otherwise the
	/// given type is returned as is, including when no BingoGameClient exists.
	/// </summary>
	public static StringAssetRefType ValidateRefType(StringAssetRefType refType)
	{
		BingoGameClient client = PersistentSingleton<GameClient>.Instance as BingoGameClient;
		if (client == null) return refType;

		if (client.RoomHasBundles()) return StringAssetRefType.Bundles;
		return refType;
	}

	public override void NotifyRoomJoin()
	{
		RoomNameToJoin = string.Empty;
		base.NotifyRoomJoin();
	}

	public override void RequestGiveCard(long[] userIDs)
	{
		RequestGiftCards(userIDs, 1);
	}

	/// <summary>
	/// Bundles are gathered in this order: scene, then current room, then voice. The room step also
	/// calls SetLoadingBundle, after the scene step has done so.
	/// </summary>
	public override Traveler.TravelConfig OnTravelToScene(Traveler.TravelConfig travelConfig)
	{
		AddBundlesFromScenesSettings(travelConfig);
		AddBundlesFromRoomSettings(travelConfig);
		AddBundlesFromVoicesSettings(travelConfig);

		// Always add the master bundle of the default voice, in case it didnt match the above criteria
		travelConfig.AddMasterBundle(GameBundleHelper.GetMasterBundle(BingoVoices.GetMasterBundleForVoiceCode(GetGenderVoice())));

		return travelConfig;
	}

	private void AddBundlesFromScenesSettings(Traveler.TravelConfig travelConfig)
	{
		// The scene definition is found by the destination scene name. When none matches, the
		// travel config is left untouched.
		var sdef = RoomSettings.GetSceneByName(travelConfig.SceneName);
		if (sdef != null)
		{
			// Add all the bundles associated with this scene
			if (sdef.SceneBundleNames != null)
			{
				foreach (string bundleName in sdef.SceneBundleNames)
				{
					travelConfig.AddMasterBundle(GameBundleHelper.GetMasterBundle(bundleName));
				}
			}

			// And a custom loading if needed
			travelConfig.SetLoadingBundle(GameBundleHelper.GetMasterBundle(sdef.LoadingBundleName));
		}
	}

	private void AddBundlesFromRoomSettings(Traveler.TravelConfig travelConfig)
	{
		// Uses the current room name, so only rooms listed in RoomSettings contribute bundles.
		string roomName = GetRoomName();
		var rdef = RoomSettings.GetRoomByName(roomName);
		if (rdef != null)
		{
			// Add all the bundles associated with this room
			if (rdef.RoomBundleNames != null)
			{
				foreach (string bundleName in rdef.RoomBundleNames)
				{
					travelConfig.AddMasterBundle(GameBundleHelper.GetMasterBundle(bundleName));
				}
			}

			// And a custom loading if needed
			travelConfig.SetLoadingBundle(GameBundleHelper.GetMasterBundle(rdef.LoadingBundleName));
		}
	}

	private void AddBundlesFromVoicesSettings(Traveler.TravelConfig travelConfig)
	{
		// The voice code comes from GetGenderVoice, which is -1 when the room has no matching
		// voice variable.
		var voiceConfig = GameBundleHelper.GetMasterBundle(BingoVoices.GetMasterBundleForVoiceCode(GetGenderVoice()));
		if (voiceConfig != null)
		{
			travelConfig.AddMasterBundle(voiceConfig);
		}
	}

	/// <summary>
	/// The base popup is used only during travel into a game room or while a room join is pending.
	/// In every other case the default popup name is returned.
	/// </summary>
	public override string GetLoadingPopupPath()
	{
		// Use the default full size loading popup
		if (TaldaRio.Traveler.IsTraveling)
		{
			if (IsGameRoom() || RoomNameToJoin.IsValid()) {
				return base.GetLoadingPopupPath();
			}
		}

		return DEFAULT_LOADING_POPUP_NAME;
	}

	/// <summary>
	/// Extension handlers receive only the ISFSObject payload. Event handlers receive the
	/// ServerCommand so they can read the originating room from the raw SmartFox event.
	/// </summary>
	public override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		this.SubscribeToServerExtension("bingo.msg", this.OnBingoMsg);
		this.SubscribeToServerExtension("bingo.winners", this.OnBingoWinners);
		this.SubscribeToServerExtension("store.autoBuy", this.OnStoreAutoBuy);
		this.SubscribeToServerExtension("room.reconnect", this.OnReceivedRoomReconnect);
		this.SubscribeToServerEvent("bingo.status", this.OnBingoStatus);
		this.SubscribeToServerEvent("bingo75.playerStatus", this.OnBingo75PlayerStatus);
		this.SubscribeToServerExtension("room.modes", this.OnReceivedRoomModes);
	}

	private void OnReceivedRoomModes(ISFSObject obj)
	{
		Rookies = obj.GetBoolArray("rookies", new bool[0]).ToList();
	}

	/// <summary>
	/// The room name comes from the "r" room variable of the event's room, not from the payload. A
	/// newer status replaces any unread one for the same room.
	/// </summary>
	private void OnBingoStatus(ServerCommand command)
	{
		BaseEvent evt = command.SmartFoxEvent;
		ISFSObject data = (evt.Params["params"] as ISFSObject);
		Sfs2X.Entities.Room r = (evt.Params["room"] as Sfs2X.Entities.Room);
		BingoStatus s = new BingoStatus(data);
		string roomName = r.GetVariable ("r").GetSFSObjectValue().GetUtfString("roomName");
		// Keep track od the last status received, only if has numbers and cards
		if (s.ContainsKey("cl") || s.ContainsKey("c"))
		{
			lastBingoStatusReceived = new Tuple<BingoStatus, string>(s, roomName);
		}
		statusQueue[roomName] = s;
	}

	/// <summary>
	/// When the room differs from the last Bingo75 status received, the power-up cache is forced to
	/// rebuild from the new room's variables. For example, a status for room A followed by one for
	/// room B reloads the cache on B, and a second status for B does not.
	/// </summary>
	private void OnBingo75PlayerStatus(ServerCommand command)
	{
		BaseEvent evt = command.SmartFoxEvent;
		SFSObject data = (SFSObject)evt.Params["params"];
		Sfs2X.Entities.Room r = (evt.Params["room"] as Sfs2X.Entities.Room);
		string roomName = r.GetVariable ("r").GetSFSObjectValue().GetUtfString("roomName");

		bool checkDirty = false;
		if (!roomName.Equals(lastB75RoomName))
		{
			lastB75RoomName = roomName;
			checkDirty = true;
		}
		ISFSObject objStatus = data.GetSFSObject ("status");
		Bingo75PlayerStatus s = new Bingo75PlayerStatus(objStatus, GetCachedRoomPowerUps(checkDirty));
		Debug.LogError ("OnBingo75PlayerStatus: " + roomName);
		player75StatusQueue[roomName] = s;
	}

	/// <summary>
	/// Each room holds at most one unread status, and a later message for the same room overwrites
	/// the earlier one.
	/// </summary>
	private Dictionary<string, BingoStatus> statusQueue = new Dictionary<string, BingoStatus>();
	private Dictionary<string, Bingo75PlayerStatus> player75StatusQueue = new Dictionary<string, Bingo75PlayerStatus>();

	/// <summary>
	/// Milliseconds from TimeUtils.CurrentTimeMillis, set when a queued non-status call is sent and
	/// reset to 0 by ResetQueueCalls.
	/// </summary>
	private long lastEventSentTime;

	private string lastB75RoomName = string.Empty;

	/// <summary>
	/// The status is removed as it is returned, so each one is handed out once. Null means nothing
	/// arrived for that room since the last call.
	/// </summary>
	public BingoStatus GetPendingStatus(string roomName)
	{
		BingoStatus status = null;
		if (statusQueue.ContainsKey(roomName)) {
			status = statusQueue [roomName];
			statusQueue.Remove (roomName);
		}
		return status;
	}

	// Keep track of the last status received for resume after start
	private Tuple<BingoStatus, string> lastBingoStatusReceived = null;
	/// <summary>
	/// Returns and clears the slot only when it belongs to the given room. A request for a
	/// different room returns null and leaves the slot intact.
	/// </summary>
	public BingoStatus ConsumeLastStatus(string roomName)
	{
		if (this.lastBingoStatusReceived != null
			&& this.lastBingoStatusReceived.Item2.Equals(roomName))
		{
			var ret = this.lastBingoStatusReceived.Item1;
			this.lastBingoStatusReceived = null;
			return ret;
		}
		return null;
	}

	/// <summary>
	/// Besides removing the pending status, it records it as the last Bingo75 status, so
	/// ConsumeLastBingo75PPlayerStatus can return it once more for the same room.
	/// </summary>
	public Bingo75PlayerStatus GetPendingPlayerStatus(string roomName)
	{
		Bingo75PlayerStatus status = null;
		if (player75StatusQueue.ContainsKey(roomName)) {
			status = player75StatusQueue [roomName];
			lastBingo75PlayerStatusReceived = new Tuple<Bingo75PlayerStatus, string>(status, roomName);
			player75StatusQueue.Remove (roomName);
		}
		return status;
	}

	private Tuple<Bingo75PlayerStatus, string> lastBingo75PlayerStatusReceived = null;
	/// <summary>
	/// Same one-shot rule as ConsumeLastStatus: the slot is cleared only on a room-name match.
	/// </summary>
	public Bingo75PlayerStatus ConsumeLastBingo75PPlayerStatus(string roomName)
	{
		if (this.lastBingo75PlayerStatusReceived != null
			&& this.lastBingo75PlayerStatusReceived.Item2.Equals(roomName))
		{
			var ret = this.lastBingo75PlayerStatusReceived.Item1;
			this.lastBingo75PlayerStatusReceived = null;
			return ret;
		}
		return null;
	}

	/// <summary>
	/// Only "bingo.openPopupTournaments" is handled. A "tab" of 0, 1 or 2 initializes that tab, any
	/// other value opens the popup with no tab initialized, and the default tab is 0.
	/// </summary>
	public override void ProcessCommand(string command, System.Collections.Hashtable content, System.Collections.Hashtable data)
	{
		switch (command)
		{
			case "bingo.openPopupTournaments":
				var tabSelected = content.GetInt("tab", 0);
				PersistentSingleton<GameController>.Instance.CurrentScene.OpenPopupUnique<PopupBingoTournaments>("Bingo/Prefabs/Popups",
					(PopupBingoTournaments p) => {
						switch (tabSelected) {
							case 0:
								p.InitTournamentsTab();
								break;
							case 1:
								p.InitThisWeekTab();
								break;
							case 2:
								p.InitLastWeekTab();
								break;
						}
				});
				break;
			default:
				break;
		}
	}

	public override void ShareGame()
	{
		PersistentSingleton<GameController>.Instance.CurrentScene.OpenPopupUniqueGame<PopupBingoInviteFriends>();
	}

	/// <summary>
	/// The first bingo card gift gets a popup, and the method then returns, so the base handler is
	/// skipped for the whole list. The return happens even when no scene is available. Lists
	/// without such a gift go to the base handler.
	/// </summary>
	public override void OnGiftsReceived(List<Gift> pendingGifts)
	{
		foreach (Gift pendingGift in pendingGifts)
		{
			if (pendingGift.Reason == Gift.ReasonType.BingoCardGift && HasGiftButton)
			{
				if (PersistentSingleton<GameController>.Instance != null && PersistentSingleton<GameController>.Instance.CurrentScene != null) {
					PersistentSingleton<GameController>.Instance.CurrentScene.OpenPopup<PopupBingoGiftCardsReceived>("Bingo/Prefabs/Popups",  (PopupBingoGiftCardsReceived p) => {
						p.Init(pendingGift);
					});
				}
				return;
			}
		}
		base.OnGiftsReceived(pendingGifts);
	}

	private void OnBingoMsg(ISFSObject obj)
	{
	}

	/// <summary>
	/// A popup opens only when the winners array holds an entry whose prize matches the byte "p".
	/// Room name and type come from the nested "roomProperties" object.
	/// </summary>
	private void OnBingoWinners(ISFSObject obj)
	{
		byte prizeType = obj.GetByte ("p");
		ISFSObject roomProperties = obj.GetSFSObject ("roomProperties");
		string roomName = roomProperties.GetUtfString ("roomName");
		BingoGameMode roomType = BingoRoom.GetRoomType (roomProperties.GetUtfString ("type"));
		BingoWinners winners = GetBingoWinners (obj.GetSFSArray ("wn"), prizeType, roomType);
		if (winners != null) {
			PersistentSingleton<GameController>.GetInstance().CurrentScene.Map((currentScene) => {
				currentScene.OpenPopup<PopupBingoWinOtherRoom>("Bingo/Prefabs/Popups", (PopupBingoWinOtherRoom popup) => {
					popup.Init (winners, prizeType, roomName, roomType);
				});
			});
		}
	}

	/// <summary>
	/// Returns the first entry whose "prize" equals prizeType, or null for an empty array or no
	/// match.
	/// </summary>
	private BingoWinners GetBingoWinners(ISFSArray wn, byte prizeType, BingoGameMode roomType)
	{
		for (int i = 0; i < wn.Size (); i++) {
			ISFSObject winner = wn.GetSFSObject (i);
			if (winner.GetInt ("prize") == prizeType) {
				return new BingoWinners (winner, roomType);
			}
		}
		return null;
	}

	/// <summary>
	/// The message is picked from two flags. With enough coins and boughtCards 1, the key is
	/// "Bingo.AutoBuy.EnoughCoin" with prize cards and room name. With 3 bought, it is
	/// "Bingo.AutoBuy.EnoughCoins" with the count first. The insufficient variants use error
	/// feedback instead of currency feedback. A missing count defaults to 1.
	/// </summary>
	private void OnStoreAutoBuy(ISFSObject obj)
	{
		string sRoomName = Singleton<Locales>.GetInstance().Get(string.Format("Bingo.Room.{0}", obj.GetString("roomName", string.Empty)));
		int iBought = obj.GetInt("boughtCards", 1);
		bool bInsufficient = obj.GetBool("insufficientCoins", false);
		int iPrizeCards = obj.GetInt("prizeCards", 0);
		Scene scene = PersistentSingleton<GameController>.GetInstance().CurrentScene;
		if (scene != null) {
			scene.ShowErrorMessage (!bInsufficient ? iBought != 1 ? Singleton<Locales>.GetInstance().Get ("Bingo.AutoBuy.EnoughCoins", iBought, iPrizeCards, sRoomName) : Singleton<Locales>.GetInstance().Get ("Bingo.AutoBuy.EnoughCoin", iPrizeCards, sRoomName) : (iBought != 1 ? Singleton<Locales>.GetInstance().Get ("Bingo.AutoBuy.NotEnoughCoins", iBought, iPrizeCards, sRoomName) : Singleton<Locales>.GetInstance().Get ("Bingo.AutoBuy.NotEnoughCoin", iPrizeCards, sRoomName)), (!bInsufficient ? PopupError.FeedbackType.CURRENCY : PopupError.FeedbackType.ERROR));
		}
	}

	private void OnReceivedRoomReconnect(ISFSObject obj)
	{
		// Joins the named room at once with no password and no unlock, and flags SkipAutoRoomList
		// first.
		string roomName = obj.GetString("roomName");
		SkipAutoRoomList = true;
		RequestRoomJoin(roomName, null, false);
	}

	/// <summary>
	/// The room's "type" variable is read with the current mode as fallback, and NONE keeps the
	/// current mode. The mode is updated before the base handler runs, so it sees the new value.
	/// </summary>
	protected override void OnRoomJoin(BaseEvent evt)
	{
		// get SelectedBingoMode
		BingoGameMode gameMode = this.GetBingoRoomType(SelectedBingoMode);
		SelectedBingoMode = gameMode == BingoGameMode.NONE ? SelectedBingoMode : gameMode;
		base.OnRoomJoin(evt);
	}

	/// <summary>
	/// Only acts from the lobby, traveling to the configured special scene, or to "SpecialScene"
	/// when that setting is empty.
	/// </summary>
	public override void RequestCreateGame()
	{
		LobbyScene scene = PersistentSingleton<GameController>.GetInstance().CurrentScene as LobbyScene;
		if (scene != null)
		{
			string scenename = BaseSettings<ProjectSettings>.GetInstance().SceneSettings.SpecialSceneName;
			scene.TravelToScene(!string.IsNullOrEmpty (scenename) ? scenename : "SpecialScene");
		}
	}

	/// <summary>
	/// Sent with the last joined room, like the other room-scoped requests below that pass
	/// GetLastJoinedRoom.
	/// </summary>
	public void RequestBingoTournamentPlayerInfo()
	{
		ISFSObject dataObj = new SFSObject();
		smartfox.Send(CreateExtensionRequest("bingoTournament.playerInfo", dataObj, GetLastJoinedRoom()));
	}

	public void RequestTournamentPlayerHistory()
	{
		var dataObj = new SFSObject();
		smartfox.Send(CreateExtensionRequest("room.tournamentPlayerHistory", dataObj));
	}

	public void RequestRoomModes()
	{
		ISFSObject obj = new SFSObject();
		smartfox.Send(CreateExtensionRequest("room.modes", obj));
	}

	public void RequestJoinRookie(string mode)
	{
		var obj = new SFSObject();
		obj.PutUtfString("mode", mode);
		smartfox.Send(CreateExtensionRequest("room.rookie", obj));
	}

	/// <summary>
	/// A call with a single string argument resolves to this overload, because it needs no default
	/// filled in. That argument is therefore treated as the zone, and the mode comes from
	/// LastGameMode.
	/// </summary>
	public void RequestRoomList(string zone = null)
	{
		var dataObj = new SFSObject();
		dataObj.PutUtfString("mode", LastGameMode.Name);
		if (zone != null) {
			dataObj.PutUtfString("zone", zone);
		}
		smartfox.Send(CreateExtensionRequest("room.list", dataObj));
	}

	/// <summary>
	/// Same payload as the other overload, but with an explicit mode name.
	/// </summary>
	public void RequestRoomList(string mode, string zone = null)
	{
		var dataObj = new SFSObject();
		dataObj.PutUtfString("mode", mode);
		if (zone != null) {
			dataObj.PutUtfString("zone", zone);
		}
		smartfox.Send(CreateExtensionRequest("room.list", dataObj));
	}

	public void RequestRoomUnlock(BingoRoom room)
	{
		RequestRoomUnlock(room.RoomName);
	}

	public void RequestRoomUnlock(string name)
	{
		var dataObj = new SFSObject();
		dataObj.PutUtfString("roomName", name);
		smartfox.Send(CreateExtensionRequest("room.unlock", dataObj));
	}

	/// <summary>
	/// The mode is taken from the room before joining, so OnRoomJoin uses it as the fallback when
	/// the room's type variable is missing.
	/// </summary>
	public void RequestRoomJoin(BingoRoom room, string password = null, bool unlockRoom = false, bool queue = false, string nameDynRoom = "")
	{
		SetBingoMode(room.GetRoomType());
		RequestRoomJoin(room.RoomName, password, unlockRoom, queue, nameDynRoom);
	}

	public void RequestRoomJoin(string name, string password, bool unlockRoom = false, bool queue = false, string nameDynRoom = "")
	{
		SFSObject parameters = RequestRoomJoinParameters(name, password, unlockRoom, queue, nameDynRoom);

		smartfox.Send(CreateExtensionRequest("room.join", parameters));
	}

	/// <summary>
	/// Optional keys are added only when set. For example, a null password, unlockRoom false, queue
	/// true and an empty nameDynRoom produce just "roomName" and "queue".
	/// </summary>
	public SFSObject RequestRoomJoinParameters(string name, string password, bool unlockRoom = false, bool queue = false, string nameDynRoom = "")
	{
		SFSObject parameters = new SFSObject();
		parameters.PutUtfString("roomName", name);
		if (!string.IsNullOrEmpty(password))
		{
			parameters.PutUtfString("password", password);
		}
		if (unlockRoom)
		{
			parameters.PutBool("unlockGlobalUsers", unlockRoom);
		}
		if (queue)
		{
			parameters.PutBool("queue", queue);
		}
		if (nameDynRoom.IsValid ())
		{
			parameters.PutUtfString("nameDynRoom", nameDynRoom);
		}
		return parameters;
	}

	public void RequestQueueExit(string name)
	{
		var dataObj = new SFSObject();
		dataObj.PutUtfString("roomName", name);

		smartfox.Send(CreateExtensionRequest("room.queueExit", dataObj));
	}

	public void RequestExtraBallInfo()
	{
		var dataObj = new SFSObject();
		smartfox.Send(CreateExtensionRequest("utils.existExtraBall", dataObj, GetLastJoinedRoom()));
	}

	public void RequestPlayExtraBall(bool play)
	{
		SFSObject obj = new SFSObject();
		obj.PutBool("play", play);
		smartfox.Send(CreateExtensionRequest("utils.playExtraBall", obj, GetLastJoinedRoom()));
	}

	public void RequestLuckyBallInfo()
	{
		var dataObj = new SFSObject();
		smartfox.Send(CreateExtensionRequest("utils.existLuckyBall", dataObj, GetLastJoinedRoom()));
	}

	public void RequestPlayLuckyBall(int number)
	{
		SFSObject obj = new SFSObject();
		obj.PutInt("number", number);
		smartfox.Send(CreateExtensionRequest("utils.playLuckyBall", obj, GetLastJoinedRoom()));
	}

	/// <summary>
	/// Shares the "store.buy" command with BuyCards, but sends an item id and a currency type
	/// without a room, while BuyCards sends card ids to the last joined room.
	/// </summary>
	public void RequestStoreBuy(int id, int currency)
	{
		var dataObj = new SFSObject();
		dataObj.PutInt("id", id);
		dataObj.PutInt("type", currency);

		smartfox.Send(CreateExtensionRequest("store.buy", dataObj));
	}

	public void RequestAmountOfCardsToGift()
	{
		var dataObj = new SFSObject();
		smartfox.Send(CreateExtensionRequest("store.amountOfCardsToGift", dataObj, GetLastJoinedRoom()));
	}

	public Benefit GetLuckyBallPrize()
	{
		// Null when the "r" game room variable has no "benefitLuckyBall" object.
		ISFSObject luckyBallObj = GetGameRoomVariables("r").GetObject("benefitLuckyBall");
		return luckyBallObj != null ? new Benefit(luckyBallObj) : null;
	}

	public void UnlockFriendsRoom(int amount)
	{
		// Counts below 10 do nothing. For example, 12 invited friends sends the lobby action with
		// amount 12.
		if (amount >= 10)
			RequestLobbyAction("bingo.accessFriendsRoom", amount, -1);
	}

	public void BuyCards(int[] cards, bool onZero)
	{
		var dataObj = new SFSObject();
		dataObj.PutIntArray("cardId", cards);
		dataObj.PutBool("onzero", onZero);
		smartfox.Send(CreateExtensionRequest("store.buy", dataObj, GetLastJoinedRoom()));
	}

	public void BuyCardsOtherRoom(string roomName, string nameDynRoom, int amountOfCards)
	{
		SFSObject dataObj = new SFSObject();
		dataObj.PutUtfString("roomName", roomName);
		dataObj.PutUtfString("nameDynRoom", nameDynRoom);
		dataObj.PutInt("amountOfCards", amountOfCards);
		smartfox.Send(CreateExtensionRequest("room.buyCards", dataObj));
	}

	public void UseGiftCards(int[] cards)
	{
		var dataObj = new SFSObject();
		dataObj.PutIntArray("ngc", cards);
		smartfox.Send(CreateExtensionRequest("store.useGiftedCards", dataObj, GetLastJoinedRoom()));
	}

	public void RequestNumberGiftedcards()
	{
		var dataObj = new SFSObject();
		smartfox.Send(CreateExtensionRequest("store.getNumberOfGiftedCards", dataObj, GetLastJoinedRoom()));
	}

	public void RequestGiftCards(long[] users, int cards)
	{
		var dataObj = new SFSObject();
		dataObj.PutLongArray("gu", users);
		dataObj.PutInt("gc", cards);
		smartfox.Send(CreateExtensionRequest("store.giftCards", dataObj, GetLastJoinedRoom()));
		// The trophy particle count is cards times recipients, so 1 card to 3 users shows 3. It
		// appears only when the tournaments widget is active in a bingo game scene.
		BingoGameScene scene = PersistentSingleton<GameController>.Instance.CurrentScene as BingoGameScene;
		if (scene != null && scene.TournamentsWidget.IsActiveInHierarchy) {
			scene.TournamentsWidget.ShowTrophyParticles (BingoTournamentPaytableElementData.PointTypeEnum.GIFT_CARD, cards * users.Length, false);
		}
	}

	public void RequestAutoBuy(int cards, int games)
	{
		SFSObject dataObj = new SFSObject();
		dataObj.PutInt("cards", cards);
		dataObj.PutInt("games", games);
		smartfox.Send(CreateExtensionRequest("store.autoBuy", dataObj, GetLastJoinedRoom()));
	}

	public void RequestUtilsVoteNominated(long nominated)
	{
		SFSObject dataObj = new SFSObject ();
		dataObj.PutLong ("nominated", nominated);
		smartfox.Send (CreateExtensionRequest ("utils.voteNominated", dataObj, GetLastJoinedRoom ()));
	}

	/// <summary>
	/// A NONE mode falls back to the current mode, and the new list replaces any earlier list for
	/// that mode.
	/// </summary>
	public void UpdateRoomList(List<BingoRoom> roomList, BingoGameMode gameMode = BingoGameMode.NONE)
	{
		if (cachedRooms == null) cachedRooms = new Dictionary<BingoGameMode, List<BingoRoom>>();

		var mode = gameMode != BingoGameMode.NONE ? gameMode : SelectedBingoMode;
		cachedRooms[mode] = roomList;
	}

	/// <summary>
	/// Matching ignores case. The result is null when the mode has no list, an empty list, or no
	/// matching room.
	/// </summary>
	public BingoRoom GetRoomByName(string roomName, BingoGameMode gameMode = BingoGameMode.NONE)
	{
		if (cachedRooms == null) cachedRooms = new Dictionary<BingoGameMode, List<BingoRoom>>();

		var mode = gameMode != BingoGameMode.NONE ? gameMode : SelectedBingoMode;
		if (cachedRooms.ContainsKey(mode) && cachedRooms[mode] != null && cachedRooms[mode].Count > 0)
		{
			return cachedRooms[mode].Find(r => r.RoomName.EqualsIgnoreCase(roomName));
		}

		return null;
	}

	/// <summary>
	/// Returns the cached list object itself, or null when the list for the mode is missing or
	/// empty.
	/// </summary>
	public List<BingoRoom> GetRoomList(BingoGameMode gameMode = BingoGameMode.NONE)
	{
		if (cachedRooms == null) cachedRooms = new Dictionary<BingoGameMode, List<BingoRoom>>();

		var mode = gameMode != BingoGameMode.NONE ? gameMode : SelectedBingoMode;
		if (cachedRooms.ContainsKey(mode) && cachedRooms[mode] != null && cachedRooms[mode].Count > 0)
		{
			return cachedRooms[mode];
		}

		return null;
	}

	public bool IsGameStarted()
	{
		// The game counts as started only when the "$GS" game room variable holds exactly
		// "RUNNING".
		RoomVariable outVar = this.GetGameRoomVariables("$GS") as RoomVariable;
		return outVar != null && outVar.GetStringValue ().Equals("RUNNING");
	}

	/// <summary>
	/// The locale picks which room variable holds the voice. For example, "pt" reads "gv_pt", and
	/// any unlisted locale reads "gv_en". A missing variable gives -1.
	/// </summary>
	public int GetGenderVoice()
	{
		var loc = Singleton<Locales>.Instance.LocaleCode;
		string gv = "gv_en";
		switch (loc)
		{
			case "es": gv = "gv"; break;
			case "pt": gv = "gv_pt"; break;
			case "it": gv = "gv_it"; break;
			case "fr": gv = "gv_fr"; break;
			case "de": gv = "gv_de"; break;
		}
		return GetRoomVariables("r").GetInt(gv, (int?)null) ?? -1;
	}

	/// <summary>
	/// Keeps the last '/'-separated segment, so "a/b/c" gives "c" and an empty sticker gives an
	/// empty string.
	/// </summary>
	public string GetRoomSticker()
	{
		string sticker = GetRoomVariables("r").GetString("sticker", string.Empty);
		string[] p = sticker.Split(new char[]{ '/' });
		return p.Length > 0 ? p[p.Length - 1] : string.Empty;
	}

	/// <summary>
	/// Case-sensitive substring check on the last joined room's name. It is false when no room has
	/// been joined.
	/// </summary>
	public bool IsInRookieRoom()
	{
		var lastRoom = this.GetLastJoinedRoom();
		return lastRoom != null && lastRoom.Name.Contains("rookie");
	}

	public int GetRoomMaxCards()
	{
		return GetRoomVariables("r").GetInt("maxCards", 1);
	}

	public int GetRoomCardPrize()
	{
		return GetRoomVariables("r").GetInt("prizeCards", 1);
	}

	public bool GetRoomAutoCheck()
	{
		return GetRoomVariables("r").GetBool("a", true);
	}

	/// <summary>
	/// The current "type" string is parsed, with the default mode's name as the fallback value. Any
	/// exception during lookup or parsing returns the default mode.
	/// </summary>
	public BingoGameMode GetBingoRoomType(BingoGameMode defaultMode = BingoGameMode.NONE)
	{
		try {
			return BingoRoom.GetRoomType (GetRoomVariables ("r").GetString ("type", defaultMode.ToString()));
		} catch {
			return defaultMode;
		}
	}

	/// <summary>
	/// Stored as 1 or 0. IsAutoMarkEnabled treats a never-set preference as enabled.
	/// </summary>
	public void EnableAutoMark(bool enable)
	{
		PlayerPrefs.SetInt("bingo_autmark", !enable ? 0 : 1);
	}

	public bool IsAutoMarkEnabled()
	{
		return PlayerPrefs.GetInt("bingo_autmark", 1) == 1;
	}

	/// <summary>
	/// From a game scene, the room name is sent as "reconnectToRoom", read from the Bingo75 scene
	/// in BINGO75 mode and from BingoGameScene otherwise. From the lobby, "lobby" is sent, and from
	/// other scenes the key is omitted.
	/// </summary>
	public override bool RequestClientReady()
	{
		ISFSObject o = new SFSObject();
		if (PersistentSingleton<GameController>.Instance.CurrentScene.IsGame)
		{
			switch (SelectedBingoMode)
			{
				case BingoGameMode.BINGO:
				case BingoGameMode.TOMBOLA:
					o.PutUtfString("reconnectToRoom", (PersistentSingleton<GameController>.Instance.CurrentScene as BingoGameScene).RoomName);
					break;
				case BingoGameMode.BINGO75:
					o.PutUtfString("reconnectToRoom", (PersistentSingleton<GameController>.Instance.CurrentScene as TaldaRio.Bingo.Bingo75GameScene).RoomName);
					break;
				default:
					o.PutUtfString("reconnectToRoom", (PersistentSingleton<GameController>.Instance.CurrentScene as BingoGameScene).RoomName);
					break;
			}
		} else if (PersistentSingleton<GameController>.Instance.CurrentScene.IsLobby)
		{
			o.PutUtfString("reconnectToRoom", "lobby");
		}
		return SendExtensionRequest(CreateExtensionRequest("lobby.clientready", o));
	}

	/// <summary>
	/// Both 4:3 and 3:4 count, so portrait and landscape tablets match. With no current scene, it
	/// returns false.
	/// </summary>
	public override bool IsSquareDevice()
	{
		var currentScene = PersistentSingleton<GameController>.Instance.CurrentScene;
		return currentScene != null
			&& (currentScene.AspectRatio == ScreenAspectRatio.Ratio4X3
				    || currentScene.AspectRatio == ScreenAspectRatio.Ratio3X4);
	}

	protected override IShouter SpawnShouter()
	{
		return Singleton<BingoShouter>.Instance;
	}

	/// <summary>
	/// At most one queued call goes out per frame, and only when the scene step passes
	/// lastStepSent. For example, with lastStepSent 4 and step 5, one call is sent and lastStepSent
	/// becomes 5. Further calls wait for step 6 unless the response timeout, measured from the last
	/// sent event, elapses first.
	/// </summary>
	protected override void OnUpdate ()
	{
		base.OnUpdate ();
		if (this.queueCalls.Count == 0) return;

		if (this.bingo75GameScene == null) this.bingo75GameScene = PersistentSingleton<GameController>.GetInstance().CurrentScene as Bingo75GameScene;
		if (this.bingo75GameScene != null)
		{
			var step = this.bingo75GameScene.GetStep();
			if (lastStepSent < step)
			{
				SendNextRequest(step, this.queueCalls.Dequeue());
				lastStepSent = step;
			}
			else if (TimeUtils.CurrentTimeMillis() - GetLastEventSentTime() > TaldaRio.Settings.SettingsGroup<BingoGameServerSettings, BingoGameServerSettingsChangedEvent>.Instance.Bingo75MaxEventResponseTimeout)
			{
				PSLog.E (BingoLogCategories.Bingo75, true).Invoke (PSLog.Format(BingoLogCategories.Bingo75, "TimeOutReceivengEventResponse (laststep: {0}, currentstep: {1}", lastStepSent, step));
				// On timeout, pending calls are discarded and the scene is asked to refresh its
				// player status.
				ResetQueueCalls ();
				this.bingo75GameScene.UpdatePlayerStatus (true);
			}
		}
	}

	/// <summary>
	/// Drops all pending calls and rewinds the step, time and waiting flag, so the next queued call
	/// is sent on the first update with a step of 0 or more.
	/// </summary>
	public void ResetQueueCalls ()
	{
		PSLog.L(BingoLogCategories.Bingo75, true).Invoke(PSLog.Format(BingoLogCategories.Bingo75, "RESETQUEUECALLS. CALLS REMAINING REMOVED: {0}", this.queueCalls.Count));
		this.queueCalls.Clear();
		this.lastStepSent = -1;
		this.lastEventSentTime = 0;
		this.EventWaitingResponse = false;
	}

	public long GetLastEventSentTime()
	{
		return this.lastEventSentTime;
	}

	/// <summary>
	/// Non-status calls mark the client as waiting and stamp the send time that OnUpdate uses for
	/// the timeout.
	/// </summary>
	private void SendNextRequest(int step, Pair<string, ISFSObject> call)
	{
		if (call.First != "bingo75.playerStatus")
		{
			this.EventWaitingResponse = true;
			this.lastEventSentTime = TimeUtils.CurrentTimeMillis();
		}

		// Merge the consecutive queued mark number events (up to ten more) into one only and send it
		if (!IsInRookieRoom() && call.First == "bingo75.markNumber" && queueCalls.Count > 0 && queueCalls.Peek().First == "bingo75.markNumber")
		{
			// Pairs are flattened as number, card. For example, queued marks (5, card 0), (12,
			// card 1) and (40, card 0) are sent as one "bingo75.markNumbers" call with [5, 0, 12,
			// 1, 40, 0]. Rookie rooms keep them separate.
			var numberCards = new List<int>();
			var obj = SFSObject.NewInstance();
			numberCards.Add(call.Second.GetInt("number"));
			numberCards.Add(call.Second.GetInt("card"));
			for (var i = 10; queueCalls.Count > 0 && queueCalls.Peek().First == "bingo75.markNumber" && i > 0; --i)
			{
				var call2 = queueCalls.Dequeue();
				numberCards.Add(call2.Second.GetInt("number"));
				numberCards.Add(call2.Second.GetInt("card"));
			}
			obj.PutIntArray("numberCards", numberCards.ToArray());
			call = new Pair<string, ISFSObject>("bingo75.markNumbers", obj);
		}

		// Add the current step
		call.Second.PutInt("step", step);

		// add lag simulation to all following events if admin toggle is on
		if (IsPlayerAdmin () && TaldaRio.Settings.SettingsGroup<BingoGameServerSettings, BingoGameServerSettingsChangedEvent>.Instance.Bingo75LagSimulationActive) {
			call.Second.PutBool ("lagSimulation", true);
		}

		PSLog.L(BingoLogCategories.Bingo75, true).Invoke(PSLog.Format(BingoLogCategories.Bingo75, "SEND NEXT REQUEST: step: {0}, call: {1} --> {2}", () => new object[]{step, call.First, call.Second.GetDump(true)}));
		smartfox.Send(CreateExtensionRequest(call.First, call.Second, GetLastJoinedRoom()));
	}

	/// <summary>
	/// All Bingo75 gameplay requests pass through here instead of being sent directly, so their
	/// send order is paced by OnUpdate.
	/// </summary>
	private void AddEventToQueue(string name, ISFSObject parameters)
	{
		queueCalls.Enqueue(new Pair<string, ISFSObject>(name, parameters), name.Equals("bingo75.callBingo"));
		PSLog.L(BingoLogCategories.Bingo75, true).Invoke(PSLog.Format(BingoLogCategories.Bingo75, "ADD EVENT TOQUEUE: call: {0} --> {1}", () => new object[]{name, parameters.GetDump(true)}));
	}

	// --------------------------------------------
	// Client REQUESTS
	// --------------------------------------------
	public void RequestBingo75AddPlayer(int amountOfCards)
	{
		var dataObj = new SFSObject();
		dataObj.PutInt("amountOfCards", amountOfCards);
		AddEventToQueue("bingo75.addPlayer", dataObj);
	}

	public void RequestBingo75MarkNumber(int number, int card = -1)
	{
		var dataObj = new SFSObject();
		dataObj.PutInt("number", number);
		dataObj.PutInt("card", card);
		AddEventToQueue("bingo75.markNumber", dataObj);
	}

	public void RequestBingo75CallBingo(int card)
	{
		var dataObj = new SFSObject();
		dataObj.PutInt("card", card);
		AddEventToQueue("bingo75.callBingo", dataObj);
	}

	/// <summary>
	/// Bypasses the queue and is sent immediately, with no step attached.
	/// </summary>
	public void RequestBingo75PlayerStatus()
	{
		var dataObj = new SFSObject();
		smartfox.Send(CreateExtensionRequest("bingo75.playerStatus", dataObj, GetLastJoinedRoom()));
	}

	/// <summary>
	/// "number" and "card" are included only when non-negative, so the defaults of -1 send just the
	/// uid.
	/// </summary>
	public void RequestBingo75PowerUp(string uid, int number = -1, int card = -1)
	{
		var dataObj = new SFSObject();
		dataObj.PutUtfString("uid", uid);
		if (number >= 0) dataObj.PutInt("number", number);
		if (card >= 0) dataObj.PutInt("card", card);
		AddEventToQueue("bingo75.powerUp", dataObj);

		// Wait for power up response (no matter the response was positive or negative!!)
		if (bingo75GameScene != null
			&& TaldaRio.Settings.SettingsGroup<BingoGameServerSettings, BingoGameServerSettingsChangedEvent>.Instance.Bingo75WaitForPowerUpResponseActive)
		{
			bingo75GameScene.WaitForPowerUpResponse(true);
		}
	}

	public void RequestBingo75PowerUpReset()
	{
		var dataObj = new SFSObject();
		AddEventToQueue("bingo75.powerUpReset", dataObj);
	}

	// --------------------------------------------
	// SERVER RESPONSES
	// --------------------------------------------
	public List<Bingo75Pattern> GetBingo75RoomPatterns()
	{
		var ret = SFSObjectWrapper<Bingo75Pattern>.CreateFromArray(GetGameRoomVariablesArray("patterns"));
		return ret;
	}

	/// <summary>
	/// Rebuilt when the cache is empty or forced. Each power-up's order is its index in the room
	/// variable array. If the array is missing, the previous cache, possibly null, is returned.
	/// Duplicate Uids make ToDictionary throw.
	/// </summary>
	public Dictionary<string, Bingo75PowerUp> GetCachedRoomPowerUps (bool force=false)
	{
		if (cachedRoomPowerUps == null || force) {
			var arrPowerUps = GetGameRoomVariablesArray ("powerUps");
			if (arrPowerUps != null) {
				List<Bingo75PowerUp> powerUps = SFSObjectWrapper<Bingo75PowerUp>.CreateFromArray(arrPowerUps);
				if (powerUps != null) {
					for (int i = 0; i < powerUps.Count; i++) {
						powerUps[i].SetOrderPowerUp(i);
					}
					cachedRoomPowerUps = powerUps.ToDictionary(x => x.Uid);
				}
			}
		}
		return cachedRoomPowerUps;
	}

	/// <summary>
	/// Setting the cache to null makes the next GetCachedRoomPowerUps call rebuild it from room
	/// variables.
	/// </summary>
	public void ClearCachedRoomPowerUps()
	{
		if (cachedRoomPowerUps != null)
		{
			cachedRoomPowerUps.Clear();
		}
		cachedRoomPowerUps = null;
	}

	/// <summary>
	/// Does nothing unless the data holds a "bingo" table with a "roomName" key. Any "extraParams"
	/// table is converted to JSON and then to an SFSObject. The join request is sent only once the
	/// loading popup's callback runs.
	/// </summary>
	public override void RoomPlay(Hashtable roomPlayData)
	{
		if (!roomPlayData.ContainsKey("bingo"))
			return;

		Hashtable bingoData = roomPlayData.GetHash("bingo", new Hashtable());
		if (!bingoData.ContainsKey("roomName"))
			return;

		string roomName = bingoData.GetString("roomName", "madrid");
		bool unlockGlobalUsers = bingoData.GetBool("unlockGlobalUsers", false);
		bool queue = bingoData.GetBool("queue", false);

		SFSObject parameters = RequestRoomJoinParameters(roomName, null, unlockGlobalUsers, queue);
		if (bingoData.ContainsKey("extraParams")) {
			parameters.PutSFSObject("extraParams",  SFSObject.NewFromJsonData(bingoData.GetHash("extraParams", new Hashtable()).ToJSONString()));
		}

		PersistentSingleton<Traveler, ShowInHierarchy>.Instance.ShowLoadingPopup(() => 
			{
				SendExtensionRequest(CreateExtensionRequest("room.join", parameters));
			});
	}

	/// <summary>
	/// The mode name is lowercased, so a LastGameMode named "Bingo" is reported as "bingo".
	/// </summary>
	public override Hashtable GameDefaultClientData()
	{
		var ht = new Hashtable();
		ht["mode"] = LastGameMode.Name.ToLower();
		return ht;
	}
}
