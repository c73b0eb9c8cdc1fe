using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Settings
{
	/// <summary>
	/// Theme settings definition, controls sync collection and locatino of settings used for default client assets
	/// such as Logo, background images, sounds etc
	/// </summary>
	public class ThemeSettingsAsset : ServerSettingsPackageAsset<ThemeSettingsAsset, ThemeSettings>
	{
		//Simply pass through to ServerSettingsPackageAsset to save boilerplate for each settings module, but could maintain additional logic in any settings def.
	}
}
