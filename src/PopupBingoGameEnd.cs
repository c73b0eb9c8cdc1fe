/*
 * Shows the end-of-game results and keeps running totals of coins, points and cards taken from
 * BingoUserGameAchievements. Init sets winner status and the scene's double-or-nothing request
 * flag. It then either plays the gameplay-prize sequence or goes straight to the achievement
 * rewards, and it closes the popup after 20 seconds. Gameplay prizes are queued as medals sorted
 * by prize type: one medal is activated at a time, OnMedalAnimationFinished pulls the next, and
 * the "Prizes" trigger fires when the queue is empty. The public Show...Rewards and Play...Sound
 * methods add each source's amounts to the totals, light particles at that source's origin widget
 * and play sounds. Closing runs the campaign decision before the base close.
 */
using System.Collections.Generic;
using Bingo;
using TaldaRio;
using TaldaRio.Analytics;
using TaldaRio.Extensions;
using UnityEngine;

/// <summary>
/// The attribute ensures an Animator exists for the GetComponent call in OnAwake.
/// </summary>
[RequireComponent(typeof(Animator))]
public class PopupBingoGameEnd : Popup
{
    public TaldaRio.Button acceptButton;

    public LabelAnimatedNumber labelTotalCoins;
    public LabelAnimatedNumber labelTotalPoints;
    public LabelAnimatedNumber labelTotalCards;

    /// <summary>
    /// Temporary "+ amount" labels, shown for one second after each positive addition.
    /// </summary>
    public tk2dTextMesh labelCoinsToAdd;
    public tk2dTextMesh labelPointsToAdd;
    public tk2dTextMesh labelCardsToAdd;

    public WidgetPrizeMedal linePrizeMedal;
    public WidgetPrizeMedal doubleLinePrizeMedal;
    public WidgetPrizeMedal bingoPrizeMedal;

    public WidgetPrizeMedal duploPrizeMedal;
    public WidgetPrizeMedal ternaPrizeMedal;
    public WidgetPrizeMedal cuartaPrizeMedal;
    public WidgetPrizeMedal quintaPrizeMedal;
    public WidgetPrizeMedal tombolaPrizeMedal;
    public WidgetPrizeMedal tombolinoPrizeMedal;

    public WidgetPrizeOrigin gameplayOrigin;
    public WidgetPrizeOrigin chestOrigin;
    public WidgetPrizeOrigin buyCardOrigin;
    public WidgetPrizeOrigin luckyBallOrigin;

    public GameObject particleCoins;
    public GameObject particlePoints;
    public GameObject particleCards;
    public GameObject particleSparks;

    private Animator animator;

    /// <summary>
    /// Running totals across all reward sources; each Add method increases one and pushes the new
    /// total to its animated label.
    /// </summary>
    private long totalCoins;
    private long totalPoints;
    private long totalCards;

    /// <summary>
    /// True only when the top prize was won; CampaignsLogic then counts the game as won.
    /// </summary>
    private bool imWinner;

    private BingoUserGameAchievements achievements;

    /// <summary>
    /// Medals waiting for activation; one is consumed each time a medal animation finishes.
    /// </summary>
    private Queue<WidgetPrizeMedal> medalsToActivate;

    /// <summary>
    /// Origin widget of the reward being shown, where currency particles spawn; while it is null,
    /// the Add methods update labels without particles.
    /// </summary>
    private WidgetPrizeOrigin currentAchievement;

    protected override void OnAwake()
    {
        base.OnAwake();
        animator = GetComponent<Animator>();
        medalsToActivate = new Queue<WidgetPrizeMedal>();
    }

    protected override void OnStart()
    {
        base.OnStart();
        acceptButton.OnTouched += delegate
        {
            Close();
        };

        BingoGameClient bingoGameClient = gameClient as BingoGameClient;
        // In the rookie room only, the end of the game is recorded as a tutorial SHOW UI event.
        if (bingoGameClient.IsInRookieRoom())
        {
            UIAnalyticsEventBuilder wBuilder = new UIAnalyticsEventBuilder();
            wBuilder.SetUIAction(UIAction.SHOW);
            wBuilder.SetUIType(UIType.TUTORIAL);
            wBuilder.SetUITime(UITime.NONE);
            wBuilder.SetWidgetName("Mobile_Rookie");
            wBuilder.SetObjectDesc("Game Ended");
            TaldaRio.PersistentSingleton<TalsavikAnalytics, TaldaRio.HideInHierarchy>.Instance.RegisterUIEvent(wBuilder.Build());
        }
    }

