/*
 * Change event that carries a UserInboxSettings group and its name to BaseSettingsChangedEvent.
 */
using TaldaRio.Extensions;
using TaldaRio.Jobs;

namespace TaldaRio.Settings
{
	public class UserInboxSettingsChangedEvent : BaseSettingsChangedEvent<UserInboxSettings>
	{
		public UserInboxSettingsChangedEvent(string name, UserInboxSettings value) : base(name, value)
		{
		}
	}
}
