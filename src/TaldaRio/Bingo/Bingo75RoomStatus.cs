/*
 * Wraps a room's status. State, start date and rate counters are read live, while the rate
 * sequence is cached in UpdateObject and falls back to an empty array when absent.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio.Bingo
{
    public class Bingo75RoomStatus : SFSObjectWrapper<Bingo75RoomStatus>
    {
        public Bingo75RoomStatus(object obj) : base(obj)
        {
        }

        public string State
        {
            get { return GetString("state", string.Empty); }
        }

        public long StartDate
        {
            get { return GetLong("startDate", 0); }
        }  
    
        public int RateSequenceIndex
        {
            get { return GetInt("rateSequenceIndex", 0); }
        }

        public string[] RateSequence { get; private set; }

        public int RateSequenceIncrementPerMatch
        {
            get { return GetInt("rateSequenceIncrementPerMatch", 0); }
        }

        public override void UpdateObject()
        {
            base.UpdateObject();
            
            RateSequence = GetStringArray("rateSequence", new string[] { });
        }
    }
}
