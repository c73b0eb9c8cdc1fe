/*
 * Scroll list that binds a TournamentRoundListProvider of game pairs to pooled
 * WidgetTournamentRoundDuelPair rows. Init only replaces the list's data. The provider is a plain
 * list of pairs that can start empty with a capacity or wrap an existing list.
 */
using System.Collections.Generic;
using TaldaRio.UI;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Tournaments
{
    [UIWidget(null, null, false, true)]
    public class WidgetTournamentRoundList : ScrollListPooled<TournamentRoundListProvider,WidgetTournamentRoundDuelPair>
    {
        public void Init(TournamentRoundListProvider gamesList)
        {
            SetData(gamesList);
        }
    }

    public class TournamentRoundListProvider : ListDataProvider<TournamentGamePair>
    {
        public TournamentRoundListProvider(int capacity = 0) : base(capacity)
        {
        }

        public TournamentRoundListProvider(List<TournamentGamePair> games) : base(games)
        {
        }
    }
}
