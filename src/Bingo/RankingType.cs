namespace Bingo
{
	/// <summary>
	/// Leagues of the ranking service that are not player leagues (RankingApiRequests.GetRanking).
	/// </summary>
	public static class RankingType
	{
		public const short TOURNAMENTS = 1;
	}
}
