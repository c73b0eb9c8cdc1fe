/*
 * Base for loaders that create the settings managers and publish them in SubsystemRegistry.
 */
namespace TaldaRio.IOC 
{
    using TaldaRio.Settings;
    using static TaldaRio.PSLog;

    public abstract class SubsystemLoader<T> : ISubsystemLoader where T : SubsystemLoader<T>
    {
        public SubsystemLoader()
        {
            // Constructing any subclass registers it as the registry's loader, replacing any
            // earlier one.
            SubsystemRegistry.Loader = this;
        }

        protected abstract IServerSettingsManager LoadServerSettings();
        
        protected abstract ISettingsManager LoadUserSettings();

        public void LoadSubsystems()
        {
            /// Load server settings.
            SubsystemRegistry.ServerSettingsManager = LoadServerSettings();
            // Server settings load before user settings; a factory returning null makes this
            // GetType call throw.
            L(CommonLogCategories.Subsystems)(Format("Server Settings Manager: {0}", SubsystemRegistry.ServerSettingsManager.GetType().FullName));

            /// Load user settings.
            SubsystemRegistry.UserSettingsManager = LoadUserSettings();
            L(CommonLogCategories.Subsystems)(Format("User Settings Manager: {0}", SubsystemRegistry.UserSettingsManager.GetType().FullName));
        }
    }
}
