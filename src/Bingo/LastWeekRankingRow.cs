/*
 * Fills one last-week ranking row with a user's name, avatar, weekly trophies and position. The
 * trophy text is copied into a shadow label as well. When the row belongs to the current player,
 * its name and position turn black and its boxes white.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Ranking;
using UnityEngine;

namespace Bingo {
    public class LastWeekRankingRow : Node {

        [Header("Labels")]
        public tk2dTextMesh NameLabel;
        public tk2dTextMesh WeeklyPointsLabel;
        public tk2dTextMesh ShadowLabel;
        public tk2dTextMesh PositionLabel;

        [Header("Avatar")]
        public WidgetUserCircleAvatar Avatar;

        [Header("Sprites")]
        public tk2dBaseSprite LeftBoxSprite;
        public tk2dBaseSprite RightBoxSprite;

        public void Init(UserRank user, int numberOfPlayers) {
            this.NameLabel.text = user.Nickname;
            this.Avatar.Init(user.IdUser);
            this.WeeklyPointsLabel.text = user.WeekTrophies.ToStringLocale();
            this.ShadowLabel.text = this.WeeklyPointsLabel.text;
            this.PositionLabel.text = string.Format("#{0}", user.Position);

            if (user.IdUser == this.gameClient.GetPlayerTalsavikId()) {
                this.NameLabel.color = UnityEngine.Color.black;
                this.PositionLabel.color = UnityEngine.Color.black;
                this.LeftBoxSprite.color = UnityEngine.Color.white;
                this.RightBoxSprite.color = UnityEngine.Color.white;
                // For the player's own row, position 0 is shown as numberOfPlayers with a plus;
                // for example, 500 players gives "#500+". Other users with position 0 keep "#0".
                if (user.Position == 0) {
                    this.PositionLabel.text = string.Format("#{0}+", numberOfPlayers);
                }
            }
        }
    }
}
