/*
 * Renders one row of a tournament list in one of two modes. InitActiveTournament shows a running
 * tournament with a countdown and a join button. InitPastTournament shows a finished tournament's
 * winner, the player's points and the player's position, and tints the row with one of four
 * Inspector color sets (first, second, third, ended). When a prize is still pending, a collect
 * button replaces the winner group until the collect request succeeds. The join handler uses the
 * client cached in OnAwake, so OnAwake has to run before that button is touched.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Ranking;
using System.Collections;


namespace Bingo {
    public class LastTournamentsRow : Node {

        /// <summary>
        /// Cast from the base gameClient with `as`, so it stays null when that client is not a
        /// BingoGameClient; only the join handler reads it.
        /// </summary>
        private BingoGameClient bingoGameClient;

        [Header("Labels")]
        public tk2dTextMesh TournamentNameLabel;
        public tk2dTextMesh WeeklyPointsTitleLabel;
        public tk2dTextMesh WeeklyPointsLabel;
        public tk2dTextMesh FinishedLabel;
        public tk2dTextMesh PositionLabel;
        public tk2dTextMesh WinnerTitleLabel;
        public tk2dTextMesh WinnerNameLabel;

        [Header("Widgets")]
        public TimerWidget Timer;

        [Header("Buttons")]
        public Button JoinTournamentButton;
        public Button CollectPrizeButton;
        public Button ShowInfoBoxButton;

        [Header("Colors")]
        public Color FirstBgColor;
        public Color SecondBgColor;
        public Color ThirdBgColor;
        public Color EndedBgColor;
        public Color FirstBoxColor;
        public Color SecondBoxColor;
        public Color ThirdBoxColor;
        public Color EndedBoxColor;
        public Color FirstTextColor;
        public Color SecondTextColor;
        public Color ThirdTextColor;
        public Color EndedTextColor;

        [Header("Sprites")]
        public tk2dBaseSprite LeftBoxSprite;
        public tk2dBaseSprite MiddleBoxSprite;
        public tk2dBaseSprite RightBoxSprite;
        public tk2dBaseSprite BgSprite;
        public tk2dBaseSprite MedalSprite;
        public tk2dBaseSprite CrownSprite;

        [Header("Avatar")]
        public WidgetUserCircleAvatar Avatar;

        [Header("Groups")]
        public GameObject WinnerGroup;
        public GameObject CollectGiftGroup;

        [Header("Grids")]
        public GridLayout WeeklyPointsGrid;

        protected override void OnAwake() {
            base.OnAwake();
            this.bingoGameClient = this.gameClient as BingoGameClient;
        }

        public void InitActiveTournament(BingoTournament tournament) {
            this.TournamentNameLabel.text = tournament.TournamentName;
            // Keeps the label's x but sets local y and z to 0, so in the active layout the name
            // sits at the row's vertical origin.
            this.TournamentNameLabel.transform.localPosition = new Vector3(this.TournamentNameLabel.transform.localPosition.x, 0f, 0f);
            // Counts down from the tournament's start to its end time; DefaultTime is set to the
            // duration right after Init.
            this.Timer.Init(TimerWidget.TimerMode.CountDown, tournament.StartTime, tournament.EndTime, TimerWidget.ProgressDirection.Right);
            this.Timer.DefaultTime = tournament.Duration;
            // Assigned with `=`, so initialising the row again replaces the previous join handler
            // instead of adding a second one.
            this.JoinTournamentButton.OnTouched = delegate (Button b) {
                // Only the room name comes from the tournament; the other four arguments are
                // fixed.
                this.bingoGameClient.RequestRoomJoin(tournament.RoomName, null, false, false, string.Empty);
            };
            // Hides every element that only the finished-tournament layout uses, and disables the
            // info button.
            this.FinishedLabel.gameObject.SetActive(false);
            this.PositionLabel.gameObject.SetActive(false);
            this.MedalSprite.gameObject.SetActive(false);
            this.WinnerGroup.SetActive(false);
            this.CollectGiftGroup.SetActive(false);
            this.ShowInfoBoxButton.Disable();
            this.WeeklyPointsGrid.gameObject.SetActive(false);
            this.CrownSprite.gameObject.SetActive(false);
        }

        /// <summary>
        /// A null uncollectedPrize means no prize is pending; infoBox receives this tournament and
        /// this row's transform when the info button is touched.
        /// </summary>
        public void InitPastTournament(BingoTournamentPlayerHistory tournament, GiftModel uncollectedPrize, LastTournamentsInfoBox infoBox) {
            this.ShowInfoBoxButton.Enable();
            // Added with `+=`, so every call to this method adds one more handler to the same
            // button.
            this.ShowInfoBoxButton.OnTouched += delegate (Button b) {
                infoBox.ShowOrHideBox(tournament, this.transform);
            };

            this.JoinTournamentButton.gameObject.SetActive(false);

            this.TournamentNameLabel.text = tournament.TournamentName;
            this.PositionLabel.gameObject.SetActive(false);
            this.Avatar.Init(tournament.IdWinner);
            this.WinnerNameLabel.text = tournament.NickNameWinner;
            this.Timer.gameObject.SetActive(false);
            this.WeeklyPointsLabel.text = tournament.RankingPoints.ToStringLocale();
            // Asks the grid to lay out again, since the points label text just changed width.
            this.WeeklyPointsGrid.LayoutLater();

            // The winner group is the default; the prize check after the switch may swap it for
            // the collect group.
            this.WinnerGroup.SetActive(true);
            this.CollectGiftGroup.SetActive(false);

            // Positions 1 to 3 get their own background, box and text colors plus a matching
            // medal, and hide the position label. Any other value, including 0, falls to default,
            // which hides the medal and shows the position as text. For example, position 7 shows
            // "#7".
            switch (tournament.Position) {
            case 1:
                this.BgSprite.color = this.FirstBgColor;
                this.LeftBoxSprite.color = this.FirstBoxColor;
                this.MiddleBoxSprite.color = this.FirstBoxColor;
                this.RightBoxSprite.color = this.FirstBoxColor;
                this.TournamentNameLabel.color = this.FirstTextColor;
                this.WeeklyPointsTitleLabel.color = this.FirstTextColor;
                this.WeeklyPointsLabel.color = this.FirstTextColor;
                this.FinishedLabel.color = this.FirstTextColor;
                this.PositionLabel.color = this.FirstTextColor;
                this.WinnerTitleLabel.color = this.FirstTextColor;
                this.WinnerNameLabel.color = this.FirstTextColor;
                this.MedalSprite.SetSprite("Medal1");
                this.PositionLabel.gameObject.SetActive(false);
                break;
            case 2:
                this.BgSprite.color = this.SecondBgColor;
                this.LeftBoxSprite.color = this.SecondBoxColor;
                this.MiddleBoxSprite.color = this.SecondBoxColor;
                this.RightBoxSprite.color = this.SecondBoxColor;
                this.TournamentNameLabel.color = this.SecondTextColor;
                this.WeeklyPointsTitleLabel.color = this.SecondTextColor;
                this.WeeklyPointsLabel.color = this.SecondTextColor;
                this.FinishedLabel.color = this.SecondTextColor;
                this.PositionLabel.color = this.SecondTextColor;
                this.WinnerTitleLabel.color = this.SecondTextColor;
                this.WinnerNameLabel.color = this.SecondTextColor;
                this.MedalSprite.SetSprite("Medal2");
                this.PositionLabel.gameObject.SetActive(false);
                break;
            case 3:
                this.BgSprite.color = this.ThirdBgColor;
                this.LeftBoxSprite.color = this.ThirdBoxColor;
                this.MiddleBoxSprite.color = this.ThirdBoxColor;
                this.RightBoxSprite.color = this.ThirdBoxColor;
                this.TournamentNameLabel.color = this.ThirdTextColor;
                this.WeeklyPointsTitleLabel.color = this.ThirdTextColor;
                this.WeeklyPointsLabel.color = this.ThirdTextColor;
                this.FinishedLabel.color = this.ThirdTextColor;
                this.PositionLabel.color = this.ThirdTextColor;
                this.WinnerTitleLabel.color = this.ThirdTextColor;
                this.WinnerNameLabel.color = this.ThirdTextColor;
                this.MedalSprite.SetSprite("Medal3");
                this.PositionLabel.gameObject.SetActive(false);
                break;
            // BgSprite is not recolored here. The ended colors are applied only when no prize is
            // pending; with a pending prize the row keeps its current colors until collection
            // succeeds.
            default:
                this.MedalSprite.gameObject.SetActive(false);
                this.PositionLabel.text = string.Format("#{0}", tournament.Position.ToString());
                this.PositionLabel.gameObject.SetActive(true);
                if (uncollectedPrize == null) {
                    this.LeftBoxSprite.color = this.EndedBoxColor;
                    this.MiddleBoxSprite.color = this.EndedBoxColor;
                    this.RightBoxSprite.color = this.EndedBoxColor;
                    this.TournamentNameLabel.color = this.EndedTextColor;
                    this.WeeklyPointsTitleLabel.color = this.EndedTextColor;
                    this.WeeklyPointsLabel.color = this.EndedTextColor;
                    this.FinishedLabel.color = this.EndedTextColor;
                    this.PositionLabel.color = this.EndedTextColor;
                    this.WinnerTitleLabel.color = this.EndedTextColor;
                    this.WinnerNameLabel.color = this.EndedTextColor;
                }
                break;
            }

            // With a pending prize, the collect group replaces the winner group and the collect
            // button is wired to that prize's Id.
            if (uncollectedPrize != null) {
                this.WinnerGroup.SetActive(false);
                this.CollectGiftGroup.SetActive(true);

                this.CollectPrizeButton.OnTouched += delegate (Button b) {
                    // On success the row swaps back to the winner group, which is the layout a row
                    // without a pending prize shows.
                    GiftApiRequests.PostCollectGift(uncollectedPrize.Id, delegate (Hashtable onSuccess) {
                        CollectGiftGroup.SetActive(false);
                        WinnerGroup.SetActive(true);

                        // Applies the same ended colors as the default branch, but only for
                        // positions above 3, so podium rows keep their colors after collecting.
                        if (tournament.Position > 3) {
                            this.LeftBoxSprite.color = this.EndedBoxColor;
                            this.MiddleBoxSprite.color = this.EndedBoxColor;
                            this.RightBoxSprite.color = this.EndedBoxColor;
                            this.TournamentNameLabel.color = this.EndedTextColor;
                            this.WeeklyPointsTitleLabel.color = this.EndedTextColor;
                            this.WeeklyPointsLabel.color = this.EndedTextColor;
                            this.FinishedLabel.color = this.EndedTextColor;
                            this.PositionLabel.color = this.EndedTextColor;
                            this.WinnerTitleLabel.color = this.EndedTextColor;
                            this.WinnerNameLabel.color = this.EndedTextColor;
                        }
                    }, delegate (string onError) {
                        // On failure the error is only logged under the HTTP category; the collect
                        // group stays visible, so the button can be touched again.
                        PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error posting gift: {0}", onError));
                    });
                };
            } else {
                this.WinnerGroup.SetActive(true);
                this.CollectGiftGroup.SetActive(false);
            }
        }
    }
}
