/*
 * Wraps SmartFoxServer data objects describing tournaments, their rounds, games, players and
 * prizes, and each scalar property reads its key from the wrapped object on every access. Nested
 * arrays are converted into typed lists only in UpdateObject, after the base update runs, so the
 * lists reflect the data as of the last update. Two small DataProvider classes group two games, or
 * a list of players, for use elsewhere.
 */
using TaldaRio;
using static TaldaRio.UI.UITypes;
using Sfs2X.Entities.Data;
using System.Collections.Generic;

namespace TaldaRio.Tournaments
{
    public class Tournament : SFSObjectWrapper<Tournament>
    {
        public Tournament(object obj) : base(obj) { }

        public int Id { get { return GetInt("id"); } }
        public string Title { get { return GetString("title"); } }
        public int MaxPlayer { get { return GetInt("maxPlayers"); } }
        /// <summary>
        /// This property reads the "coinsl" key as a long.
        /// </summary>
        public long Coins { get { return GetLong("coinsl"); } }
        public int CountPlayers { get { return GetInt("countPlayers"); } }
        public bool Active { get { return GetBool("active"); } }
        public string Description { get { return GetString("description"); } }

        public List<Benefit> Prizes { get; private set; }
        public string Url { get { return GetString("url"); } }
        public List<TournamentRound> Rounds { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            // An empty SFSArray is passed as the fallback for a missing key. Prize entries are
            // wrapped as Benefit objects.
            Prizes = SFSObjectWrapper<Benefit>.CreateFromArray(GetCollection("prize", new SFSArray()));
            Rounds = SFSObjectWrapper<TournamentRound>.CreateFromArray(GetCollection("rounds", new SFSArray()));
        }
    }

    public class TournamentGame : SFSObjectWrapper<TournamentGame>
    {
        public TournamentGame(object obj) : base(obj) { }

        public long Id { get { return GetLong("id"); } }
        public long Start { get { return GetLong("start"); } }
        public long Finish { get { return GetLong("finish"); } }
        public long IdGame { get { return GetLong("idGame"); } }
        
        public List<TournamentPlayer> Players { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            // The player list is rebuilt each time UpdateObject runs and is unset before the first
            // call.
            Players = SFSObjectWrapper<TournamentPlayer>.CreateFromArray(GetCollection("players", new SFSArray()));
        }
    }

    public class TournamentGamePair : DataProvider
    {
        public TournamentGame Game1;
        public TournamentGame Game2;

        /// <summary>
        /// Either game may be passed as given; no checks are made here.
        /// </summary>
        public TournamentGamePair(TournamentGame game1, TournamentGame game2)
        {
            Game1 = game1;
            Game2 = game2;
        }
    }

    public class TournamentPlayer : SFSObjectWrapper<TournamentPlayer>
    {
        public TournamentPlayer(object obj) : base(obj) { }

        public long Id { get { return GetLong("id"); } }
        public long IdUser { get { return GetLong("idUser"); } }
        public int WonGames { get { return GetInt("wonGames"); } }
        public int LossGames { get { return GetInt("lossGames"); } }
        public string Nickname { get { return GetString("nickname"); } }
        public int Level { get { return GetInt("level"); } }
        public bool Winner { get { return GetBool("winner"); } }

    }

    public class TournamentPlayerGroup : DataProvider
    {
        public List<TournamentPlayer> WinnerList;

        public TournamentPlayerGroup(List<TournamentPlayer> winnerList)
        {
            WinnerList = winnerList;
        }

    }

    public class TournamentPrize : SFSObjectWrapper<TournamentPrize>
    {
        public TournamentPrize(object obj) : base(obj) { }

        public string De { get { return GetString("de"); } }
        /// <summary>
        /// The value 1 is passed as the fallback for a missing quantity.
        /// </summary>
        public int Quantity { get { return GetInt("quantity", 1); } }
        public int T { get { return GetInt("t"); } }
        public int Id { get { return GetInt("id"); } }
        public int Int { get { return GetInt("int"); } }
        public string Tr { get { return GetString("tr"); } }
        public Item Item { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            // CreateOrNull is used here, so Item can be null when the object has no item.
            Item = SFSObjectWrapper<Item>.CreateOrNull(GetObject("item"));
        }
    }

    public class TournamentRound : SFSObjectWrapper<TournamentRound>
    {
        public TournamentRound(object obj) : base(obj) { }

        public long Start { get { return GetLong("start"); } }
        public bool Active { get { return GetBool("active"); } }
        public long End { get { return GetLong("end"); } }
        public int Id { get { return GetInt("id"); } }
    }
    
}
