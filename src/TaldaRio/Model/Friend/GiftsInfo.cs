/*
 * Read-only view of daily gift data: the ids of users gifted to and received from, plus the daily
 * send and collect limits. Each property reads the wrapped object on access, with an empty array
 * or 0 passed as the default.
 */
namespace TaldaRio.Model.Friend
{
    public class GiftsInfo : SFSObjectWrapper<GiftsInfo>
    {
        public GiftsInfo(object obj) : base(obj) { }

        public long[] SentToUsers { get { return GetLongArray("sentToUsers", new long[0]); } }

        public long[] ReceivedFromUsers { get { return GetLongArray("receivedFromUsers", new long[0]); } }
        
        public int MaxDailyGiftsSent { get { return GetInt("maxDailyGiftsSent", 0); } }
        
        public int MaxDailyGiftsCollect { get { return GetInt("maxDailyGiftsCollect", 0); } }
    }
}
