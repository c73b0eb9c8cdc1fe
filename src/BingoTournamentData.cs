/*
 * Wraps tournament data attached to a room variable, building the tournament and its lists of
 * winners, rankings and prizes on each UpdateObject. Each list comes from its own key, and an
 * empty SFSArray stands in for a key that is missing. Tournament is built with CreateOrNull, so
 * readers must handle a null tournament, while the lists are built with CreateFromArray even from
 * empty input.
 */
using TaldaRio;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;

public class BingoTournamentData : SFSObjectWrapper<BingoTournamentData>
{
    public BingoTournamentData(object obj) : base(obj)
    {
    }
    public BingoTournament Tournament { get; private set; }
    public List<BingoTournamentPlayer> Winners { get; private set; }
    public List<BingoTournamentPlayer> Ranking { get; private set; }
    /// <summary>
    /// RankingLimited and RankingConnected are filled from their own server keys, not from a
    /// filtered Ranking.
    /// </summary>
    public List<BingoTournamentPlayer> RankingLimited { get; private set; }
    public List<BingoTournamentPlayer> RankingConnected { get; private set; }
    public List<BingoTournamentPrize> Prizes { get; private set; }
    
    public override void UpdateObject()
    {
        base.UpdateObject();
        Tournament = SFSObjectWrapper<BingoTournament>.CreateOrNull(GetObject("tournament", null));
        Winners = SFSObjectWrapper<BingoTournamentPlayer>.CreateFromArray(GetCollection("winners", new SFSArray()));
        Ranking = SFSObjectWrapper<BingoTournamentPlayer>.CreateFromArray(GetCollection("ranking", new SFSArray()));
        RankingLimited = SFSObjectWrapper<BingoTournamentPlayer>.CreateFromArray(GetCollection("rankingLimited", new SFSArray()));
        RankingConnected = SFSObjectWrapper<BingoTournamentPlayer>.CreateFromArray(GetCollection("rankingConnected", new SFSArray()));
        Prizes = SFSObjectWrapper<BingoTournamentPrize>.CreateFromArray(GetCollection("prizes", new SFSArray()));
    }
}
