/*
 * Wraps a SmartFoxServer object holding daily bonus data. Scalar properties read their key on each
 * access and fall back to a default. The day list, extra item and wheel array are built only when
 * UpdateObject runs, and each day entry wraps its own benefits list the same way.
 */
using TaldaRio;
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio {
    public class DailyBonus : SFSObjectWrapper<DailyBonus> {

        public DailyBonus(object obj) : base(obj) { }

        public List<DailyBonusDayInfo> DayInfo { get; private set; }
        public long LastCollectedCoins { get { return GetLong("lcc", 0L); } }
        public long NextCollectedCoins { get { return GetLong("ncc", 0L); } }
        public int TimeMinutesCollectedCoin { get { return GetInt("tcc", 0); } }
        public bool GrantBonus { get { return GetBool("grantBonus", false); } }
        public Item ExtraItem { get; private set; }
        public int WheelPrize { get { return GetInt("wheelPrize", 0); } }
        public int[] WheelData { get; private set; }

        /// <summary>
        /// Missing day or wheel data falls back to an empty SFSArray or int array, so the lists
        /// come from empty input rather than null.
        /// </summary>
        public override void UpdateObject() {
            base.UpdateObject();

            DayInfo = SFSObjectWrapper<DailyBonusDayInfo>.CreateFromArray(GetCollection("db", new SFSArray()));
            ExtraItem = SFSObjectWrapper<Item>.CreateOrNull(GetObject("extraItem", null));
            WheelData = GetIntArray("wheelData", new int[0]);

        }
    }

    public class DailyBonusDayInfo : SFSObjectWrapper<DailyBonusDayInfo> {
        public DailyBonusDayInfo(object obj) : base(obj) { }

        public List<Benefit> Benefits { get; private set; }
        /// <summary>
        /// Defaults to -1 rather than 0, so an absent friend count can be told apart from zero
        /// friends.
        /// </summary>
        public int ConnectedFriends { get { return GetInt("f", -1); } }
        public int CoinsPerfFriend { get { return GetInt("cf", 0); } }

        public override void UpdateObject() {
            base.UpdateObject();

            Benefits = SFSObjectWrapper<Benefit>.CreateFromArray(GetCollection("b", new SFSArray()));
        }
    }
}
