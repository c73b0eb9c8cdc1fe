/*
 * Fills one row of a weekly ranking list from a UserRank entry: nickname, avatar, weekly trophies,
 * position and a rank badge. Init sets the text and the default visibility of the position label,
 * laurel and crown, then hands off to ConfigureColorByPosition, which recolours the row and may
 * override that visibility. Because the colour step runs last, its choices win over anything Init
 * set for the same sprite or label.
 */
using TaldaRio;
using TaldaRio.Model.Ranking;
using TaldaRio.Extensions;
using UnityEngine;

namespace Bingo
{
    /// <summary>
    /// The colour fields are grouped by rank (first, second, third, ended), and each group is
    /// applied as a set to the text, side boxes and background.
    /// </summary>
    public class ThisWeekRankingRow : Node
    {
        public tk2dTextMesh NameLabel;

        public tk2dTextMesh WeeklyPointsLabel;

        public tk2dTextMesh PositionLabel;

        public tk2dTextMesh ShadowLabel;

        public WidgetUserCircleAvatar Avatar;

        public tk2dSprite LaurelSprite;

        public tk2dSprite CrownSprite;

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

        public tk2dBaseSprite LeftBoxSprite;

        public tk2dBaseSprite RightBoxSprite;

        public tk2dBaseSprite BgSprite;

        /// <summary>
        /// Visibility follows the position: the laurel only for 1, the crown for 1 to 3, and the
        /// "#N" label only above 3. Position 0 also passes the crown test here and is corrected
        /// afterwards by ConfigureColorByPosition.
        /// </summary>
        public void Init(UserRank user, bool isLocalPlayer, int numberOfPlayers)
        {
            this.NameLabel.text = user.Nickname;
            this.Avatar.Init(user.IdUser);
            this.WeeklyPointsLabel.text = user.WeekTrophies.ToStringLocale();
            // The shadow label mirrors the points text so both layers always show the same
            // locale-formatted number.
            this.ShadowLabel.text = this.WeeklyPointsLabel.text;
            this.PositionLabel.text = string.Format("#{0}", user.Position);
            this.LaurelSprite.SetActive(user.Position == 1);
            this.PositionLabel.SetActive(user.Position > 3);
            this.CrownSprite.SetActive(user.Position <= 3);
            // Must run after the visibility and text above, because the position-0 case overwrites
            // the position label and the crown state set here.
            this.ConfigureColorByPosition(user, isLocalPlayer, numberOfPlayers);
        }

        /// <summary>
        /// Positions 1 to 3 get their own colours and crown sprite. Position 0 is shown as an
        /// unranked "#N+" entry. Every other position keeps its current colours for the local
        /// player and switches to the ended colours for anyone else.
        /// </summary>
        private void ConfigureColorByPosition(UserRank user, bool isLocalPlayer, int numberOfPlayers)
        {
            int position = user.Position;
            switch (position)
            {
                case 1:
                    this.NameLabel.color = this.FirstTextColor;
                    this.PositionLabel.color = this.FirstTextColor;
                    this.LeftBoxSprite.color = this.FirstBoxColor;
                    this.RightBoxSprite.color = this.FirstBoxColor;
                    this.BgSprite.color = this.FirstBgColor;
                    this.CrownSprite.SetSprite("goldCrown");
                    break;
                case 2:
                    this.NameLabel.color = this.SecondTextColor;
                    this.PositionLabel.color = this.SecondTextColor;
                    this.LeftBoxSprite.color = this.SecondBoxColor;
                    this.RightBoxSprite.color = this.SecondBoxColor;
                    this.BgSprite.color = this.SecondBgColor;
                    this.CrownSprite.SetSprite("silverCrown");
                    break;
                case 3:
                    this.NameLabel.color = this.ThirdTextColor;
                    this.PositionLabel.color = this.ThirdTextColor;
                    this.LeftBoxSprite.color = this.ThirdBoxColor;
                    this.RightBoxSprite.color = this.ThirdBoxColor;
                    this.BgSprite.color = this.ThirdBgColor;
                    this.CrownSprite.SetSprite("bronzeCrown");
                    break;
                // Position 0 turns the position label back on and hides the crown that Init
                // enabled. For example, with numberOfPlayers 50 the label reads "#50+". No colours
                // are changed in this case.
                case 0:
                    this.PositionLabel.SetActive(true);
                    this.CrownSprite.SetActive(false);
                    this.PositionLabel.text = string.Format("#{0}+", numberOfPlayers);
                    break;
                // Covers positions above 3, plus any negative value. The local player's row keeps
                // whatever colours it already had, so it stays visually distinct from the others.
                default:
                    if (!isLocalPlayer)
                    {
                        this.NameLabel.color = this.EndedTextColor;
                        this.PositionLabel.color = this.EndedTextColor;
                        this.LeftBoxSprite.color = this.EndedBoxColor;
                        this.RightBoxSprite.color = this.EndedBoxColor;
                        this.BgSprite.color = this.EndedBgColor;
                    }
                    break;
            }
        }
    }
}
