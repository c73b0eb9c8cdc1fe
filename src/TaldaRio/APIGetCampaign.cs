/*
 * Subclass of CampaignStat that declares no members, so it behaves only as its base class does.
 */
namespace TaldaRio
{
    public class APIGetCampaign : CampaignStat
    {
        public APIGetCampaign()
        {
        }
    }
}
