/*
 * Parses a user snapshot. Most fields are read every time, with -1, an empty string or false when
 * a key is missing. Weekly start trophies, gender and device type are guarded by Has flags and are
 * set only when present.
 */
namespace TaldaRio.REST.Minigames
{
	public class UserExtractWrapper : SFSObjectWrapper<UserExtractWrapper>
	{
		public UserExtractWrapper(object obj) : base(obj) { }

		public long IdUser { get; private set; }
		public int IdVideogame { get; private set; }
		public string NickName { get; private set; }
		public string Locale { get; private set; }
		public long Coins { get; private set; }
		public long Credits { get; private set; }
		public long Points { get; private set; }
		public long WeekPoints { get; private set; }
		public int WeekGames { get; private set; }
		public int WeekTrophies { get; private set; }
		public int WeekWonGames { get; private set; }
		public int Games { get; private set; }
		public int WonGames { get; private set; }
		public bool HasWeekStartTrophies { get; private set; }
		public int WeekStartTrophies { get; private set; }
		public bool HasGender { get; private set; }
		public string Gender { get; private set; }
		public bool HasDeviceType { get; private set; }
		public string DeviceType { get; private set; }
		public bool Online { get; private set; }
		// Methods
		
		override public void UpdateObject ()
		{
			base.UpdateObject ();
			// A -1 in any of these counters or ids can mean the key was missing.
			IdUser = GetLong("idUser",-1);
			// The key here is spelled "idVideoGame", with a capital G.
			IdVideogame = GetInt("idVideoGame",-1);
			NickName = GetString("nickname",string.Empty);
			Locale = GetString("locale",string.Empty);
			Coins = GetLong ("coins", -1);
			Credits = GetLong ("credits", -1);
			Points = GetLong ("points", -1);
			WeekPoints = GetLong ("weekPoints", -1);
			WeekGames = GetInt ("weekGames", -1);
			WeekTrophies = GetInt ("weekTrophies", -1);
			WeekWonGames = GetInt ("weekWonGames", -1);
			Games = GetInt ("games", -1);
			WonGames = GetInt ("wonGames", -1);
			// When a key is absent, its value keeps its previous state: 0 or null on a fresh
			// instance. Check the flag before using it.
			HasWeekStartTrophies = ContainsKey ("weekStartTrophies");
			if (HasWeekStartTrophies)
			{
				WeekStartTrophies = GetInt ("weekStartTrophies", -1);
			}
			HasGender = ContainsKey ("gender");
			if (HasGender)
			{
				Gender = GetString ("gender", string.Empty);
			}
			HasDeviceType = ContainsKey ("deviceType");
			if (HasDeviceType)
			{
				DeviceType = GetString ("deviceType", string.Empty);
			}
			// A missing "online" key reads as offline.
			Online = GetBool ("online", false);
		}
	}
}
