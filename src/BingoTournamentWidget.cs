/*
 * Drives a slide-out bingo tournament panel that shows the tournament name, prize pool, a
 * per-second countdown and one of four tabs (enter, ranking, top, prizes), with one tab layout
 * active at a time. Tournament data comes from the last joined room's "tournamentData" variable or
 * from "bingoTournament.playerInfo" replies, and only a newer LastUpdate replaces the cached
 * TournamentData. UpdateWidget then refreshes the labels and whichever layout is active. Buying
 * cards plays pooled trophy particles showing the points earned and asks the server for fresh
 * player info. ShowTournament and HideTournament slide the panel between two child anchor
 * positions, and a static flag records the last chosen state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bingo;
using TaldaRio;
using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;

public class BingoTournamentWidget : WidgetContainer
{
	/// <summary>
	/// Static, so every instance shares it; ShowButton reads it to decide whether to show or hide.
	/// </summary>
	public static bool shown;

	/// <summary>
	/// World positions read in OnStart from the "ShownVP" and "HiddenVP" children; these are the
	/// slide targets.
	/// </summary>
	private Vector3 shownPosition;

	private Vector3 hiddenPosition;

	public BingoTournamentData TournamentData;

	/// <summary>
	/// Milliseconds until EndTime, recomputed on every tick; it turns negative once the tournament
	/// has ended.
	/// </summary>
	private long timeLeft;

	private BingoGameClient client;

	private SFSRoom currentRoom;

	public Button PaytableButton;

	public Button ShowButton;

	public tk2dTextMesh TournamentNameLabel;

	public tk2dTextMesh TimeLeftLabel;

	public tk2dTextMesh PrizePoolLabel;

	public Button RankingButton;

	public tk2dTextMesh RankingLabel;

	public Button TopButton;

	public tk2dTextMesh TopLabel;

	public Button PrizesButton;

	public tk2dTextMesh PrizesLabel;

	public tk2dTextMesh RequirementsLabel;

	public Button EnterTournamentButton;

	public tk2dTextMesh CardCoinsLabel;

	public GameObject EnterTournamentLayout;

	public GameObject RankingLayout;

	public GameObject TopLayout;

	public GameObject PrizesLayout;

	public List<BingoTournamentRankingWidget> RankingWidgets;

	public List<BingoTournamentTopWidget> TopWidgets;

	public GameObject BingoTournamentPrizeWidgetPrefab;

	public TaldaRio.GridLayout PrizesContentGrid;

	/// <summary>
	/// Null until the prize widgets are first built; its count is compared with Prizes to decide
	/// whether to rebuild.
	/// </summary>
	private List<BingoTournamentPrizeWidget> prizeWidgets;

	public Color SelectedTabColor;

	public Color UnSelectedTabColor;

	public ShaderPreset SelectedLabelPreset;

	public ShaderPreset UnSelectedLabelPreset;

	public GameObject TrophyParticlesPrefab;

	private GameObjectPool.Pool trophyParticlesPool;

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerExtension("store.buy", OnBuyCards);
		SubscribeToServerEvent(Sfs2X.Core.SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
		SubscribeToServerExtension("bingoTournament.playerInfo", OnReceivedPlayerInfo);
		SubscribeToServerExtension("bingoTournament.finish", OnReceivedTournamentFinish);
	}

	/// <summary>
	/// The reply body is ignored; UpdateWidget rereads the room variable instead.
	/// </summary>
	private void OnReceivedTournamentFinish(ISFSObject obj)
	{
		UpdateWidget();
	}

	private void OnReceivedPlayerInfo(ISFSObject obj)
	{
		// A reply that does not parse yields null and is ignored.
		BingoTournamentData bingoTournamentData = SFSObjectWrapper<BingoTournamentData>.CreateOrNull(obj);
		if (bingoTournamentData != null)
		{
			// Only a strictly newer LastUpdate replaces the cached data, but the widget is redrawn
			// either way; false skips rereading the room variable.
			if (TournamentData == null || bingoTournamentData.Tournament.LastUpdate > TournamentData.Tournament.LastUpdate)
			{
				TournamentData = bingoTournamentData;
			}
			UpdateWidget(false);
		}
	}

	private void OnBuyCards(ISFSObject obj)
	{
		// For zero or negative counts no particles play, but player info is still requested.
		int @int = obj.GetInt("nCards");
		if (@int > 0)
		{
			ShowTrophyParticles(BingoTournamentPaytableElementData.PointTypeEnum.BUY_CARD, @int);
		}
		client.RequestBingoTournamentPlayerInfo();
	}

	private void OnRoomVariablesUpdate(ServerCommand command)
	{
		UpdateWidget();
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		// The panel starts collapsed with input off; ShowTournament turns input back on.
		EatInput = true;
		AlwaysOnTop = true;
		EnableInput(false);
		InitParticlesPool();
	}

	protected override void OnStart()
	{
		base.OnStart();
		Room lastJoinedRoom = gameClient.GetLastJoinedRoom();
		// In rooms without a tournament variable the widget deactivates itself before any buttons
		// or handlers are wired.
		if (!lastJoinedRoom.ContainsVariable("tournamentData"))
		{
			base.gameObject.SetActive(false);
			return;
		}
		if (!base.gameObject.IsActive())
		{
			base.gameObject.SetActive(true);
		}
		// OnBuyCards uses this client to request player info.
		client = gameClient as BingoGameClient;
		shownPosition = GetChildTransform("ShownVP").position;
		hiddenPosition = GetChildTransform("HiddenVP").position;
		ShowButton.OnTouched = delegate
		{
			if (!shown)
			{
				ShowTournament();
			}
			else
			{
				HideTournament();
			}
		};
		PaytableButton.OnTouched = delegate
		{
			OpenPayTable();
		};
		// Removing before adding keeps a repeated OnStart from subscribing the handler twice.
		Node.OnPopupVisibilityChanged -= OnPopupNewVisibilityChanged;
		Node.OnPopupVisibilityChanged += OnPopupNewVisibilityChanged;
		UpdateWidget();
		// UpdatePrizes reads TournamentData.Prizes, so the grid is built only once data exists.
		if (TournamentData != null)
		{
			UpdatePrizes();
		}
		RankingButton.OnTouched = delegate
		{
			ShowRankingLayout(true);
		};
		TopButton.OnTouched = delegate
		{
			ShowTopLayout(true);
		};
		PrizesButton.OnTouched = delegate
		{
			ShowPrizesLayout(true);
		};
	}

	public void OpenPayTable()
	{
		OpenPopup<PopupBingoTournamentPaytable>("Bingo/Prefabs/Popups", delegate(PopupBingoTournamentPaytable p)
		{
			p.Init(TournamentData.Tournament);
		});
	}

	/// <summary>
	/// Pass false when fresh data has just arrived by reply and the room variable need not be
	/// reread.
	/// </summary>
	public void UpdateWidget(bool updateData = true)
	{
		if (updateData)
		{
			UpdateTournamentData();
		}
		if (TournamentData == null)
		{
			base.gameObject.SetActive(false);
			return;
		}
		TournamentNameLabel.text = TournamentData.Tournament.TournamentName;
		PrizePoolLabel.text = TournamentData.Tournament.Pot.ToStringLocale();
		// For example, an EndTime 10,000 ms ahead gives "00H 00M 10S" after the localized prefix.
		timeLeft = TournamentData.Tournament.EndTime - TimeUtils.CurrentAdjustedServerTimeMillis();
		TimeLeftLabel.text = GetTimeFormatted(TimeSpan.FromMilliseconds(timeLeft));
		// A negative TimeSpan formats with minus signs, so the label shows zeros instead.
		if (TimeLeftLabel.text.Contains("-"))
		{
			TimeLeftLabel.text = $"{Locales.Instance.Get("TournamentWidget.TimeLeft")} 00H 00M 00S";
		}
		// Cancelling first keeps repeated updates from stacking several Countdown timers.
		CancelInvoke();
		Invoke("Countdown", 1f);
		BingoTournamentPlayer playerInfo;
		// When a limited ranking is present, the player is looked up there first and then in
		// RankingConnected; otherwise the full Ranking is searched.
		if (TournamentData.RankingLimited != null && TournamentData.RankingLimited.Count > 0)
		{
			playerInfo = TournamentData.RankingLimited.Find((BingoTournamentPlayer p) => p.Id == gameClient.GetPlayerTalsavikId());
			if (playerInfo == null)
			{
				playerInfo = TournamentData.RankingConnected.Find((BingoTournamentPlayer p) => p.Id == gameClient.GetPlayerTalsavikId());
			}
		}
		else
		{
			playerInfo = TournamentData.Ranking.Find((BingoTournamentPlayer r) => r.Id == gameClient.GetPlayerTalsavikId());
		}
		// A ranked player is moved to the ranking tab only from the enter layout, so a tab the
		// user picked is kept. A player missing from the lists gets the enter layout, and an
		// unranked player who is listed sees no change.
		if (playerInfo != null && playerInfo.IsRanking && EnterTournamentLayout.IsActive())
		{
			ShowRankingLayout(true);
		}
		else if (playerInfo == null)
		{
			ShowEnterTournamentLayout(true);
		}
		if (RankingLayout.IsActive())
		{
			UpdateRanking();
		}
		if (TopLayout.IsActive())
		{
			UpdateTop();
		}
		if (PrizesLayout.IsActive())
		{
			UpdatePrizes();
		}
	}

	private void UpdateTournamentData()
	{
		// When the variable is gone the data is cleared, and UpdateWidget then hides the widget.
		if (gameClient.GetLastJoinedRoom().ContainsVariable("tournamentData"))
		{
			BingoTournamentData bingoTournamentData = SFSObjectWrapper<BingoTournamentData>.CreateOrNull(gameClient.GetLastJoinedRoom().GetVariable("tournamentData").GetSFSObjectValue());
			// CreateOrNull may return null. That result is checked before it is dereferenced here.
			if (TournamentData == null || (bingoTournamentData != null && bingoTournamentData.Tournament.LastUpdate > TournamentData.Tournament.LastUpdate))
			{
				TournamentData = bingoTournamentData;
			}
		}
		else
		{
			TournamentData = null;
		}
	}

	/// <summary>
	/// Showing a tab recolors all three tabs, turns the other layouts off through their false
	/// branch (which does not recurse), re-enables the tab buttons and refreshes its content.
	/// </summary>
	private void ShowRankingLayout(bool show)
	{
		if (show)
		{
			RankingLayout.SetActive(true);
			RankingButton.GetComponent<tk2dBaseSprite>().color = SelectedTabColor;
			RankingLabel.GetComponent<CustomShader>().SetPreset(SelectedLabelPreset);
			TopButton.GetComponent<tk2dBaseSprite>().color = UnSelectedTabColor;
			TopLabel.GetComponent<CustomShader>().SetPreset(UnSelectedLabelPreset);
			PrizesButton.GetComponent<tk2dBaseSprite>().color = UnSelectedTabColor;
			PrizesLabel.GetComponent<CustomShader>().SetPreset(UnSelectedLabelPreset);
			ShowTopLayout(false);
			ShowPrizesLayout(false);
			ShowEnterTournamentLayout(false);
			RankingButton.Enable();
			TopButton.Enable();
			PrizesButton.Enable();
			UpdateRanking();
		}
		else
		{
			RankingLayout.SetActive(false);
		}
	}

	/// <summary>
	/// A player found in the limited list gets a window of that list; a player outside it gets its
	/// last three rows plus their own row.
	/// </summary>
	private void UpdateRanking()
	{
		List<BingoTournamentPlayer> list = new List<BingoTournamentPlayer>();
		if (TournamentData.RankingLimited != null && TournamentData.RankingLimited.Count > 0)
		{
			list = TournamentData.RankingLimited;
			BingoTournamentPlayer bingoTournamentPlayer = list.Find((BingoTournamentPlayer p) => p.Id == gameClient.GetPlayerTalsavikId());
			if (bingoTournamentPlayer == null)
			{
				bingoTournamentPlayer = TournamentData.RankingConnected.Find((BingoTournamentPlayer p) => p.Id == gameClient.GetPlayerTalsavikId());
				OutsideRankingLogic(bingoTournamentPlayer);
			}
			else
			{
				NormalRankingLogic(list, bingoTournamentPlayer);
			}
		}
		else
		{
			list = TournamentData.Ranking;
			BingoTournamentPlayer playerInfo = list.Find((BingoTournamentPlayer p) => p.Id == gameClient.GetPlayerTalsavikId());
			NormalRankingLogic(list, playerInfo);
		}
	}

	/// <summary>
	/// With four widgets: Position 3 shows indices 0 to 3; with Count 20, Position 18 (above 16)
	/// shows indices 16 to 19; Position 10 shows indices 7 to 10.
	/// </summary>
	private void NormalRankingLogic(List<BingoTournamentPlayer> ranking, BingoTournamentPlayer playerInfo)
	{
		if (playerInfo.Position <= 4)
		{
			for (int i = 0; i < RankingWidgets.Count; i++)
			{
				if (i < ranking.Count)
				{
					RankingWidgets[i].SetActive(true);
					RankingWidgets[i].Init(ranking[i]);
				}
				else
				{
					RankingWidgets[i].SetActive(false);
				}
			}
		}
		else if (playerInfo.Position > ranking.Count - 4)
		{
			for (int j = 0; j < RankingWidgets.Count; j++)
			{
				RankingWidgets[j].SetActive(true);
				RankingWidgets[j].Init(ranking[ranking.Count - 4 + j]);
			}
		}
		else
		{
			for (int k = 0; k < RankingWidgets.Count; k++)
			{
				RankingWidgets[k].SetActive(true);
				RankingWidgets[k].Init(ranking[playerInfo.Position - 3 + k]);
			}
		}
	}

	/// <summary>
	/// The first three widgets show the last three entries of RankingLimited and are hidden for
	/// negative indices (with Count 2, i=0 is hidden and i=1 and i=2 show indices 0 and 1); every
	/// later widget shows the player.
	/// </summary>
	private void OutsideRankingLogic(BingoTournamentPlayer playerInfo)
	{
		for (int i = 0; i < RankingWidgets.Count; i++)
		{
			RankingWidgets[i].SetActive(true);
			if (i < 3)
			{
				int index = TournamentData.RankingLimited.Count - 3 + i;
				RankingWidgets[i].SetActive(index >= 0);
				if (index >= 0)
				{
					RankingWidgets[i].Init(TournamentData.RankingLimited[index]);
				}
			}
			else
			{
				RankingWidgets[i].Init(playerInfo);
			}
		}
	}

	private void ShowTopLayout(bool show)
	{
		if (show)
		{
			TopLayout.SetActive(true);
			RankingButton.GetComponent<tk2dBaseSprite>().color = UnSelectedTabColor;
			RankingLabel.GetComponent<CustomShader>().SetPreset(UnSelectedLabelPreset);
			TopButton.GetComponent<tk2dBaseSprite>().color = SelectedTabColor;
			TopLabel.GetComponent<CustomShader>().SetPreset(SelectedLabelPreset);
			PrizesButton.GetComponent<tk2dBaseSprite>().color = UnSelectedTabColor;
			PrizesLabel.GetComponent<CustomShader>().SetPreset(UnSelectedLabelPreset);
			ShowRankingLayout(false);
			ShowPrizesLayout(false);
			ShowEnterTournamentLayout(false);
			RankingButton.Enable();
			TopButton.Enable();
			PrizesButton.Enable();
			UpdateTop();
		}
		else
		{
			TopLayout.SetActive(false);
		}
	}

	/// <summary>
	/// The top tab always uses the full Ranking; widgets beyond its length are hidden.
	/// </summary>
	private void UpdateTop()
	{
		for (int i = 0; i < TopWidgets.Count; i++)
		{
			if (i < TournamentData.Ranking.Count)
			{
				TopWidgets[i].SetActive(true);
				TopWidgets[i].Init(TournamentData.Ranking[i]);
			}
			else
			{
				TopWidgets[i].SetActive(false);
			}
		}
	}

	private void ShowPrizesLayout(bool show)
	{
		if (show)
		{
			PrizesLayout.SetActive(true);
			RankingButton.GetComponent<tk2dBaseSprite>().color = UnSelectedTabColor;
			RankingLabel.GetComponent<CustomShader>().SetPreset(UnSelectedLabelPreset);
			TopButton.GetComponent<tk2dBaseSprite>().color = UnSelectedTabColor;
			TopLabel.GetComponent<CustomShader>().SetPreset(UnSelectedLabelPreset);
			PrizesButton.GetComponent<tk2dBaseSprite>().color = SelectedTabColor;
			PrizesLabel.GetComponent<CustomShader>().SetPreset(SelectedLabelPreset);
			ShowRankingLayout(false);
			ShowTopLayout(false);
			ShowEnterTournamentLayout(false);
			UpdatePrizes();
			RankingButton.Enable();
			TopButton.Enable();
			PrizesButton.Enable();
		}
		else
		{
			PrizesLayout.SetActive(false);
		}
	}

	private void UpdatePrizes()
	{
		// Three cases: build the widgets on first use, rebuild when the prize count changes, or
		// re-init the existing widgets in place.
		if (prizeWidgets == null && BingoTournamentPrizeWidgetPrefab != null)
		{
			prizeWidgets = new List<BingoTournamentPrizeWidget>();
			// TournamentData must be non-null here. OnStart calls this only when UpdateWidget has
			// found data.
			for (int i = 0; i < TournamentData.Prizes.Count; i++)
			{
				GameObject gameObject = InstantiateObject(BingoTournamentPrizeWidgetPrefab, PrizesContentGrid.transform);
				BingoTournamentPrizeWidget component = gameObject.GetComponent<BingoTournamentPrizeWidget>();
				if (component != null)
				{
					component.Init(TournamentData.Prizes[i], i);
					prizeWidgets.Add(component);
				}
			}
			// Positions the new children later instead of during this call.
			PrizesContentGrid.LayoutLater();
		}
		else if (prizeWidgets != null && prizeWidgets.Count != TournamentData.Prizes.Count)
		{
			for (int j = 0; j < prizeWidgets.Count; j++)
			{
				UnityEngine.Object.Destroy(prizeWidgets[j].gameObject);
			}
			prizeWidgets.Clear();
			// Nulling the list makes the recursive call take the build branch.
			prizeWidgets = null;
			UpdatePrizes();
		}
		else if (prizeWidgets != null)
		{
			for (int k = 0; k < prizeWidgets.Count; k++)
			{
				prizeWidgets[k].Init(TournamentData.Prizes[k], k);
			}
		}
	}

	/// <summary>
	/// The enter layout disables the tab buttons, so the other tabs cannot be opened until it is
	/// hidden; hiding it re-enables them.
	/// </summary>
	private void ShowEnterTournamentLayout(bool show)
	{
		if (show)
		{
			EnterTournamentLayout.SetActive(true);
			RankingButton.GetComponent<tk2dBaseSprite>().color = UnSelectedTabColor;
			RankingLabel.GetComponent<CustomShader>().SetPreset(UnSelectedLabelPreset);
			TopButton.GetComponent<tk2dBaseSprite>().color = UnSelectedTabColor;
			TopLabel.GetComponent<CustomShader>().SetPreset(UnSelectedLabelPreset);
			PrizesButton.GetComponent<tk2dBaseSprite>().color = UnSelectedTabColor;
			PrizesLabel.GetComponent<CustomShader>().SetPreset(UnSelectedLabelPreset);
			ShowPrizesLayout(false);
			ShowRankingLayout(false);
			ShowTopLayout(false);
			RankingButton.Disable();
			TopButton.Disable();
			PrizesButton.Disable();
		}
		else
		{
			EnterTournamentLayout.SetActive(false);
			RankingButton.Enable();
			TopButton.Enable();
			PrizesButton.Enable();
		}
	}

	public void ShowTournament()
	{
		// Stopping running actions lets a reversed slide start from the current position; shown
		// flips at once, before the 0.3 s move ends.
		StopAllActions();
		EnableInput();
		NodeActionMoveTo action = NodeActionMoveTo.Create(0.3f, shownPosition);
		shown = true;
		NodeActionRotateTo action2 = NodeActionRotateTo.Create(0.3f, -90f);
		ShowButton.GetChildSprite("Arrow").GetOrAddComponent<Node>().RunAction(action2);
		RunAction(action);
	}

	public void HideTournament()
	{
		StopAllActions();
		EnableInput(false);
		NodeActionMoveTo action = NodeActionMoveTo.Create(0.3f, hiddenPosition);
		shown = false;
		NodeActionRotateTo action2 = NodeActionRotateTo.Create(0.3f, 90f);
		ShowButton.GetChildSprite("Arrow").GetOrAddComponent<Node>().RunAction(action2);
		RunAction(action);
	}

	/// <summary>
	/// Reschedules itself each second while time remains and stops once EndTime is reached;
	/// CancelInvoke in UpdateWidget and OnActiveChanged also stops it.
	/// </summary>
	private void Countdown()
	{
		timeLeft = TournamentData.Tournament.EndTime - TimeUtils.CurrentAdjustedServerTimeMillis();
		TimeLeftLabel.text = GetTimeFormatted(TimeSpan.FromMilliseconds(timeLeft));
		if (TimeLeftLabel.text.Contains("-"))
		{
			TimeLeftLabel.text = $"{Locales.Instance.Get("TournamentWidget.TimeLeft")} 00H 00M 00S";
		}
		if (timeLeft > 0)
		{
			Invoke("Countdown", 1f);
		}
	}

	private void OnPopupNewVisibilityChanged(Popup popup, bool visible)
	{
		// Chest popups are ignored; for others, input is restored only when the popup hides and no
		// popup is still open.
		if (!(popup is PopupBingoOpenChest))
		{
			EnableInput(!visible && !this.IsPopupOpen<Popup>(null));
		}
	}

	protected override void OnTouchBegan(InputData input)
	{
		base.OnTouchBegan(input);
		// A touch outside the panel's bounds, when CheckInputs also passes, collapses the panel.
		if (CheckOutside(input.TouchPos))
		{
			HideTournament();
		}
	}

	private bool CheckOutside(Vector2 pos)
	{
		return !this.GetMaxBounds(null).Contains2D(pos) && CheckInputs();
	}

    private string GetTimeFormatted(TimeSpan time)
	{
		// Uses TimeSpan.Hours, which excludes whole days, so 26 hours shows as 02H.
		return $"{Locales.Instance.Get("TournamentWidget.TimeLeft")} {time.Hours.ToString("D2")}H {time.Minutes.ToString("D2")}M {time.Seconds.ToString("D2")}S";
	}

	protected override void OnActiveChanged(bool bEnable)
	{
		base.OnActiveChanged(bEnable);
		// Re-enabling rereads the data; disabling stops slides, particle coroutines, the countdown
		// and input.
		if (bEnable)
		{
			UpdateWidget();
		}
		else
		{
			StopAllActions();
			StopAllCoroutines();
			CancelInvoke();
			EnableInput(false);
		}
	}

	private void InitParticlesPool()
	{
		// The pool starts from five objects with the AutoGrow and Persistent behaviors.
		GameObjectPool.PoolConfig config = new GameObjectPool.PoolConfig(5, -1, GameObjectPool.PoolBehaviorType.AutoGrow | GameObjectPool.PoolBehaviorType.Persistent);
		trophyParticlesPool = PersistentSingleton<GameObjectPool, ReuseGameObject>.Instance.InitPool(TrophyParticlesPrefab, config);
		trophyParticlesPool.Init();
	}

	public void ShowTrophyParticles(BingoTournamentPaytableElementData.PointTypeEnum pointType, int amountOfCards = 1, bool isMaxCardsButton = false)
	{
		// Only the first paytable entry of the given type is used; if none matches, no particles
		// appear. For example, Value 5 and 3 cards give 15, plus a BUY_CARD_MAX value of 10 from
		// the max button gives 25.
		for (int i = 0; i < TournamentData.Tournament.PointsType.Count; i++)
		{
			if (TournamentData.Tournament.PointsType[i].Type == pointType)
			{
				GameObject data = trophyParticlesPool.Request();
				data.transform.position = Vector3.zero;
				long totalPoints = TournamentData.Tournament.PointsType[i].Value * amountOfCards;
				if (isMaxCardsButton)
				{
					List<BingoTournamentPaytableElementData> pointsType = TournamentData.Tournament.PointsType;
					BingoTournamentPaytableElementData bingoTournamentPaytableElementData = pointsType.Find((BingoTournamentPaytableElementData p) => p.Type == BingoTournamentPaytableElementData.PointTypeEnum.BUY_CARD_MAX);
					if (bingoTournamentPaytableElementData != null)
					{
						totalPoints += bingoTournamentPaytableElementData.Value;
					}
				}
				data.GetComponent<TrophyParticles>().Map(delegate(TrophyParticles p)
				{
					p.Init(totalPoints);
				});
				data.SetActive(true);
				// Each particle object goes back to the pool after six seconds.
				StartCoroutine(ReturnParticleToThePool(data));
				break;
			}
		}
	}

	private IEnumerator ReturnParticleToThePool(GameObject particle, float waitingTime = 6f)
	{
		yield return new WaitForSeconds(waitingTime);
		trophyParticlesPool.Return(particle);
	}

	protected override void OnDie()
	{
		// Detaches from the static popup event so the destroyed widget is no longer called.
		Node.OnPopupVisibilityChanged -= OnPopupNewVisibilityChanged;
		StopAllCoroutines();
		CancelInvoke();
		UnsubscribeToServerEvent("store.buy");
		UnsubscribeToServerEvent(Sfs2X.Core.SFSEvent.ROOM_VARIABLES_UPDATE);
		UnsubscribeToServerEvent("bingoTournament.playerInfo");
		base.OnDie();
	}
}
