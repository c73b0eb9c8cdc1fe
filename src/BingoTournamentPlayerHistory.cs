/// <summary>
/// Exposes one past-tournament record from a wrapped server object as typed properties. Each
/// property is a single keyed read with a fallback of 0 or an empty string. Date and
/// TournamentStart are returned as raw long values. IdTournament is read as a string, while
/// IdWinner is a long.
/// </summary>
public class BingoTournamentPlayerHistory : SFSObjectWrapper<BingoTournamentPlayerHistory>
{
	public BingoTournamentPlayerHistory(object obj) : base(obj) {}

	public string TournamentName
	{
		get {return GetString("tournamentName", string.Empty);}
	}

	public string TournamentRoom
	{
		get {return GetString("tournamentRoom", string.Empty);}
	}

	public string NickNameWinner
	{
		get {return GetString("nickNameWinner", string.Empty);}
	}

	public long IdWinner
	{
		get {return GetLong ("idWinner", 0);}
	}

	public int Position
	{
		get { return GetInt("position", 0);}
	}

	public long Prize
	{
		get {return GetLong("prize", 0);}
	}

	public string IdTournament
	{
		get {return GetString("idTournament", string.Empty);}
	}

	public long Date
	{
		get {return GetLong("date", 0);}
	}

	public long RankingPoints
	{
		get {return GetLong("rankingPoints", 0);}
	}

	public long TournamentStart
	{
		get {return GetLong("tournamentStart", 0);}
	}
}
