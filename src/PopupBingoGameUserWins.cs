/*
 * Shows the local player's own win. Init picks the super-bingo or normal prize group by
 * SuperBingoCoins, and that choice sets the Animator, plus the widget parent for super bingo, that
 * the later steps use. It then fills the reward and shared-prize text only if the local user is
 * among the winners, plays sounds, and sets the prize label. When the popup closes, it fires
 * tournament trophy particles. Player notifications stay disabled from OnAwake until the close
 * button or OnDie releases them; one flag guards this so they are re-enabled once.
 */
using System;
using TaldaRio;
using TaldaRio.Analytics;
using Bingo.SFX;
using UnityEngine;
using TaldaRio.Extensions;

public class PopupBingoGameUserWins : Popup {
	private const string SHARED_LABEL_MESSAGE_KEY = "PopupBingoGameUserWins.SharedPrize";
	
	public GameObject WinnersWinnerWidgetPrefab;
	
	private tk2dSlicedSprite bg;
	private const float WINNERS_DELAY = 0.6f;
	private const float WINNERS_MOVE = 0.3f;
	private const float WINNERS_STAY = 1.3f;
	private tk2dTextMesh labelPrice;
	
	public GameObject normalPrizeGroup;
	public GameObject superBingoPrizeGroup;
	public tk2dSprite superBingoSpriteAvatar;
	public Button closeButton;

	public tk2dTextMesh labelNormalReward;
	public tk2dTextMesh sharedPrizeLabel;
	
	private Animator animator;
	
	private Transform widgetParent;

	/// <summary>
	/// True while this popup holds the notifications disable, so DisableNotifications and
	/// EnableNotifications stay paired one-to-one.
	/// </summary>
	private bool hasNotificationsMutex = false;

	protected override void OnAwake() {
		base.OnAwake();
		
		Closable = false;
		
		labelPrice = GetChildLabel("LabelPrice");
		closeButton.OnTouched += OnCloseButtonTouched;
		GrabNotificationsMutex();
	}

	/// <summary>
	/// Releases notifications at once rather than waiting for OnDie, then lets the active group's
	/// Animator play its close transition; animator is only assigned in Init.
	/// </summary>
	private void OnCloseButtonTouched(Button button)
	{
		FreeNotificationsMutex();
		animator.SetTrigger("close");
	}
	
	/// <summary>
	/// Order matters: the group init assigns animator before AnimWinner calls SetInteger on it.
	/// </summary>
	public void Init(BingoWinners winners) {
		if (winners.SuperBingoCoins > 0)
			InitSuperBingoPrizeGroup(winners);
		else
			InitNormalPrizeGroup(winners);
		
		UpdateSortingOrder();
		AnimWinner(winners);
		AnimPriceImage(winners);
		// On close, if the scene's tournaments widget is active, shows one trophy particle typed
		// by the prize: super bingo when SuperBingoCoins is positive, otherwise Line, DoubleLine
		// or Bingo. The other prize types show none.
		OnClosed += popup => {
			BingoGameScene scene = PersistentSingleton<GameController>.Instance.CurrentScene as BingoGameScene;
			if(scene.TournamentsWidget.IsActiveInHierarchy)
			{
				if(winners.SuperBingoCoins > 0)
					scene.TournamentsWidget.ShowTrophyParticles(BingoTournamentPaytableElementData.PointTypeEnum.PRIZE_LOCOBINGO,1);
				else
				{
					switch(winners.PriceType)
					{
						case BingoWinners.Type.Line:
							scene.TournamentsWidget.ShowTrophyParticles(BingoTournamentPaytableElementData.PointTypeEnum.PRIZE_ONE_LINE,1);
							break;
						case BingoWinners.Type.DoubleLine:
							scene.TournamentsWidget.ShowTrophyParticles(BingoTournamentPaytableElementData.PointTypeEnum.PRIZE_TWO_LINE,1);
							break;
						case BingoWinners.Type.Bingo:
							scene.TournamentsWidget.ShowTrophyParticles(BingoTournamentPaytableElementData.PointTypeEnum.PRIZE_BINGO,1);
							break;
					}
				}
			}
		};
	}
	
	private void InitSuperBingoPrizeGroup(BingoWinners winners) {
		superBingoPrizeGroup.SetActive(true);
		animator = superBingoPrizeGroup.GetComponent<Animator>();
		// Only this path sets widgetParent, so the per-player widget is parented to the
		// super-bingo avatar.
		widgetParent = superBingoSpriteAvatar.transform;
	}

	private void InitNormalPrizeGroup(BingoWinners winners) {
		normalPrizeGroup.SetActive(true);
		animator = normalPrizeGroup.GetComponent<Animator>();
	}
	
