/*
 * Pooled scroll-list row with four player slots, WidgetTournamentWinner1 to
 * WidgetTournamentWinner4. On every bind, slot i gets the i-th player of the group, or null when
 * the group is shorter, which hides the slot. For example, a group of three leaves the fourth slot
 * hidden.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.UI;

namespace TaldaRio.Tournaments
{
    [UIWidget("UICoreLib", "Tournaments", false, false)]
    [UIWidgetPooled(false, false, 6, -1, GameObjectPool.PoolBehaviorType.AutoGrow)]
    public class WidgetTournamentWinnerRow : ScrollListPooledElement<TournamentPlayerGroup>
    {
        private List<WidgetTournamentPlayer> winnerList = new List<WidgetTournamentPlayer>();

        protected override void CacheUiElements()
        {
            base.CacheUiElements();

            // The fixed count of four slots matches the four-winner groups that
            // WidgetTournamentWinnersContent builds.
            for (int i = 0;  i < 4; i++)
            {
                winnerList.Add(GetChildWidget<WidgetTournamentPlayer>("WidgetTournamentWinner" + (i + 1)));
            }
            
            this.IncSortingOrderRecursively(gameObject.GetParentSortingOrder());
        }

        protected override void UpdateElements()
        {
            base.UpdateElements();

            for (int i = 0; i < winnerList.Count; i++)
            {   
                // The check Count <= i gives null instead of reading past the end of the group.
                winnerList[i].Init(Data.WinnerList.Count <= i ? null :  Data.WinnerList[i]);
            }
        }
    }
}
