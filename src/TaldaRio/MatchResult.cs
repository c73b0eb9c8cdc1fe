/*
 * Exposes a player's match outcome as read-only properties, fetching each field by key from the
 * wrapped object on every access. Numeric fields fall back to -1, the reason to an empty string
 * and the winner flag to false.
 */
using System;


namespace TaldaRio
{
    /// <summary>
    /// This class represents a MatchResult object that is returned to the client with the
    /// <value>SmartFoxMessageType.SetMatchResultReply</value> message
    /// </summary>
    public class MatchResult : SFSObjectWrapper<MatchResult>
    {
        public MatchResult(object obj) : base(obj) {}

        public long IdUser { get { return GetLong("idUser", -1L); } }

        public bool IsWinner { get { return GetBool("isWinner", false); } }

        public string Reason { get { return GetString("reason", string.Empty); } }

        public long Coins { get { return GetLong("coins", -1L); } }

        public int Trophies { get { return GetInt("trophies", -1); } }

        public long PiggyCoins { get { return GetLong("piggyCoins", -1L); } }

        public long Points { get { return GetLong("points", -1L); } }

        /// <summary>
        /// Formats all fields on one line for logging; each value is re-read from the wrapped
        /// object as it is formatted.
        /// </summary>
        public override String ToString()
        {
            return string.Format("[IdUser: {0}, IsWinner: {1}, Reason: {2}, Coins: {3}, Trophies: {4}, PiggyCoins: {5}, Points: {6}]", 
                IdUser, IsWinner, Reason, Coins, Trophies, PiggyCoins, Points);
        }
    }
}