	/// <summary>
	/// Super bingo only plays its sound and leaves labelPrice untouched. Otherwise a rookie room
	/// first logs a tutorial analytics event naming the prize type. Only Bingo then uses the bingo
	/// win sound and voice; every other type shares the prize sound and the other voice.
	/// </summary>
	private void AnimPriceImage(BingoWinners winners) {
		if (winners.SuperBingoCoins > 0L) {
			BingoSFX.PlayWinSuperBingo();
		} else {
			BingoGameClient client = gameClient as BingoGameClient;
			if (client.IsInRookieRoom()) {
				UIAnalyticsEventBuilder eventBuilder = new UIAnalyticsEventBuilder();
				eventBuilder.SetUIAction(UIAction.SHOW);
				eventBuilder.SetUIType(UIType.TUTORIAL);
				eventBuilder.SetUITime(UITime.NONE);
				eventBuilder.SetWidgetName("Mobile_Rookie");
				eventBuilder.SetObjectDesc("Prize Won: {0}".Fmt(winners.PriceType.ToString()));
				PersistentSingleton<TalsavikAnalytics>.Instance.RegisterUIEvent(eventBuilder.Build());
			}
			
			switch (winners.PriceType) {
				case BingoWinners.Type.Line:
					BingoSFX.PlayUserWinsPrize();
					
					BingoVoices.PlayBingoOther();
					
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Line");
					break;
				case BingoWinners.Type.DoubleLine:
					BingoSFX.PlayUserWinsPrize();
					
					BingoVoices.PlayBingoOther();
					
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.TwoLines");
					break;
				case BingoWinners.Type.Bingo:
					BingoSFX.PlayUserWinsBingo();
					
					BingoVoices.PlayBingo();
					
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Bingo");
					break;
				
				case BingoWinners.Type.Duplo:
					BingoSFX.PlayUserWinsPrize();
					
					BingoVoices.PlayBingoOther();
					
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Duplo");
					break;
				case BingoWinners.Type.Terna:
					BingoSFX.PlayUserWinsPrize();
					
					BingoVoices.PlayBingoOther();
					
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Terna");
					break;
				case BingoWinners.Type.Cuarta:
					BingoSFX.PlayUserWinsPrize();
					
					BingoVoices.PlayBingoOther();
					
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Cuarta");
					break;
				case BingoWinners.Type.Quinta:
					BingoSFX.PlayUserWinsPrize();
					
					BingoVoices.PlayBingoOther();
					
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Quinta");
					break;
				case BingoWinners.Type.Tombola:
					BingoSFX.PlayUserWinsPrize();
					
					BingoVoices.PlayBingoOther();
					
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Tombola");
					break;
				case BingoWinners.Type.Tombolino:
					BingoSFX.PlayUserWinsPrize();
					
					BingoVoices.PlayBingoOther();
					
					labelPrice.text = Locales.GetInstance().Get("PopupBingoGameWinners.Tombolino");
					break;
			}
		}
	}
	
	private void AnimWinner(BingoWinners winner) {
		// The index is used into the parallel arrays IdWinners, NickWinners and NumCardsWinners;
		// if the local user did not win, nothing is filled and numWinners is never set.
		int localPlayerIndex = FindLocalUser(winner);
		if (localPlayerIndex >= 0) {
			ShowLocalPlayerWonAnimation(winner.IdWinners[localPlayerIndex], winner.NickWinners[localPlayerIndex],
				winner.NumCardsWinners[localPlayerIndex], winner);
		}
	}
	
	private void ShowLocalPlayerWonAnimation(long userId, string playerNick, byte numCards, BingoWinners winner)
	{
		// Reward for all the player's cards, e.g. 3 cards at 100 coins plus 50 super-bingo coins
		// per card gives 3 * 150 = 450.
		long reward = numCards * (winner.CoinsPerCard + winner.SuperBingoCoinsPerCard);
		// Positive super-bingo coins per card put the reward in a new widget; otherwise it goes
		// into labelNormalReward in the locale's format.
		if (winner.SuperBingoCoinsPerCard > 0) {
			GameWinnersWinnerWidget widget = InstantiateObject(WinnersWinnerWidgetPrefab, widgetParent).GetComponent<GameWinnersWinnerWidget>();
			widget.Init(userId, playerNick, reward, winner.PriceType == BingoWinners.Type.Tombolino, winner.SuperBingoCoinsPerCard > 0);
		} else {
			labelNormalReward.text = reward.ToStringLocale();
		}

		// Counts every winner, not just the local one; e.g. 3 winners sets the shared text for 3
		// and numWinners to 3 in the Animator.
		int numWinners = winner.IdWinners.Length;
		SetSharedLabelText(numWinners);
		animator.SetInteger("numWinners", numWinners);
	}

	/// <summary>
	/// With one winner the label keeps whatever text it already had.
	/// </summary>
	private void SetSharedLabelText(int numWinners) {
		if (numWinners > 1) {
			sharedPrizeLabel.text = Locales.GetInstance().Get(SHARED_LABEL_MESSAGE_KEY, numWinners);
		}
	}
	
	/// <summary>
	/// Linear scan against the local player's id; returns the first match, or -1 when the id is
	/// absent or the array is empty.
	/// </summary>
	private int FindLocalUser(BingoWinners winners) {
		long id = PersistentSingleton<GameClient>.Instance.Player.UserVariables.TalsavikId;
		
		for (int i = 0; i < winners.IdWinners.Length; i++)
			if (winners.IdWinners[i] == id) return i;
		return -1;
	}
	
	/// <summary>
	/// Resets scale to one and returns a WINNERS_DELAY (0.6 s) scale-to-1 action, so the entry
	/// holds full size instead of growing.
	/// </summary>
	protected override NodeAction GetIntoTween() {
		transform.localScale = Vector3.one;
		NodeActionScaleTo action = NodeActionScaleTo.Create(WINNERS_DELAY, 1f);
		return action;
	}

	/// <summary>
	/// Frees notifications here too, so destroying the popup without the close button still
	/// re-enables them; after the button the flag makes this a no-op.
	/// </summary>
	protected override void OnDie()
	{
		base.OnDie();
		FreeNotificationsMutex();
	}

	private void GrabNotificationsMutex()
	{
		if(!hasNotificationsMutex)
		{
			hasNotificationsMutex = true;
			gameClient.Player.DisableNotifications();
		}
	}
	
	private void FreeNotificationsMutex()
	{
		if(hasNotificationsMutex)
		{
			hasNotificationsMutex = false;
			gameClient.Player.EnableNotifications();
		}
	}
}
