using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Ranking;
using System.Collections.Generic;

namespace Bingo {
    /// <summary>
    /// Shows the top of last week's ranking, one avatar, name and points slot per entry in Avatars.
    /// </summary>
    public class LastWeekPodium : Node {
        public List<WidgetUserCircleAvatar> Avatars;
        public List<tk2dTextMesh> NameLabels;
        public List<tk2dTextMesh> PointsLabels;
        public List<GridLayout> Grids;

        /// <summary>
        /// Fills one slot per entry of users, up to the number of Avatars; the other lists must hold
        /// at least as many slots, or indexing throws.
        /// </summary>
        public void Init(List<UserRank> users) {
            for (var i = 0; i < this.Avatars.Count && i < users.Count; i++) {
                this.Avatars[i].Init(users[i].IdUser);
                this.NameLabels[i].text = users[i].Nickname;
                this.PointsLabels[i].text = users[i].WeekTrophies.ToStringLocale();
                this.Grids[i].LayoutLater();
            }
        }
    }
}
