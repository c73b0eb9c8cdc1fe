/*
 * Events about a settings manager as a whole, each carrying the manager that raised it; the
 * sync-complete event also carries the sync state and a success flag.
 */
#region namespaces

using TaldaRio.Events;

#endregion

namespace TaldaRio.Settings
{
    public abstract class SettingsManagerEvent : IEvent
    {
        protected SettingsManagerEvent(ISettingsManager manager)
        {
            Manager = manager;
        }

        public ISettingsManager Manager { get; private set; }
    }

    public class SyncCompleteEvent : SettingsManagerEvent
    {
        public SyncCompleteEvent(ISettingsManager manager, SyncSettingsState state, bool success) : base(manager)
        {
            State = state;
            Success = success;
        }

        public SyncSettingsState State { get; private set; }
        public bool Success { get; private set; }
    }

    /// <summary>
    /// Carries only the manager, with no extra data.
    /// </summary>
    public class SettingsManagerInitializedEvent : SettingsManagerEvent
    {
        public SettingsManagerInitializedEvent(ISettingsManager manager) : base(manager)
        {
        }
    }
}
