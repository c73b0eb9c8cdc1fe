/*
 * Fills in the end-of-match popup from a list of match results. Init finds the local player's
 * result, then fills the avatars, the localized outcome texts, the reward band and the bottom
 * buttons in turn. Each step that hides an element re-runs the owning GridLayout so the remaining
 * items close the gap. Two steps can hide the rematch button: InitBottomButtons by room type and
 * HideButtonsLogic for rookie rooms, and neither shows it again. Button handlers are wired once in
 * OnAwake.
 */
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;
using Settings = TaldaRio.Settings;

public class PopupBasicEndGame : PopupEndGameBase
{
    [Header("PopupBasicEndGame: needed references")]
    [SerializeField] private GameObject benefitsContainer;
    [SerializeField] private GameObject playerContainer;

    [SerializeField] private AvatarLayout avatarLayoutMain;
    [SerializeField] private AvatarLayout avatarLayoutPair;

    [SerializeField] private BenefitsLayout benefitsLayout;

    [SerializeField] private tk2dBaseSprite bandOutcomeBg;
    [SerializeField] private tk2dTextMesh bandOutcomeLabel;
    [SerializeField] private tk2dTextMesh outcomeReasonLabel;

    [SerializeField] private GridLayout buttonsContainer;
    [SerializeField] private Button buttonBackToLobby;
    [SerializeField] private tk2dTextMesh rematchButtonLabel;
    [SerializeField] private Button buttonPlayAgain;
    [SerializeField] private tk2dTextMesh toLobbyButtonLabel;

    /// <summary>
    /// Dismisses the manual-absent popup before wiring the two buttons; DismissManualAbsent is
    /// virtual, so a subclass can replace that step.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        DismissManualAbsent();

