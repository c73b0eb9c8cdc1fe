/*
 * Concrete SubsystemLoader whose two factories return the default singleton server and user
 * settings managers for LoadSubsystems to register.
 */
namespace TaldaRio.IOC 
{
    using TaldaRio.Settings;

    public class DefaultSubsystemLoader : SubsystemLoader<DefaultSubsystemLoader>
    {
        protected override IServerSettingsManager LoadServerSettings()
        {
            return DefaultServerSettingsManager.GetInstance();
        }

        protected override ISettingsManager LoadUserSettings()
        {
            return DefaultUserSettingsManager.GetInstance();
        }
    }
}
