/*
 * Holds process-wide static references to the subsystem loader and the user and server settings
 * managers.
 */
using TaldaRio.Settings;

namespace TaldaRio.IOC
{
    public interface ISubsystemLoader
    {
        void LoadSubsystems();
    }

    public static class SubsystemRegistry
    {
        /// <summary>
        /// These fields are public and static, so each one stays null until some code assigns it.
        /// </summary>
        public static ISubsystemLoader Loader;

        public static ISettingsManager UserSettingsManager;

        public static IServerSettingsManager ServerSettingsManager;
    }
}
