/*
 * Marks this settings asset obsolete as an error, so any remaining reference fails to compile.
 */
using System;

namespace TaldaRio.Settings {

	[Obsolete("This asset is obsolete, please delete any refs and content related to it", true)]
	public class BundleMetaSettingsAsset : ServerSettingsPackageAsset<BundleMetaSettingsAsset, BundleMetaSettings> {
	}
}