    public void Init(BingoUserGameAchievements achievements)
    {
        // The flag is reset first, so it is also false when null achievements cause an immediate
        // close.
        SetDoubleOrNothing(false);

        // With no achievements the popup closes at once, and Close still runs CampaignsLogic.
        if (achievements == null)
        {
            Close();
            return;
        }

        this.achievements = achievements;

        if (achievements.PrizesWon.WonAnyPrize())
        {
            // Any prize sets the rate-popup preference, but only the top prize also marks the
            // player as winner and asks for double-or-nothing.
            Prefs.Set("show_rate_popup", true);
            if (achievements.WonTopPrize())
            {
                imWinner = true;
                SetDoubleOrNothing(true);
            }
        }

        ShowRewards();
        // Closes after 20 seconds whether or not the reward animations have finished.
        Invoke("Close", 20f);
    }

    private void ShowRewards()
    {
        // Without a gameplay prize, the medal sequence is skipped and the "Rewards" trigger starts
        // the achievement rewards directly.
        if (achievements.HasWonAnyGameplayPrize())
        {
            ShowGameplayRewards();
        }
        else
        {
            ShowAchievementsRewards();
        }
    }

    private void ShowGameplayRewards()
    {
        DeactivateCurrencyParticles();
        InitGameplayPrizes();

        BingoWinners.Type[] gameplayPrizeTypesWon = achievements.GetGameplayPrizeTypesWon();
        BingoPrize[] gameplayPrizesWon = achievements.GetGameplayPrizesWon();

        // The gameplay origin displays the number of gameplay prizes won.
        gameplayOrigin.SetAmount(achievements.GetGameplayPrizesCount());

        UpdateGameplayPrizes(gameplayPrizeTypesWon, gameplayPrizesWon);
    }

    private void UpdateGameplayPrizes(BingoWinners.Type[] gameplayPrizeTypesWon, BingoPrize[] gameplayPrizesWon)
    {
        // Scheduling also activates the first medal straight away, before the labels and totals
        // below are updated.
        ScheduleGameplayPrizeActivations(gameplayPrizeTypesWon);
        UpdateGameplayPrizesLabels(gameplayPrizeTypesWon, gameplayPrizesWon);
        // Particles for these gameplay coins and cards appear only if currentAchievement was
        // already set; otherwise only the labels change.
        UpdateGameplayPrizesCoins();
        UpdateGameplayPrizesCards();
    }

    private void DeactivateCurrencyParticles()
    {
        particleCoins.SetActive(false);
        particlePoints.SetActive(false);
        particleCards.SetActive(false);
    }

    private void InitGameplayPrizes()
    {
        // Modes other than BINGO and TOMBOLA set no mode trigger.
        if (achievements.Mode == BingoGameClient.BingoGameMode.BINGO)
        {
            InitBingoPrizes();
        }
        else if (achievements.Mode == BingoGameClient.BingoGameMode.TOMBOLA)
        {
            InitTombolaPrizes();
        }
    }

    private void UpdateGameplayPrizesLabels(BingoWinners.Type[] typesWon, BingoPrize[] prizesWon)
    {
        // Expects prizesWon to run in parallel with typesWon, with the same length and order.
        for (int i = 0; i < typesWon.Length; i++)
        {
            ActivateGameplayPrizeLabel(typesWon[i], prizesWon[i]);
        }
    }

    private void ActivateGameplayPrizeLabel(BingoWinners.Type type, BingoPrize bingoPrize)
    {
        WidgetPrizeMedal medal = GetMedalForType(type);
        medal.SetAmount(bingoPrize.Amount);
    }

    private void ScheduleGameplayPrizeActivations(BingoWinners.Type[] prizeTypesWon)
    {
        List<BingoWinners.Type> orderedPrizeTypesWon = new List<BingoWinners.Type>(prizeTypesWon);
        // Sorting by the enum's underlying value makes the medals activate in the declaration
        // order of BingoWinners.Type, whatever order the achievements give.
        orderedPrizeTypesWon.Sort();
        foreach (BingoWinners.Type type in orderedPrizeTypesWon)
        {
            medalsToActivate.Enqueue(GetMedalForType(type));
        }
        UpdateGameplayPrizeActivations();
    }

