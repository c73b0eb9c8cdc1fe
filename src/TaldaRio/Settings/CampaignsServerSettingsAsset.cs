/*
 * Declares an asset type that ties itself to CampaignsServerSettings through
 * ServerSettingsPackageAsset and has no members of its own.
 */
namespace TaldaRio.Settings
{
	public class CampaignsServerSettingsAsset : ServerSettingsPackageAsset<CampaignsServerSettingsAsset, CampaignsServerSettings>
	{
	}
}
