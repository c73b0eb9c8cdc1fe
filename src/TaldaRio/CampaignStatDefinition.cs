/*
 * Abstract bases for campaign statistics: CampaignStatDefinition ties IStatDefinition to a
 * CampaignStatGroup type, and CampaignStat fixes that type to CampaignStatGroup.
 */
using TaldaRio.Profiling;
using TaldaRio.Settings;

namespace TaldaRio
{
	public abstract class CampaignStatDefinition<TCampaignStatGroup> : IStatDefinition<TCampaignStatGroup>
		where TCampaignStatGroup : CampaignStatGroup
	{
        protected CampaignStatDefinition()
        {
        }
    }

	public abstract class CampaignStat : CampaignStatDefinition<CampaignStatGroup>
	{
        protected CampaignStat()
        {
        }
    }
}
