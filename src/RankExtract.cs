/*
 * Builds a read-only leaderboard entry from an SFS array, reading each field from the slot
 * position given by RankInfo.Slot and passing a fallback value for each slot.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

public class RankExtract
{
    public RankExtract(ISFSArray data)
    {
        GlobalId = data.GetLong((int) RankInfo.Slot.ID, -1);
        // Not read from the array; every instance built here starts with -1.
        ServerId = -1;
        Nickname = data.GetString((int) RankInfo.Slot.NICK, "Player");
        Level = data.GetInt((int) RankInfo.Slot.LEVEL, 0);
        WeekPoints = data.GetInt((int) RankInfo.Slot.POINTS, 0);
        TotalPoints = data.GetLong((int) RankInfo.Slot.CURRENCY_COLLECTED, 0);
    }

    public long GlobalId { get; private set; }
    public int ServerId { get; private set; }
    public string Nickname { get; private set; }
    public int Level { get; private set; }
    public int WeekPoints { get; private set; }
    public long TotalPoints { get; private set; }
}
