/// <summary>
/// Reads one tournament player's fields by key from a wrapped server object. Fallbacks are 0 for
/// numbers, false for IsRanking, an empty nickname and -1 for Position.
/// </summary>
public class BingoTournamentPlayer : SFSObjectWrapper<BingoTournamentPlayer>
{	
	public BingoTournamentPlayer(object obj) : base(obj) {}

	public long Id
	{
		get { return GetLong("id", 0);	}
	}

	public string Nickname
	{
		get { return GetString("nickName", string.Empty); }
	}

	public long PointsWon
	{
		get { return GetLong("wonPoints", 0); }
	}

	public long WonPointsPrev
	{
		get { return GetLong("wonPointsPrev", 0); }
	}

	public bool IsRanking
	{
		get { return GetBool("isRanking", false); }
	}

	public int Position
	{
		get { return GetInt("position", -1); }
	}

	public long Prize
	{
		get { return GetLong("prize", 0); }
	}

	public int PointsRanking
	{
		get { return GetInt("pointsRanking", 0); }
	}
}
