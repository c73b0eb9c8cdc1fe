/*
 * Wraps a server object holding recent tournament data, rebuilding the player-history and
 * tournament lists from their arrays each time UpdateObject runs. When a key is missing, an empty
 * SFSArray is passed in its place.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;

using Sfs2X.Entities.Data;
using Sfs2X.Entities;

public class BingoLastTournamentsData : SFSObjectWrapper<BingoLastTournamentsData>
{
	public BingoLastTournamentsData(object obj) : base(obj)
	{
	}

	public List<BingoTournamentPlayerHistory> PlayerHistory { get; private set; }
	public List<BingoTournament> Tournaments { get; private set; }
	public override void UpdateObject()
	{
		base.UpdateObject();
		PlayerHistory = SFSObjectWrapper<BingoTournamentPlayerHistory>.CreateFromArray(GetCollection("playerHistory", new SFSArray()));
		Tournaments = SFSObjectWrapper<BingoTournament>.CreateFromArray(GetCollection("tournaments", new SFSArray()));
	}


}
