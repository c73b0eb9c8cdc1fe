/// <summary>
/// Describes one prize tier: the prize amount and the position band from MinPosition to
/// MaxPosition, each defaulting to 0.
/// </summary>
public class BingoTournamentPrize : SFSObjectWrapper<BingoTournamentPrize>
{
	public BingoTournamentPrize(object obj) : base(obj) {}

	public long Prize
	{
		get { return GetLong("prize", 0); }
	}

	public int MinPosition
	{
		get { return GetInt("minPosition", 0); }
	}

	public int MaxPosition
	{
		get { return GetInt("maxPosition", 0); }
	}
}
