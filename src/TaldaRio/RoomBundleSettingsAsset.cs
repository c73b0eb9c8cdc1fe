/*
 * Asset class binding RoomBundleSettings to the server settings package base.
 */
using TaldaRio.Settings;
using UnityEngine;

namespace TaldaRio
{
	public class RoomBundleSettingsAsset : ServerSettingsPackageAsset<RoomBundleSettingsAsset,RoomBundleSettings>
	{
		
	}
}
