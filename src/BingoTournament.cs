/*
 * Wraps one tournament's fields and, on each update, rebuilds two paytables from JSON strings.
 * Point types come from pointsConfig, sorted by value from highest to lowest. Weekly points come
 * from pointsRankingConfig, sorted by numeric key, and this list stays empty when that config does
 * not parse to keyed data.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;

using Sfs2X.Entities.Data;
using Sfs2X.Entities;

public class BingoTournament : SFSObjectWrapper<BingoTournament>
{
	public List<BingoTournamentPaytableElementData> PointsType;
	public List<BingoTournamentPaytableElementData> WeeklyPoints;
	public BingoTournament(object obj) : base(obj)
	{
	}

	public string TournamentName { get { return GetString("name", string.Empty); } }
	public string RoomName { get { return GetString("room", string.Empty); } }
	public long RemainingTime { get { return GetLong("remainingTime", 0); } }
	public int Players { get { return GetInt("players", 0); } }
	public long Pot { get { return GetLong("pot", 0); } }
	public string PointsTypeToEnter { get { return GetString("pointsTypeToEnter", string.Empty); } }
	public int PrizesNumber { get { return GetInt("prizesNumber", 0); } }
	public long LastUpdate { get { return GetLong("lastUpdate", 0); } }
	public string PointsConfig { get { return GetString("pointsConfig", string.Empty); } }
	public string PointsRankingConfig { get { return GetString("pointsRankingConfig", string.Empty); } }
	public long Duration { get { return GetLong("duration", 0); } }
	public long StartTime { get { return GetLong("startTime", 0); } }
	/// <summary>
	/// Derived rather than sent, e.g. start 1000 and duration 500 give 1500.
	/// </summary>
	public long EndTime { get { return StartTime + Duration; } }
	public override void UpdateObject()
	{
		base.UpdateObject();
		var jPointsConfig = PointsConfig.FromJSONString();
		var jPointsRankingConfig = PointsRankingConfig.FromJSONString();
		PointsType = new List<BingoTournamentPaytableElementData>();
		PointsType.Clear();
		WeeklyPoints = new List<BingoTournamentPaytableElementData>();
		WeeklyPoints.Clear();

		// Each value is converted with Convert.ToInt32, so a value that is not numeric throws
		// during the update.
		foreach (string i in jPointsConfig.Keys) {
			PointsType.Add(new BingoTournamentPaytableElementData(i, System.Convert.ToInt32(jPointsConfig[i])));
		}
		if (jPointsRankingConfig != null && jPointsRankingConfig.Keys != null) {
			foreach (string i in jPointsRankingConfig.Keys)
			{
				WeeklyPoints.Add(new BingoTournamentPaytableElementData(i, System.Convert.ToInt32(jPointsRankingConfig[i])));
			}

			// Keys are compared as integers, so "2" comes before "10", unlike a string sort; each
			// key must parse as an int.
			WeeklyPoints.Sort(delegate(BingoTournamentPaytableElementData a, BingoTournamentPaytableElementData b)
			{
				return System.Convert.ToInt32(a.Key).CompareTo(System.Convert.ToInt32(b.Key));
			});
		}

		PointsType.Sort(delegate(BingoTournamentPaytableElementData a, BingoTournamentPaytableElementData b)
		{
			return b.Value.CompareTo(a.Value);
		});
	}
}
