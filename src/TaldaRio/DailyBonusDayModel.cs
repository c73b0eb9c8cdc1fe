/*
 * Describes one day of the daily bonus track: its day number, which defaults to 1, and the list of
 * benefits granted on that day.
 */
using TaldaRio.REST.Minigames;
using Sfs2X.Entities.Data;
using System.Collections.Generic;

namespace TaldaRio
{
    public class DailyBonusDayModel : SFSObjectWrapper<DailyBonusDayModel>
    {
        public DailyBonusDayModel(object obj) : base(obj)
        {
        }

        public int Day => GetInt("day", 1);

        public List<BenefitWrapper> Benefits;

        public override void UpdateObject()
        {
            base.UpdateObject();
            // A missing "benefits" key falls back to an empty SFSArray.
            Benefits = CreateFromArray<BenefitWrapper>(GetCollection("benefits", new SFSArray()));
        }
    }
}
