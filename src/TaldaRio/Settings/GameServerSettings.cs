/*
 * Abstract base for a game's own settings group, registered under the name game. Each game derives
 * from it with its own settings and changed-event types.
 */
#region namespaces

using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.Assertions;


#endregion

namespace TaldaRio.Settings
{
    [Name("game")]
    [Setting(false)]
    public abstract class GameServerSettings<TSettings, TSettingsEvent> : SettingsGroup<TSettings, TSettingsEvent> , IGameServerSettings
        where TSettings : IGameServerSettings
        where TSettingsEvent : BaseSettingsChangedEvent<TSettings>
    {
    }
}
