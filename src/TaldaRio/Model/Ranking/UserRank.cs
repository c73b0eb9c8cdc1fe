/*
 * Wraps one player's ranking entry and reads each key when its property is used. A missing user,
 * position or league reads as -1, and a missing nickname reads as "JohnDoe".
 */
namespace TaldaRio.Model.Ranking
{
	public class UserRank : SFSObjectWrapper<UserRank>
	{
		public UserRank(object obj) : base(obj) { }

		public long IdUser => GetLong("idUser", -1);

		public string Nickname => GetString("nickname", "JohnDoe");

		public long Points => GetLong("points");

		public long WeekPoints => GetLong("weekPoints");

		public int WeekGames => GetInt("weekGames");

		public int WeekWonGames => GetInt("weekWonGames");

		public int WeekTrophies => GetInt("weekTrophies");

		public int WeekStartTrophies => GetInt("weekStartTrophies");

		public int Position => GetInt("position", -1);

		public short League => GetShort("league", -1);
	}
}
