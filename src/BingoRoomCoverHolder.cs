/*
 * Runs a bingo lobby that switches between a game-mode selector view and a scrolling grid of room
 * covers. Theme handling asks the server for room modes; the modes reply enables matching game
 * modes, wires the three selector buttons, and builds a preload gate that applies the lobby theme
 * once background and mode images have downloaded. Picking a mode requests a room list. The list
 * reply is parked in PendingRoomListResult and unpacked in OnUpdate on a later frame, then
 * filtered, sorted and poured into the grid. While the covers view is shown, OnUpdate polls the
 * list again on a timer. Touching a cover joins the room, opens a popup or starts an unlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bingo;
using Bingo.Settings;
using Facebook.Unity;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using TaldaRio.Jobs;
using static TaldaRio.UI.UITypes;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;

public class BingoRoomCoverHolder : Node
{
	public enum PageTypes
	{
		Lobby,
		Lounge
	}

	private BingoGameClient bingoGameClient;

	private bool hasReceivedRooms;

	/// <summary>
	/// Set just before a join request is sent and cleared only by OnAbortJoin, so repeated cover
	/// taps cannot start a second join while one is pending.
	/// </summary>
	private bool waitingForRoomJoin;

	/// <summary>
	/// Read from settings in OnAwake rather than being a constant; it is the polling period in
	/// seconds used by OnUpdate.
	/// </summary>
	private float ROOM_UPDATE_INTERVAL_S;

	/// <summary>
	/// Minimum cell count for the first grid build, so a short first list still fills the layout
	/// with hidden spare cells.
	/// </summary>
	private const int DEFAULT_COVER_AMOUNT = 14;

	private float roomRefreshDelta;

	private string bestRoom;

	/// <summary>
	/// Holds the latest room.list reply until OnUpdate processes it; a newer reply simply
	/// overwrites an unprocessed one.
	/// </summary>
	private ServerCommand PendingRoomListResult;

	public Shader StencilContentShader;

	public string ScrollToRoom = string.Empty;

	private List<string> receivedModes = new List<string>(3);

	private Transform RoomCoversLayout;

	private bool RoomCoversLayoutActive;

	private Transform Movable;

	private Transform TopBar;

	private Transform LeftButtons;

	private RemoteSprite BackgroundImage;

	private RemoteSprite ModeBackgroundImage;

	private BingoModeSelectorButtonWidget buttonBingo90;

	private BingoModeSelectorButtonWidget buttonTombola;

	private BingoModeSelectorButtonWidget buttonBingo75;

	private Button buttonBackToLobby;

	/// <summary>
	/// True when this screen opened after a game scene; the first processed room list then snaps
	/// straight to the covers view instead of animating.
	/// </summary>
	private bool fromGame;

	/// <summary>
	/// Cleared on every mode change and set again by UpdateRooms; ActiveRoomCoversLayout refuses to
	/// run while it is false.
	/// </summary>
	private bool hasRooms;

	/// <summary>
	/// Controls who knocks the preload gate's final slot: set early by OnReceivedRoomModes on a
	/// fresh lobby, otherwise set by the first UpdateRooms.
	/// </summary>
	private bool hasInitialRoomList;

	private MultiGate preLoadGate;

	private bool roomModesInitiated;

	public RowContainer RoomContainer { get; private set; }

	public List<BingoRoom> RoomList { get; private set; }

	public bool SelectorsMoving
	{
		get
		{
			// True if any of the three selector buttons exists and is animating; a null button
			// counts as not moving.
			if (!(buttonBingo90 != null) || !buttonBingo90.IsMoving)
			{
				if (!(buttonTombola != null) || !buttonTombola.IsMoving)
				{
					return buttonBingo75 != null && buttonBingo75.IsMoving;
				}
				return true;
			}
			return true;
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		Scene.HideMiniGame();
		RoomList = new List<BingoRoom>();
		bingoGameClient = gameClient as BingoGameClient;
		RoomContainer = GetChildWidget<RowContainer>("RowContainer");
		// Starting the delta at the full interval makes the first eligible OnUpdate request a room
		// list without waiting a whole period.
		ROOM_UPDATE_INTERVAL_S = TaldaRio.Settings.SettingsGroup<BingoGameServerSettings, BingoGameServerSettingsChangedEvent>.Instance.RoomsListRequestTime;
		roomRefreshDelta = ROOM_UPDATE_INTERVAL_S;
		GameController.RegisterUpdateCallback(this);
		RoomCoversLayout = GetChildTransform("RoomCoversLayout");
		Movable = GetChildTransform("Movable");
		TopBar = GetChildTransform("LobbyInfoBar");
		ModeBackgroundImage = GetChildWidget<RemoteSprite>("ModeBackgroundImage");
	}

	protected override void OnStart()
	{
		base.OnStart();
		Init();
	}

	protected override void OnDie()
	{
		StopAllCoroutines();
		if (RoomCoversLayoutActive)
		{
			Scene.ShowMiniGame();
		}
		base.OnDie();
		GameController.UnregisterUpdateCallback(this);
	}

	public void Init()
	{
		// Removing before adding keeps a repeated Init from registering the theme handler twice.
		CurrentScene.OnHandleTheme -= OnHandleTheme;
		CurrentScene.OnHandleTheme += OnHandleTheme;
		TopBar = CurrentScene.GetChildTransform("LobbyInfoBar");
		LeftButtons = CurrentScene.GetChildTransform("LeftButtonGroup");
		BackgroundImage = CurrentScene.GetChildWidget<RemoteSprite>("Background");
		RoomContainer.OnCellInit = OnCellInit;
		RoomContainer.OnInitFinished = OnInitFinished;
		RoomContainer.SpawnRate = 0;
		buttonBackToLobby = CurrentScene.GetChildButton("ButtonBackToLobby");
		buttonBackToLobby.Map(delegate(Button b)
		{
			b.OnTouched -= delegate
			{
				ActiveModeButtonGroupLayout();
			};
			b.OnTouched += delegate
			{
				ActiveModeButtonGroupLayout();
			};
		});
		// SkipAutoRoomList suppresses the return-from-game path; it is cleared below, so it
		// affects only this one Init.
		if (!bingoGameClient.SkipAutoRoomList && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType == Scene.SceneType.Game)
		{
			fromGame = true;
		}
		else
		{
			// A fresh lobby starts on the mode selector; a return from a game waits for its room
			// list and then forces the covers view.
			ForceModeButtonGroupLayout();
		}
		bingoGameClient.SkipAutoRoomList = false;
	}

	private void SetButtons()
	{
		// Each button selects its mode and requests rooms when touched, and opens the covers view
		// when it fires OnActivation.
		buttonBingo90 = ((Component)GetChildTransform("ButtonBingo90")).GetComponent<BingoModeSelectorButtonWidget>().Map(delegate(BingoModeSelectorButtonWidget w)
		{
			w.OnTouched += delegate
			{
				SelectBingoGameMode(BingoGameClient.BingoGameMode.BINGO);
				CampaignManager.KnockLobbyModes();
			};
			w.OnActivation += ActiveRoomCoversLayout;
		});
		buttonTombola = ((Component)GetChildTransform("ButtonTombola")).GetComponent<BingoModeSelectorButtonWidget>().Map(delegate(BingoModeSelectorButtonWidget w)
		{
			w.OnTouched += delegate
			{
				SelectBingoGameMode(BingoGameClient.BingoGameMode.TOMBOLA);
				CampaignManager.KnockLobbyModes();
			};
			w.OnActivation += ActiveRoomCoversLayout;
		});
		buttonBingo75 = ((Component)GetChildTransform("ButtonBingo75")).GetComponent<BingoModeSelectorButtonWidget>().Map(delegate(BingoModeSelectorButtonWidget w)
		{
			w.OnTouched += delegate
			{
				SelectBingoGameMode(BingoGameClient.BingoGameMode.BINGO75);
				CampaignManager.KnockLobbyModes();
			};
			w.OnActivation += ActiveRoomCoversLayout;
		});
		// The default mode's button takes the centre slot and the other two take left and right,
		// e.g. TOMBOLA gives Tombola centre, Bingo90 left, Bingo75 right.
		switch (bingoGameClient.GetDefaultGameMode(BingoGameClient.BingoGameMode.BINGO))
		{
		case BingoGameClient.BingoGameMode.BINGO:
			buttonBingo90.SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition.Center);
			buttonTombola.SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition.Left);
			buttonBingo75.SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition.Right);
			break;
		case BingoGameClient.BingoGameMode.TOMBOLA:
			buttonTombola.SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition.Center);
			buttonBingo90.SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition.Left);
			buttonBingo75.SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition.Right);
			break;
		case BingoGameClient.BingoGameMode.BINGO75:
			buttonBingo75.SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition.Center);
			buttonBingo90.SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition.Left);
			buttonTombola.SetPosition(BingoModeSelectorGroupWidget.ButtonGroupPosition.Right);
			break;
		}
	}

	private bool OnHandleTheme(ref MultiGate gate)
	{
		// A one-slot gate is stored first so that preLoadGate is non-null and OnUpdate can start
		// polling; OnReceivedRoomModes replaces it with the real gate.
		Singleton<ThemeManager, SingletonNoFeatures>.Instance.SetGate(1);
		preLoadGate = new MultiGate(1);
		if (bingoGameClient != null)
		{
			bingoGameClient.RequestRoomModes();
		}
		return true;
	}

	private void ForceRoomCoversLayout()
	{
		// Snaps to the covers view with no animation: the selector area moves one screen width
		// left, the top bar rises 180, the left buttons move to x 0, and the covers sit at x 0
		// scrolled to the start.
		BackgroundImage.SetOpacity(0f);
		buttonBackToLobby.Enable();
		Movable.Map(delegate(Transform t)
		{
			t.position = new Vector2(0f - CurrentScene.MainCamera.ScreenExtents.width, t.localPosition.y);
		});
		TopBar.Map(delegate(Transform t)
		{
			t.localPosition = new Vector2(0f, 180f);
		});
		LeftButtons.Map(delegate(Transform t)
		{
			t.localPosition = new Vector2(0f, 0f);
		});
		RoomCoversLayout.Map(delegate(Transform t)
		{
			t.position = new Vector2(0f, t.position.y);
			RoomContainer.SnapTo(0);
		});
		RoomCoversLayoutActive = true;
	}

	private void ForceModeButtonGroupLayout()
	{
		// Waits four frames before snapping to the selector view: covers one screen width off to
		// the right, top bar at 0, left buttons at -180, and the mini game shown again.
		this.WaitForFramesAndExec(4, delegate
		{
			buttonBackToLobby.Disable();
			BackgroundImage.SetOpacity(1f);
			Movable.Map(delegate(Transform t)
			{
				t.position = new Vector2(0f, 0f);
			});
			TopBar.Map(delegate(Transform t)
			{
				t.localPosition = new Vector2(0f, 0f);
			});
			RoomCoversLayout.Map(delegate(Transform t)
			{
				RoomContainer.SnapTo(0);
				t.position = new Vector2(CurrentScene.MainCamera.ScreenExtents.width, t.position.y);
			});
			LeftButtons.Map(delegate(Transform t)
			{
				t.localPosition = new Vector2(-180f, 0f);
			});
			RoomCoversLayoutActive = false;
			Scene.ShowMiniGame();
			Button button = GetButton("BingoDailyBonusButton(Clone)");
			// The daily bonus tutorial opens only if the button exists and is enabled, the lobby
			// tutorial has been shown, and the daily bonus tutorial has not.
			if (button != null && !Bingo.Settings.BingoUserSettings.DailyBonusTutorialShown && Bingo.Settings.BingoUserSettings.LobbyTutorialShown && !button.Disabled)
			{
				BingoTutorialUtils component = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GetComponent<BingoTutorialUtils>();
				component.OpenLobbyExtraFeaturesTutorial(new string[1] { "BingoDailyBonusButton(Clone)" });
			}
		});
	}

	private void ActiveRoomCoversLayout()
	{
		// Returns early until a room list has arrived for the current mode, and does nothing if
		// the covers view is already up.
		if (!hasRooms || RoomCoversLayoutActive)
		{
			return;
		}
		Scene.HideMiniGame();
		// Every animated element first stops its running actions, so switching views
		// mid-transition does not leave two moves fighting.
		BackgroundImage.StopAllActions();
		BackgroundImage.RunAction(NodeActionFadeOut.Create(1f, Interpolator.Exp5Out));
		Movable.Map(delegate(Transform t)
		{
			Node movableNode = t.GetOrAddComponent<Node>();
			movableNode.StopAllActions();
			movableNode.RunAction(NodeActionMoveTo.Create(1f, new Vector2(0f - CurrentScene.MainCamera.ScreenExtents.width, 0f), absolut: true, Interpolator.Exp5Out));
		});
		TopBar.Map(delegate(Transform t)
		{
			Node orAddComponent = t.GetOrAddComponent<Node>();
			orAddComponent.StopAllActions();
			orAddComponent.RunAction(NodeActionMoveTo.Create(0.5f, new Vector2(0f, 180f), absolut: false, Interpolator.Exp5Out));
		});
		RoomCoversLayout.Map(delegate(Transform t)
		{
			Node orAddComponent = t.GetOrAddComponent<Node>();
			orAddComponent.StopAllActions();
			RoomContainer.SnapTo(0);
			// The back button is enabled and the lobby background reapplied only once the covers
			// finish sliding in, so the user cannot go back during the slide.
			orAddComponent.RunAction(NodeActionMoveTo.Create(1f, new Vector2(0f, t.position.y), absolut: true, Interpolator.Exp5Out).OnFinish(delegate
			{
				buttonBackToLobby.Enable();
				UpdateLobbyBackground();
			}));
		});
		LeftButtons.Map(delegate(Transform t)
		{
			Node orAddComponent = t.GetOrAddComponent<Node>();
			orAddComponent.StopAllActions();
			orAddComponent.RunAction(NodeActionMoveTo.Create(0.5f, new Vector2(0f, t.localPosition.y), absolut: false, Interpolator.Exp5Out));
		});
		RoomCoversLayoutActive = true;
	}

	private void ActiveModeButtonGroupLayout()
	{
		// Animated reverse of ActiveRoomCoversLayout; it has no guard, so it runs even when the
		// selector view is already shown.
		BackgroundImage.StopAllActions();
		BackgroundImage.RunAction(NodeActionFadeIn.Create(1.2f, Interpolator.Exp5In));
		buttonBackToLobby.Disable();
		Movable.Map(delegate(Transform t)
		{
			Node movableNode = t.GetOrAddComponent<Node>();
			movableNode.StopAllActions();
			movableNode.RunAction(NodeActionMoveTo.Create(1f, new Vector2(0f, 0f), true, Interpolator.Exp5Out).OnFinish(delegate
			{
				Button button = GetButton("BingoDailyBonusButton(Clone)");
				if (button != null && !BingoUserSettings.DailyBonusTutorialShown && BingoUserSettings.LobbyTutorialShown && !button.Disabled)
				{
					BingoTutorialUtils component = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GetComponent<BingoTutorialUtils>();
					component.OpenLobbyExtraFeaturesTutorial(new string[1] { "BingoDailyBonusButton(Clone)" });
				}
			}));
		});
		TopBar.Map(delegate(Transform t)
		{
			Node topBarNode = t.GetOrAddComponent<Node>();
			topBarNode.StopAllActions();
			topBarNode.RunAction(NodeActionMoveTo.Create(0.5f, new Vector2(0f, 0f), absolut: false, Interpolator.Exp5Out));
		});
		RoomCoversLayout.Map(delegate(Transform t)
		{
			Node orAddComponent = t.GetOrAddComponent<Node>();
			orAddComponent.StopAllActions();
			// The covers leave to the right from their current scroll offset: target x is screen
			// width plus content width times horizontal scroll position, e.g. width 10, content
			// 30, scroll 0.5 gives 25.
			orAddComponent.RunAction(NodeActionMoveTo.Create(1f, new Vector2(CurrentScene.MainCamera.ScreenExtents.width + RoomContainer.ScrollPanel.ContentBounds.size.x * RoomContainer.ScrollPanel.ScrollPosition.x, t.position.y), absolut: true, Interpolator.Exp5Out).OnFinish(delegate
			{
				// After the slide, the grid is scrolled back to the start and moved to exactly one
				// screen width, which is where ActiveRoomCoversLayout expects to find it.
				RoomContainer.SnapTo(0);
				t.position = new Vector2(CurrentScene.MainCamera.ScreenExtents.width, t.position.y);
			}).OnEnd(delegate
			{
				Scene.ShowMiniGame();
			}));
		});
		LeftButtons.Map(delegate(Transform t)
		{
			Node orAddComponent = t.GetOrAddComponent<Node>();
			orAddComponent.StopAllActions();
			orAddComponent.RunAction(NodeActionMoveTo.Create(0.5f, new Vector2(-180f, t.localPosition.y), absolut: false, Interpolator.Exp5Out));
		});
		RoomCoversLayoutActive = false;
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// No list processing or polling happens while a selector button animates; a parked reply
		// waits for the movement to end.
		if (SelectorsMoving)
		{
			return;
		}
		bool processed = ProcessRoomList();
		// A frame that processed a list skips the timer, since ProcessRoomList already reset it;
		// polling also waits until OnHandleTheme has created a gate.
		if (processed || preLoadGate == null)
		{
			return;
		}
		if (!RoomCoversLayoutActive)
		{
			// The timer is held at zero on the selector view, which also cancels any refresh
			// requested through RefreshRoomList while that view is shown.
			roomRefreshDelta = 0f;
			return;
		}
		roomRefreshDelta += Time.deltaTime;
		if (roomRefreshDelta >= ROOM_UPDATE_INTERVAL_S && (bool)bingoGameClient)
		{
			bingoGameClient.RequestRoomList();
			roomRefreshDelta = 0f;
		}
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		// Both a join error and a generic "error" event go to OnAbortJoin; it acts only when a
		// join is pending.
		SubscribeToServerEvent(SFSEvent.ROOM_JOIN_ERROR, OnAbortJoin);
		SubscribeToServerEvent("error", OnAbortJoin);
		SubscribeToServerEvent("room.modes", OnReceivedRoomModes);
		SubscribeToServerEvent("room.rookie", OnReceivedRookieJoin);
		SubscribeToServerEvent("room.list", OnReceivedRoomList);
		SubscribeToServerEvent("room.unlock", OnReceivedRoomUnlock);
		SubscribeToServerExtension("store.buy", OnReceivedBuy);
		SubscribeToServerExtension("store.itemsByEquipmentType", OnReceivedItemsByEquipmentType);
		SubscribeToServerExtension("lobby.onRewardAction", OnReceivedRewardAction);
	}

	protected void OnAbortJoin(ServerCommand command)
	{
		if (waitingForRoomJoin)
		{
			// Clearing the flag lets the user tap a cover again, and the refresh shows any room
			// state that changed.
			waitingForRoomJoin = false;
			RefreshRoomList();
		}
	}

	private void SelectBingoGameMode(BingoGameClient.BingoGameMode mode)
	{
		// hasRooms is cleared before the request, so the covers view cannot open on the previous
		// mode's rooms until UpdateRooms handles the new list.
		hasRooms = false;
		bingoGameClient.SetBingoMode(mode);
		bingoGameClient.RequestRoomList();
		UpdateModeRemoteBackground();
	}

	private void OnReceivedRookieJoin(ServerCommand command)
	{
	}

	private void OnCellInit(GameObject cellContent, int col, int row, int pos)
	{
		RoomCoverWidget coverWidget = cellContent.GetComponent<RoomCoverWidget>();
		if ((bool)coverWidget)
		{
			// Assigning rather than adding keeps a single touch handler when a cell is initialised
			// more than once.
			coverWidget.OnTouched = delegate
			{
				OnRoomCoverTouched(coverWidget);
			};
		}
	}

	public static string GetBackgroundSceneName(PageTypes page, BingoGameClient.BingoGameMode mode = BingoGameClient.BingoGameMode.NONE)
	{
		// With mode NONE only the page name is used; for example Lobby gives "lobby", and Lounge
		// with TOMBOLA gives "lounge/tombola".
		return (mode == BingoGameClient.BingoGameMode.NONE) ? page.ToString().ToLowerInvariant() : $"{page.ToString().ToLowerInvariant()}/{mode.ToString().ToLowerInvariant()}";
	}

	public static string GetBackgroundPath(PageTypes page, BingoGameClient.BingoGameMode mode)
	{
		return Singleton<ThemeManager, SingletonNoFeatures>.Instance.GetBackgroundPath(GetBackgroundSceneName(page, mode));
	}

	private void UpdateModeRemoteBackground()
	{
		// Does nothing when the scene has no mode background child.
		if (!(ModeBackgroundImage == null))
		{
			ModeBackgroundImage.CacheType = DownloadController.CacheType.Version;
			ModeBackgroundImage.SetSprite(GetBackgroundPath(PageTypes.Lounge, bingoGameClient.SelectedBingoMode));
		}
	}

	private void UpdateLobbyTheme()
	{
		buttonBingo90.UpdateRemoteSprite();
		buttonTombola.UpdateRemoteSprite();
		buttonBingo75.UpdateRemoteSprite();
		UpdateLobbyBackground();
	}

	private void UpdateLobbyBackground()
	{
		Singleton<ThemeManager, SingletonNoFeatures>.Instance.ApplyRemoteBackgroundTo(((Component)BackgroundImage).gameObject, GetBackgroundSceneName(PageTypes.Lobby));
	}

	private void OnInitFinished()
	{
		RoomContainer.SnapTo(0);
	}

	protected virtual void OnReceivedRoomModes(ServerCommand command)
	{
		BaseEvent smartFoxEvent = command.SmartFoxEvent;
		SFSObject parameters = (SFSObject)smartFoxEvent.Params["params"];
		// A reply without "modes" yields an empty list, which disables every game mode.
		receivedModes = parameters.GetStringArray("modes", new string[0]).ToList();
		List<GameMode> gameModes = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameModes;
		List<GameMode> list = new List<GameMode>();
		foreach (GameMode item in gameModes)
		{
			if (receivedModes.Contains(item.Name))
			{
				item.SetEnable(true);
				list.Add(item);
			}
			else
			{
				item.SetEnable(false);
			}
		}
		SetButtons();
		buttonBingo90.Map(delegate(BingoModeSelectorButtonWidget b)
		{
			b.RefreshMode();
		});
		buttonBingo75.Map(delegate(BingoModeSelectorButtonWidget b)
		{
			b.RefreshMode();
		});
		buttonTombola.Map(delegate(BingoModeSelectorButtonWidget b)
		{
			b.RefreshMode();
		});
		// Slot count: three fixed background downloads, one image per enabled mode, and one
		// room-list slot. With three enabled modes the gate needs 7 knocks before UpdateLobbyTheme
		// runs.
		preLoadGate = new MultiGate(4 + list.Count, delegate
		{
			UpdateLobbyTheme();
		});
		// On a return from a game the last selected mode, or BINGO if there was none, is requested
		// again; its first UpdateRooms knocks the room-list slot.
		if (bingoGameClient.LastGameMode != null && fromGame)
		{
			SelectBingoGameMode(bingoGameClient.SelectedBingoMode);
		}
		else if (fromGame)
		{
			SelectBingoGameMode(BingoGameClient.BingoGameMode.BINGO);
		}
		else
		{
			// A fresh lobby knocks the room-list slot at once. Setting hasInitialRoomList also
			// lets the next room list slide the covers view in.
			hasInitialRoomList = true;
			preLoadGate.Knock();
		}
		DownloadController downloadController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().DownloadController;
		// Each download callback knocks once, so a background theme waits for all of these
		// downloads to report back.
		downloadController.DownloadImage(GetBackgroundPath(PageTypes.Lounge, BingoGameClient.BingoGameMode.TOMBOLA), DownloadController.CacheType.Version, null, delegate
		{
			preLoadGate.Knock();
		}, tryLocalizedUrl: false, DownloadController.FileType.texture);
		downloadController.DownloadImage(GetBackgroundPath(PageTypes.Lounge, BingoGameClient.BingoGameMode.BINGO), DownloadController.CacheType.Version, null, delegate
		{
			preLoadGate.Knock();
		}, tryLocalizedUrl: false, DownloadController.FileType.texture);
		downloadController.DownloadImage(GetBackgroundPath(PageTypes.Lobby, BingoGameClient.BingoGameMode.NONE), DownloadController.CacheType.Version, null, delegate
		{
			preLoadGate.Knock();
		}, tryLocalizedUrl: false, DownloadController.FileType.texture);
		int loadedCount = 0;
		foreach (GameMode mode in list)
		{
			downloadController.DownloadImage(mode.RemoteResource, DownloadController.CacheType.Version, null, delegate
			{
				preLoadGate.Knock();
				loadedCount++;
			}, tryLocalizedUrl: false, DownloadController.FileType.PriorityHigh);
		}
	}

	protected virtual void OnReceivedRoomList(ServerCommand command)
	{
		PendingRoomListResult = command;
	}

	private bool IsRoomValid(BingoRoom room)
	{
		if (room.GetRoomType() != BingoGameClient.BingoGameMode.NONE && room.IsValid)
		{
			return room.IsActive;
		}
		return false;
	}

	private bool ProcessRoomList()
	{
		// Returns false without consuming the reply when the object is inactive, so the reply
		// stays parked until it can be shown.
		if (!gameObject.IsActive() || PendingRoomListResult == null)
		{
			return false;
		}
		BaseEvent smartFoxEvent = PendingRoomListResult.SmartFoxEvent;
		SFSObject parameters = (SFSObject)smartFoxEvent.Params["params"];
		// A reply for the "tournaments" zone is left parked and skipped each frame until another
		// reply replaces it.
		if (parameters.GetString("zone", string.Empty).Equals("tournaments"))
		{
			return false;
		}
		ISFSArray array = parameters.GetArray("rooms", null);
		bestRoom = parameters.GetString("bestRoomToJoin", string.Empty);
		if (array != null)
		{
			// Rooms are filtered by IsRoomValid and then sorted by BingoRoom.PreferedSort, which
			// receives the server's bestRoomToJoin name.
			List<BingoRoom> list = SFSObjectWrapper<BingoRoom>.EnumerateFromArray(array).Where(IsRoomValid).ToList();
			list.Sort(BingoRoom.PreferedSort(bestRoom));
			UpdateRooms(list);
		}
		// The reply is consumed and the poll timer restarted even when "rooms" was missing, in
		// which case the grid is left unchanged.
		PendingRoomListResult = null;
		roomRefreshDelta = 0f;
		return true;
	}

	private void UpdateRooms(List<BingoRoom> rooms)
	{
		// An empty previous list counts as first, so the grid is built again rather than kept.
		bool isFirstList = RoomList == null || RoomList.Count == 0;
		RoomList = rooms ?? new List<BingoRoom>();
		bingoGameClient.Map(delegate(BingoGameClient x)
		{
			x.UpdateRoomList(RoomList);
		});
		if (isFirstList)
		{
			RoomContainer.Map(delegate(RowContainer x)
			{
				// The first build makes at least DEFAULT_COVER_AMOUNT cells, e.g. 9 rooms give 14
				// cells with 5 hidden, and 20 rooms give 20 cells.
				x.BuildGrid(Mathf.Max(DEFAULT_COVER_AMOUNT, RoomList.Count));
			});
		}
		else if (RoomList.Count > RoomContainer.Cells.Count)
		{
			RoomContainer.Map(delegate(RowContainer x)
			{
				x.Clear();
			});
			RoomContainer.Map(delegate(RowContainer x)
			{
				x.BuildGrid(RoomList.Count);
			});
		}
		RefreshRoomCoversData();
		hasRooms = true;
		// On a return from a game the first list snaps to the covers view; afterwards fromGame is
		// false, so later lists take the normal path.
		if (fromGame)
		{
			fromGame = false;
			UpdateModeRemoteBackground();
			ForceRoomCoversLayout();
		}
		else if (!RoomCoversLayoutActive && hasInitialRoomList)
		{
			// Same four-frame delay as the selector snap; ActiveRoomCoversLayout rechecks its
			// guard when it runs.
			this.WaitForFramesAndExec(4, delegate
			{
				ActiveRoomCoversLayout();
			});
		}
		if (!hasInitialRoomList)
		{
			hasInitialRoomList = true;
			preLoadGate.Map(delegate(MultiGate x)
			{
				x.Knock();
			});
		}
	}

	private void RefreshRoomCoversData()
	{
		// Cell i shows RoomList[i] with the best-room name; cells beyond the list are deactivated
		// rather than destroyed, so a longer list can reuse them.
		for (int i = 0; i < RoomContainer.Cells.Count; i++)
		{
			RoomContainer.Cells[i].Map(delegate(GameObject o)
			{
				RoomCoverWidget orAddComponent = o.GetOrAddComponent<RoomCoverWidget>();
				if (i < RoomList.Count)
				{
					if (!((Component)orAddComponent).gameObject.IsActive())
					{
						((Component)orAddComponent).gameObject.SetActive(value: true);
					}
					orAddComponent.UpdateCoverWidget(RoomList[i], bestRoom);
				}
				else if (((Component)orAddComponent).gameObject.IsActive())
				{
					((Component)orAddComponent).gameObject.SetActive(value: false);
				}
			});
		}
	}

	private void OnReceivedBuy(ISFSObject obj)
	{
		int id = obj.GetInt("id");
		// Only this item id triggers the refresh and purchase confirmation; other purchase replies
		// are ignored here.
		if (id == 3736)
		{
			RefreshRoomList();
			OpenPopup<PopupError>(delegate(PopupError p)
			{
				p.SetText(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupBingoBuyVIP.confirm"));
				p.SetFeedback(PopupError.FeedbackType.Ok);
			}, null, "PurchaseConfirm");
		}
	}

	private void OnReceivedRewardAction(ISFSObject obj)
	{
		RefreshRoomList();
	}

	protected void OnReceivedItemsByEquipmentType(ISFSObject obj)
	{
		// Only the "vip" zone is handled; ITEM unlocks in OnRoomCoverTouched request that zone,
		// and this reply opens the purchase popup.
		string zone = obj.GetString("zone", null);
		if (!zone.Equals("vip"))
		{
			return;
		}
		ISFSArray sFSArray = obj.GetSFSArray("items");
		foreach (SFSObject item in sFSArray)
		{
			int id = item.GetInt("id", 0);
			// Opens the purchase popup for the first item with this id, using its credit and coin
			// costs and required level, then stops scanning.
			if (id != 3736)
			{
				continue;
			}
			int costCredits = item.GetInt("costCredits");
			int costCoins = item.GetInt("costCoins");
			int requiredLevel = item.GetInt("requiredLevel");
			OpenPopup<PopupBingoBuyVIP>("Bingo/Prefabs/Popups", delegate(PopupBingoBuyVIP p)
			{
				p.Init(costCredits, costCoins, id, requiredLevel);
			});
			return;
		}
	}

	protected virtual void OnReceivedRoomUnlock(ServerCommand command)
	{
		RefreshRoomList();
	}

	public void RefreshRoomList()
	{
		// Setting the delta to the full interval makes the next polling frame in the covers view
		// request a new list immediately.
		roomRefreshDelta = ROOM_UPDATE_INTERVAL_S;
	}

	private void OnRoomCoverTouched(RoomCoverWidget roomCover)
	{
		if (roomCover == null)
		{
			return;
		}
		BingoRoom bingoRoom = roomCover.Room;
		if (bingoRoom.IsJoinable)
		{
			// A full room that is not in play still gets a join request with different flags,
			// alongside the room-full popup.
			if (bingoRoom.IsFull && !bingoRoom.IsPlaying)
			{
				bingoGameClient.RequestRoomJoin(bingoRoom, null, false, true, string.Empty);
				OpenPopup<PopupBingoRoomFull>("Bingo/Prefabs/Popups", delegate(PopupBingoRoomFull p)
				{
					p.Init(bingoRoom);
				});
			}
			else
			{
				// When the lobby card-buying preference is on, any room type except BINGO75 opens
				// the buy-cards popup instead of joining directly.
				if (Prefs.Get("IsFeatureBuyCardsFromLobbyActive", defaultValue: false) && bingoRoom.GetRoomType() != BingoGameClient.BingoGameMode.BINGO75)
				{
					OpenPopup<PopupBingoBuyCards>("Bingo/Prefabs/Popups", delegate(PopupBingoBuyCards p)
					{
						p.Init(bingoRoom, roomCover);
					});
					return;
				}
				if (waitingForRoomJoin)
				{
					return;
				}
				waitingForRoomJoin = true;
				// The room name and mode are stored on the client before the transition, and the
				// join request is sent only in the intro callback.
				bingoGameClient.RoomNameToJoin = bingoRoom.RoomName;
				bingoGameClient.SetBingoMode(bingoRoom.GetRoomType());
				PersistentSingleton<Traveler, ShowInHierarchy>.Instance.PerformIntro(new Traveler.TravelStyle(0, Color.black, false), delegate
				{
					bingoGameClient.RequestRoomJoin(bingoRoom, null, false, false, string.Empty);
				});
			}
		}
		else
		{
			UserVariables userVariables = gameClient.Player.UserVariables;
			switch (bingoRoom.UnlockTypeDef)
			{
			case BingoRoom.UnlockTypeDefEnum.COINS:
				// Coin and credit unlocks are posted only when the balance covers Unlockamount;
				// otherwise the tap does nothing, and a success reloads the list.
				if (userVariables.Coins >= bingoRoom.Unlockamount)
				{
					Singleton<UnlockRoomManager, SingletonNoFeatures>.Instance.PostUnlockBingoRoom(bingoRoom.RoomName, BingoRoom.UnlockTypeDefEnum.COINS, 0, delegate
					{
						RefreshRoomList();
					}, delegate
					{
					});
				}
				break;
			case BingoRoom.UnlockTypeDefEnum.CREDITS:
				if (userVariables.Credits >= bingoRoom.Unlockamount)
				{
					Singleton<UnlockRoomManager, SingletonNoFeatures>.Instance.PostUnlockBingoRoom(bingoRoom.RoomName, BingoRoom.UnlockTypeDefEnum.CREDITS, 0, delegate
					{
						RefreshRoomList();
					}, delegate
					{
					});
				}
				break;
			case BingoRoom.UnlockTypeDefEnum.INVITE_FRIENDS:
				FacebookController.EnsureLoggedIn(delegate
				{
					FBWrapper.AppRequest("Come play this great game!", null, null, null, null, null, null, delegate(IAppRequestResult result)
					{
						// The unlock is posted only for a request that was not cancelled and has
						// no error, passing the number of recipients; the raw response is logged
						// in every case.
						if (!result.Cancelled && StringUtils.IsNotValid(result.Error))
						{
							ShowMessage(Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupBingoInviteFriends.Message"), null, null, null, hasButton: true, null, autoClose: false, hasCloseButton: true);
							Singleton<UnlockRoomManager, SingletonNoFeatures>.Instance.PostUnlockBingoRoom(bingoRoom.RoomName, BingoRoom.UnlockTypeDefEnum.INVITE_FRIENDS, result.To.ToList().Count, delegate
							{
								RefreshRoomList();
							}, delegate(string e)
							{
								Debug.LogError(e);
							});
						}
						PSLog.L(CommonLogCategories.Facebook).Invoke(PSLog.Format("Facebook request response: {0}", result.RawResult));
					});
				}, "facebook.loginreminder", "PopupSystem.FacebookLoginReminder", silent: false);
				break;
			case BingoRoom.UnlockTypeDefEnum.ITEM:
				// Asks the server for "vip" items; the reply reaches
				// OnReceivedItemsByEquipmentType, which opens the purchase popup.
				gameClient.RequestItemsByEquipmentType("vip", "vip");
				break;
			}
		}
	}
}
