/*
 * Shows a tournament's prize pool as its pot plus the given jackpot, formatted for the locale.
 */
using TaldaRio;
using TaldaRio.Extensions;
public class BingoTournamentCoverWidget : Node
{
	public tk2dTextMesh PrizePool;
	public BingoTournamentCoverWidget()
	{
	}
	public void UpdateTournamentCover(BingoTournament tournament, long jackpot)
	{
		PrizePool.text = (tournament.Pot + jackpot).ToStringLocale();
	}
}
