/*
 * An event type carrying a DefaultGameServerSettings value and its name, both passed straight to
 * BaseSettingsChangedEvent.
 */
namespace TaldaRio.Settings {
    public class DefaultGameServerSettingsChangedEvent : BaseSettingsChangedEvent<DefaultGameServerSettings> {
        public DefaultGameServerSettingsChangedEvent(string name, DefaultGameServerSettings value) : base(name, value) { }
    }
}
