/*
 * Provides a typed list data provider for Game records; the two constructors forward either an
 * initial capacity or an existing list to the base.
 */
using System.Collections.Generic;
using TaldaRio.Model.Match;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Model.Match
{
    public class GameListProvider : ListDataProvider<Game>
    {
        public GameListProvider(int capacity = 0) : base(capacity)
        {
        }

        public GameListProvider(List<Game> games) : base(games)
        {
        }
    }
}
