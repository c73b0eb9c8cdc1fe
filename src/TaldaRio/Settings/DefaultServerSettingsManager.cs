/*
 * Concrete server settings manager that binds the generic ServerSettingsManager to
 * DefaultGameServerSettings and its changed event.
 */
#region namespaces

using TaldaRio.Events;
using TaldaRio.Extensions;


#endregion

namespace TaldaRio.Settings
{
    public class DefaultServerSettingsManager : ServerSettingsManager<DefaultServerSettingsManager, DefaultGameServerSettings, DefaultGameServerSettingsChangedEvent>
    {
    }
}
