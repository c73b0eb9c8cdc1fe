/*
 * Holds the daily bonus state sent by the server: whether a bonus is granted, the last and next
 * collect times, a first-collect flag, the per-day gift list and the recollection details.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;
using TaldaRio.Settings;

namespace TaldaRio
{
    public class DailyBonusModel : SFSObjectWrapper<DailyBonusModel>
    {
        public DailyBonusModel(object obj) : base(obj)
        {
        }

        public bool GrantBonus => GetBool("grantBonus", false);

        /// <summary>
        /// Both collect timestamps read 0 when their keys are absent.
        /// </summary>
        public long LastCollect => GetLong("lastCollect", 0);

        public long NextCollect => GetLong("nextCollect", 0);

        public bool FirstCollectInAnyGame => GetBool("firstCollectInAnyGame", false);

        public List<DailyBonusDayModel> LoginBenefits;

        public RecollectionInfoModel RecollectionInfo;

        public override void UpdateObject()
        {
            base.UpdateObject();
            // The per-day list comes from the "loginGifts" key, not from a key named after the
            // field.
            LoginBenefits = CreateFromArray<DailyBonusDayModel>(GetCollection("loginGifts", new SFSArray()));
            RecollectionInfo = CreateOrEmpty<RecollectionInfoModel>(GetObject("recollectionInfo", null));
        }
    }
}
