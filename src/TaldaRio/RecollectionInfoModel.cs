/*
 * Read-only view of the recollection part of the daily bonus status: the day reached, the spacing
 * and streak counts, and flags for repeating the last day, collect availability and today's
 * collection. Counts default to 1, flags to false and the date to 0.
 */
namespace TaldaRio
{
    public class RecollectionInfoModel : SFSObjectWrapper<RecollectionInfoModel>
    {
        public RecollectionInfoModel(object obj) : base(obj)
        {
        }

        public int RecollectionDay => GetInt("recollectionDay", 1);

        public int DaysBetweenCollects => GetInt("daysBetweenCollects", 1);

        public int CollectsConsecutive => GetInt("collectsConsecutive", 1);

        public bool LastDayRepeated => GetBool("lastDayRepeated", false);

        public long LastCollectedDate => GetLong("lastCollectedDate", 0);

        public bool CollectAvailable => GetBool("collectAvailable", false);

        public bool CurrentDayColleted => GetBool("currentDayColleted", false);
    }
}
