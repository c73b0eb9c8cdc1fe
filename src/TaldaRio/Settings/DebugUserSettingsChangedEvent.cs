namespace TaldaRio.Settings
{
	using TaldaRio.Debugging;
	using TaldaRio.Extensions;
	using TaldaRio.Promotions;
	using TaldaRio.RateFlow;
	using UnityEngine;

	/// <summary>
	/// Change event raised to subscribers when DebugUserSettings values change.
	/// </summary>
	public class DebugUserSettingsChangedEvent : BaseSettingsChangedEvent<DebugUserSettings>
	{
		public DebugUserSettingsChangedEvent( string name, DebugUserSettings value ) : base( name, value )
		{
		}
	}
}
