/*
 * Generic manager that syncs the server settings definition, exposes the game-specific settings
 * group and announces each finished initial sync with ServerSettingsSyncedEvent.
 */
#region namespaces

using TaldaRio.Events;

#endregion

namespace TaldaRio.Settings
{
    #region Events

    public class ServerSettingsSyncedEvent : IEvent
    {

    }
    #endregion

    public class ServerSettingsManager<TManager, TGameSettings, TGameSettingsEvent>
        : SettingsManager<TManager, ServerSettingsDefinition<TGameSettings, TGameSettingsEvent>>
        , IServerSettingsManager
        where TManager : ServerSettingsManager<TManager, TGameSettings, TGameSettingsEvent>
        where TGameSettings : IGameServerSettings
        where TGameSettingsEvent : BaseSettingsChangedEvent<TGameSettings>
    {
        /// <summary>
        /// Runs a complete sync, then queues ServerSettingsSyncedEvent and calls OnInitialized
        /// whether the sync succeeded or failed. Listeners cannot treat the event as proof of fresh
        /// data.
        /// </summary>
        public void InitializeSettingsFromServer(InitializationHandler OnInitialized = null)
        {
            SyncSettings(SyncSettingsState.CompleteSync, success =>
            {
                PersistentEventManager<GlobalEventManager>.QueueEvent(new ServerSettingsSyncedEvent());
                if (OnInitialized != null)
                {
                    OnInitialized();
                }
            });
        }

        /// <summary>
        /// Returns the registered TGameSettings group, typed as IGameServerSettings.
        /// </summary>
        public IGameServerSettings GetGameSettings()
        {
            return GetSettings<TGameSettings>();
        }
    }
}
