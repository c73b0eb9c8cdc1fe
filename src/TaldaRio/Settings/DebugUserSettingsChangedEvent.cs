/*
 * Carries a changed DebugUserSettings value under a name through the shared settings-changed event
 * base.
 */
namespace TaldaRio.Settings
{
	using TaldaRio.Extensions;
	using UnityEngine;

	public class DebugUserSettingsChangedEvent : BaseSettingsChangedEvent<DebugUserSettings>
	{
		public DebugUserSettingsChangedEvent( string name, DebugUserSettings value ) : base( name, value )
		{
		}
	}
}