    private WidgetPrizeMedal GetMedalForType(BingoWinners.Type prizeTypeWon)
    {
        switch (prizeTypeWon)
        {
            case BingoWinners.Type.Line:
                return linePrizeMedal;
            case BingoWinners.Type.DoubleLine:
                return doubleLinePrizeMedal;
            case BingoWinners.Type.Bingo:
                return bingoPrizeMedal;
            case BingoWinners.Type.Duplo:
                return duploPrizeMedal;
            case BingoWinners.Type.Terna:
                return ternaPrizeMedal;
            case BingoWinners.Type.Cuarta:
                return cuartaPrizeMedal;
            case BingoWinners.Type.Quinta:
                return quintaPrizeMedal;
            case BingoWinners.Type.Tombola:
                return tombolaPrizeMedal;
            // Any type not listed above maps to the tombolino medal.
            default:
                return tombolinoPrizeMedal;
        }
    }

    private void UpdateGameplayPrizeActivations()
    {
        // Sparks are turned off before each step, so they jump to the next medal or disappear when
        // the queue is done.
        DeactivateSparksParticle();
        if (medalsToActivate.Count > 0)
        {
            WidgetPrizeMedal medal = medalsToActivate.Dequeue();
            medal.ActivateMedal();
            ActivateSparksParticle(medal);
        }
        else
        {
            // Once the queue is empty, the gameplay origin is revealed and the "Prizes" animation
            // plays.
            gameplayOrigin.Activate();
            AnimateGameplayPrizes();
        }
    }

    private void AnimateGameplayPrizes()
    {
        animator.SetTrigger("Prizes");
    }

    private void ActivateCoinsParticle(Vector3 position)
    {
        particleCoins.transform.position = position;
        particleCoins.SetActive(true);
    }

    private void ActivatePointsParticle(Vector3 position)
    {
        particlePoints.transform.position = position;
        particlePoints.SetActive(true);
    }

    private void ActivateCardsParticle(Vector3 position)
    {
        particleCards.transform.position = position;
        particleCards.SetActive(true);
    }

    private void DeactivateSparksParticle()
    {
        particleSparks.SetActive(false);
    }

    private void ActivateSparksParticle(WidgetPrizeMedal medal)
    {
        particleSparks.transform.position = medal.transform.position;
        particleSparks.SetActive(true);
    }

    private void UpdateGameplayPrizesCoins()
    {
        long coinsToAdd = achievements.GetTotalGameplayCoins();
        AddCoins(coinsToAdd);
    }

    private void UpdateGameplayPrizesCards()
    {
        long cardsToAdd = achievements.GetTotalGameplayCards();
        AddCards(cardsToAdd);
    }

    private void InitBingoPrizes()
    {
        animator.SetTrigger("Bingo");
    }

    private void InitTombolaPrizes()
    {
        animator.SetTrigger("Tombola");
    }

    private void ShowAchievementsRewards()
    {
        animator.SetTrigger("Rewards");
    }

    private void CampaignsLogic()
    {
        // Outside a bingo game scene, no statistics are updated and no campaign decision is sent.
        BingoGameScene currentScene = Node.CurrentScene as BingoGameScene;
        if (currentScene != null)
        {
            if (imWinner)
            {
                currentScene.CurrentRoomStatistics.GamesWon++;
            }
            // GamesWon is incremented first, so the client data sent with the decision already
            // includes this win.
            CampaignManager.KnocGameEndDecisionPoint(imWinner, currentScene.CurrentRoomStatistics.BuildBingoGameDecisionsClientData(null), null);
        }
    }

    private void SetDoubleOrNothing(bool state)
    {
        BingoGameScene currentScene = Node.CurrentScene as BingoGameScene;
        if (currentScene == null)
        {
            return;
        }
        // Does nothing outside a bingo game scene.
        currentScene.ShouldRequestDoubleOrNothingStatus = state;
    }

    public void ShowChestRewards()
    {
        PlayAchievementPlacedSound();
        currentAchievement = chestOrigin;
        // With zero chest prizes, the amount is removed rather than showing 0, and the origin is
        // not activated.
        int count = achievements.GetChestPrizesCount();

        if (count > 0) {
            chestOrigin.Activate();
            chestOrigin.SetAmount(count);
        } else {
            chestOrigin.RemoveAmount();
        }

        // Particles from the previous source are cleared, so only this source's currencies show.
        DeactivateCurrencyParticles();
        AddCoins(achievements.GetTotalChestCoins());
        AddPoints(achievements.GetTotalChestPoints());
    }

