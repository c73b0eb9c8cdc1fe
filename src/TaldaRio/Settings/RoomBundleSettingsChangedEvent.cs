using UnityEngine;

namespace TaldaRio.Settings
{
    /// <summary>
    /// Event emitted when a setting changed
    /// </summary>
    public class RoomBundleSettingsChangedEvent : BaseSettingsChangedEvent<RoomBundleSettings>
    {
        /// <summary>
        /// Carries the setting name and the new RoomBundleSettings value to listeners.
        /// </summary>
        public RoomBundleSettingsChangedEvent(string name, RoomBundleSettings value) : base(name, value)
        {
        }
    }
}
