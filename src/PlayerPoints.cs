using Sfs2X.Entities.Data;

public class PlayerPoints
{
	public long TalsavikId;
	public string Nickname;
	public int FinalPoints;
	/// <summary>
	/// Three rounds; AddRoundPoints throws for a round outside 0 to 2.
	/// </summary>
	public int[] RoundPoints = new int[3];

	public PlayerPoints(long talsavikId, string nickname, int[] roundPoints, int finalPoints)
	{
		UpdatePlayerPoints(talsavikId, nickname, roundPoints, finalPoints);
	}
	
	/*
	 * Updates the player points but only updates the roundpoints if set
	 */
	public void UpdatePlayerPoints(long talsavikId, string nickname, int[] roundPoints, int finalPoints)
	{
		TalsavikId = talsavikId;
		Nickname = nickname;
		// A null array keeps the previous round points, so updates can pass only totals.
		if (roundPoints != null) RoundPoints = roundPoints;
		FinalPoints = finalPoints;
	}

	public void AddRoundPoints(int round, int points)
	{
		RoundPoints[round] = points;
	}

	public int CompareTo(PlayerPoints rival)
	{
		if (rival == null) return 1; // any team beats no team
		if (FinalPoints > rival.FinalPoints) return 1; // we WIN
		if (FinalPoints < rival.FinalPoints) return -1; // we LOSE

		return 0; // nobody wins, draw
	}
	
	/// <summary>
	/// Ordering for sorts where lower scores come first; a null rival still ranks below this one.
	/// </summary>
	public int ReverseCompareTo(PlayerPoints rival)
	{
		if (rival == null) return 1; // any team beats no team
		if (FinalPoints < rival.FinalPoints) return 1; // we LOSE
		if (FinalPoints > rival.FinalPoints) return -1; // we WIN

		return 0; // nobody wins, draw
	}
	
	public int CompareTo(PlayerPoints partner, PlayerPoints rival1, PlayerPoints rival2)
	{
		// A missing player on either side counts as a win, not a loss, in both the team and
		// reverse comparisons.
		if (partner == null || rival1 == null || rival2 == null) return 1; // any team beats no team
		
		if (FinalPoints + partner.FinalPoints > rival1.FinalPoints + rival2.FinalPoints) return 1; // we WIN
		if (FinalPoints + partner.FinalPoints < rival1.FinalPoints + rival2.FinalPoints) return -1; // we LOSE

		return 0; // nobody wins, draw
	}
	
	public int ReverseCompareTo(PlayerPoints partner, PlayerPoints rival1, PlayerPoints rival2)
	{
		if (partner == null || rival1 == null || rival2 == null) return 1; // any team beats no team
		
		if (FinalPoints + partner.FinalPoints < rival1.FinalPoints + rival2.FinalPoints) return 1; // we LOSE
		if (FinalPoints + partner.FinalPoints > rival1.FinalPoints + rival2.FinalPoints) return -1; // we WIN

		return 0; // nobody wins, draw
	}
}
