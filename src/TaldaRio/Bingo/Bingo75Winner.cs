/*
 * Read-only view of one winner entry, used in the winner lists of Bingo75GameStatus; missing keys
 * read as 0 or an empty string.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio.Bingo
{
    public class Bingo75Winner : SFSObjectWrapper<Bingo75Winner>
    {   
        public Bingo75Winner(object obj) : base(obj)
        {
        }

        public long IdUser
        {
            get { return GetLong("idUser", 0); }
        }

        public string Nickname
        {
            get { return GetString("nickname", string.Empty); }
        }

        public string PowerUpUID
        {
        	get { return GetString("powerUpUID", string.Empty); }
        }

        public long Prize
        {
            get { return GetLong("prize", 0); }
        }

        public int Multiplier
        {
        	get { return GetInt("multiplier", 0); }
        }

        public string PrizeType
        {
        	get { return GetString("prizeType", string.Empty); }
        }
    }
}
