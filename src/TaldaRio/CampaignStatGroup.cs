/*
 * IStatGroup implementation that declares no members of its own.
 */
using TaldaRio.Profiling;

namespace TaldaRio
{
	public class CampaignStatGroup : IStatGroup
	{
	}
}
