namespace Bingo
{
    /// <summary>
    /// The league ids of the rankings that are not trophy leagues (the ranking request's league
    /// argument; -1 asks for no league).
    /// </summary>
    public static class RankingType
    {
        /// <summary>
        /// The ranking of the bingo tournaments.
        /// </summary>
        public const short TOURNAMENTS = 0;
    }
}