        buttonBackToLobby.OnTouched = (Button _) => { ExitGame(); };
        buttonPlayAgain.OnTouched = (Button _) => { RepeatGame(); };
    }

    protected virtual void DismissManualAbsent()
    {
        GameClient.Instance.CloseManualAbsentPopup();
    }

    public void Init(MatchResult[] matchResults)
    {
        // First throws if no result matches the local player's id, so matchResults must contain
        // the local player.
        var localPlayerResult = matchResults.First(any => gameClient.GetPlayerTalsavikId() == any.IdUser);
        InitCommon(localPlayerResult.IsWinner);

        var isPairGame = gameClient.GetRoomPairs();
        // In pair games the teammate is the other result on the same side, found by an equal
        // IsWinner and a different IdUser; First throws if there is none, and outside pair games
        // the value stays null.
        var pairPlayerResult =
            !isPairGame ? null : matchResults.First(any => any.IsWinner == localPlayerResult.IsWinner && localPlayerResult.IdUser != any.IdUser);

        InitAvatars(isPairGame, localPlayerResult, pairPlayerResult);
        InitTranslations(localPlayerResult.Reason);
        InitBenefits(localPlayerResult);
        InitBottomButtons();
        HideButtonsLogic();
    }

    private void HideButtonsLogic()
    {
        var hasRookieHideButton = Settings.DefaultGameServerSettings.Options.RookieHideButtons;
        if(hasRookieHideButton)
        {
            var roomVars = gameClient.GetRoomVariables("r");
            var isRookieGame = roomVars != null && roomVars.GetBool("rookie", false);
            // This runs after InitBottomButtons and only hides the button, re-laying out the grid.
            if (isRookieGame)
            {
                buttonPlayAgain.SetActive(false);
                buttonsContainer.Layout();
            }
        }
    }

    private void InitBenefits(MatchResult localPlayerResult)
    {
        // The band colour follows IsWinner, using the first hex value for a win and the second for
        // a loss.
        bandOutcomeBg.color = localPlayerResult.IsWinner ? "00CC48FF".HexToColor(Color.green) : "FF1600FF".HexToColor(Color.red);

        if (!Settings.DefaultGameServerSettings.NewRankingActive)
        {
            benefitsLayout.benefitsTrophy.SetActive(false);
            benefitsContainer.GetComponent<GridLayout>().Layout();
        }

        // A zero or negative coin reward hides the coin entry instead of showing +0, and the grid
        // is re-laid so the other entries close up.
        if (localPlayerResult.Coins <= 0)
        {
            benefitsLayout.benefitsCoins.SetActive(false);
            benefitsContainer.GetComponent<GridLayout>().Layout();
        }
        else
        {
            benefitsLayout.benefitsCoinAmountLabel.text = "+{0}".Fmt(localPlayerResult.Coins);
        }

        benefitsLayout.benefitsExpAmountLabel.text = "+{0}".Fmt(localPlayerResult.Points);
        // The three-section format always shows a sign: 12 renders as +12, -5 as -5 and 0 as +0.
        benefitsLayout.benefitsTrophyAmountLabel.text = "{0:+#;-#;+0}".Fmt(localPlayerResult.Trophies);
        benefitsLayout.benefitsTrophySprite.SetSprite(localPlayerResult.IsWinner ? "trophy-win" : "trophy-lose");
    }

    private void InitTranslations(string reason)
    {
        // Without a text key for the full reason, the first dot-separated segment is stripped and
        // normal is prefixed, so timeout.lost becomes normal.lost; all four labels then share that
        // base key.
        var reasonA = !Locales.Instance.HasKey("{0}.text".Fmt(reason)) ? "normal{0}".Fmt(reason.Replace(reason.Split('.')[0], string.Empty)) : reason;
        bandOutcomeLabel.text = Locales.Instance.Get("{0}.title".Fmt(reasonA));
        outcomeReasonLabel.text = Locales.Instance.Get("{0}.text".Fmt(reasonA));
        rematchButtonLabel.text = Locales.Instance.Get("{0}.rematch".Fmt(reasonA));
        toLobbyButtonLabel.text = Locales.Instance.Get("{0}.tolobby".Fmt(reasonA));
    }

    private void InitBottomButtons()
    {
        // Rematch is offered only in single-round, public, non-fast, non-pair rooms; otherwise the
        // button is hidden and the grid re-laid.
        if (gameClient.GetRoomFast() || gameClient.GetRoomPairs() || gameClient.GetRoomRounds() > 1 || gameClient.GetRoomPrivate())
        {
            buttonPlayAgain.SetActive(false);
            buttonsContainer.Layout();
        }
    }

    /// <summary>
    /// pairPlayerResult is read only when isPairs is true, and a null teammate leaves the pair
    /// avatar untouched; non-pair games hide it and reflow the player grid.
    /// </summary>
    private void InitAvatars(bool isPairs, MatchResult localPlayerResult, MatchResult pairPlayerResult)
    {
        avatarLayoutMain.Init(localPlayerResult.IdUser, localPlayerResult.IsWinner);
        if (!isPairs)
        {
            avatarLayoutPair.avatar.SetActive(false);
            playerContainer.GetComponent<GridLayout>().Layout();
        }
        else
        {
            if (pairPlayerResult != null)
            {
                avatarLayoutPair.Init(pairPlayerResult.IdUser, pairPlayerResult.IsWinner);
            }
        }
    }

    [System.Serializable]
    private class AvatarLayout
    {
        public GameObject avatar;
        public AvatarRemoteSprite spriteAvatar;
        public GameObject spriteCrown;

        /// <summary>
        /// Loads the medium avatar for the user and shows the crown only for winners.
        /// </summary>
        public void Init(long idUser, bool isWinner)
        {
            spriteAvatar.SetAvatarSprite(idUser, AvatarRemoteSprite.AvatarType.MediumAvatar);
            spriteCrown.SetActive(isWinner);
        }
    }

    [System.Serializable]
    private class BenefitsLayout
    {
        public GameObject benefitsCoins;
        public GameObject benefitsExperience;
        public GameObject benefitsTrophy;

        public tk2dTextMesh benefitsExpAmountLabel;
        public tk2dSprite benefitsTrophySprite;
        public tk2dTextMesh benefitsTrophyAmountLabel;
        public tk2dTextMesh benefitsCoinAmountLabel;

        /// <summary>
        /// benefitsCoins may be unassigned and is skipped when null, while the experience and
        /// trophy entries must be set.
        /// </summary>
        public void SetActive(bool active)
        {
            if (benefitsCoins != null)
            {
                benefitsCoins.SetActive(active);
            }
            benefitsExperience.SetActive(active);
            benefitsTrophy.SetActive(active);
        }
    }
}