    private void AddCoins(long coinsToAdd)
    {
        // A particle shows only when an origin is set and the amount is positive.
        if (currentAchievement != null && coinsToAdd > 0)
        {
            ActivateCoinsParticle(currentAchievement.transform.position);
        }
        totalCoins += coinsToAdd;
        AddCurrency(coinsToAdd, totalCoins, labelCoinsToAdd, labelTotalCoins);
    }

    private void AddPoints(long pointsToAdd)
    {
        if (currentAchievement != null && pointsToAdd > 0)
        {
            ActivatePointsParticle(currentAchievement.transform.position);
        }
        totalPoints += pointsToAdd;
        AddCurrency(pointsToAdd, totalPoints, labelPointsToAdd, labelTotalPoints);
    }

    private void AddCards(long cardsToAdd)
    {
        if (currentAchievement != null && cardsToAdd > 0)
        {
            ActivateCardsParticle(currentAchievement.transform.position);
        }
        totalCards += cardsToAdd;
        AddCurrency(cardsToAdd, totalCards, labelCardsToAdd, labelTotalCards);
    }

    private void AddCurrency(long amountToAdd, long totalAmount, tk2dTextMesh labelToAdd, LabelAnimatedNumber labelTotal)
    {
        // A zero amount changes no label; the caller has already added it to the total.
        if (amountToAdd > 0)
        {
            labelToAdd.text = string.Format("+ {0}", amountToAdd.ToStringLocale());
            labelToAdd.SetActive(true);
            labelTotal.SetNextValue(totalAmount);
            // Each positive addition schedules hiding all three "+" labels one second later; for
            // example, coins and points added together both vanish at the same one-second mark.
            Invoke("DeactivateToAddLabels", 1F);
        }
    }

    private void DeactivateToAddLabels()
    {
        labelCoinsToAdd.SetActive(false);
        labelPointsToAdd.SetActive(false);
        labelCardsToAdd.SetActive(false);
    }

    public void ShowBuyCardsRewards()
    {
        BingoGameScene gameScene = Node.CurrentScene as BingoGameScene;
        // Outside a bingo game scene, the origin shows 0 cards bought.
        int cardsBought = gameScene == null ? 0 : gameScene.CurrentRoomStatistics.LastCardsBought;

        PlayAchievementPlacedSound();
        currentAchievement = buyCardOrigin;

        buyCardOrigin.SetAmount(cardsBought);
        buyCardOrigin.Activate();
        DeactivateCurrencyParticles();
        AddPoints(achievements.GetTotalBuyCardsPoints());
    }

    public void ShowLuckyBallsRewards()
    {
        PlayAchievementPlacedSound();
        currentAchievement = luckyBallOrigin;
        DeactivateCurrencyParticles();
        // The origin lights up only when lucky-ball achievements exist, but the amounts are added
        // either way, and zeros show nothing.
        if (achievements.HasLuckyBallAchievements())
        {
            luckyBallOrigin.Activate();
        }
        AddCoins(achievements.GetTotalLuckyBallCoins());
        AddPoints(achievements.GetLuckyBallPoints());
        AddCards(achievements.GetLuckyBallCards());
    }

    /// <summary>
    /// The passed object is not used; each finished medal animation advances the queue by one.
    /// </summary>
    public void OnMedalAnimationFinished(GameObject thisGameObject)
    {
        UpdateGameplayPrizeActivations();
    }

    public void PlayMedalMergedSound()
    {
        TaldaRio.PersistentSingleton<GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonSFXKeys.SFX_006);
        ActivateGameplayParticle();
    }

    private void ActivateGameplayParticle()
    {
        // Each CARDS or COINS prize reactivates the same particle object, so at most one coin and
        // one card particle show, both at the gameplay origin.
        foreach (BingoPrize prize in achievements.GetGameplayPrizesWon())
        {
            if (prize.Type == BingoPrizeType.CARDS)
            {
                ActivateCardsParticle(gameplayOrigin.transform.position);
            }
            else if (prize.Type == BingoPrizeType.COINS)
            {
                ActivateCoinsParticle(gameplayOrigin.transform.position);
            }
        }
    }

    public void PlayAchievementEnterSound()
    {
        TaldaRio.PersistentSingleton<GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonSFXKeys.SFX_007);
    }

    public void PlayAchievementPlacedSound()
    {
        TaldaRio.PersistentSingleton<GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonSFXKeys.SFX_008);
    }

    public override void Close()
    {
        // The campaign decision runs on every close path, including the 20-second timer, the
        // accept button and the null-achievements case.
        CampaignsLogic();
        base.Close();
    }
}
