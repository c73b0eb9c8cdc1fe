/*
 * Scroll list that binds a TournamentWinnersListProvider of player groups to pooled
 * WidgetTournamentWinnerRow rows. Init only swaps the data. The provider is a plain list of groups
 * that can start empty with a capacity or wrap an existing list.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Tournaments
{
    [UIWidget(null, null, false, true)]
    public class WidgetTournamentWinnersList : ScrollListPooled<TournamentWinnersListProvider,WidgetTournamentWinnerRow>
    {
        public void Init(TournamentWinnersListProvider winnersList)
        {
            SetData(winnersList);
        }
    }

    public class TournamentWinnersListProvider : ListDataProvider<TournamentPlayerGroup>
    {
        public TournamentWinnersListProvider(int capacity = 0) : base(capacity)
        {
        }

        public TournamentWinnersListProvider(List<TournamentPlayerGroup> winners) : base(winners)
        {
        }
    }
}
