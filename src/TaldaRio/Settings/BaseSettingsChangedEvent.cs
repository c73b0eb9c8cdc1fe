/*
 * Event types that pair a settings group with a name, for the IEvent system to publish when
 * settings change.
 */
#region namespaces

using TaldaRio.Events;

#endregion

namespace TaldaRio.Settings
{
    /// <summary>
    /// Name and Value are set once in the constructor, and their private setters keep them
    /// read-only for subscribers.
    /// </summary>
    public abstract class BaseSettingsChangedEvent<TSettingsGroup> : IEvent
    {
        protected BaseSettingsChangedEvent(string name, TSettingsGroup value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public TSettingsGroup Value { get; private set; }
    }

    /// <summary>
    /// The constraint limits the payload to an ISettingsGroup; MetaData uses this type as its event
    /// type.
    /// </summary>
    public class NoopChangedEvent<TSettingsGroup> : BaseSettingsChangedEvent<TSettingsGroup>
        where TSettingsGroup : ISettingsGroup
    {
        public NoopChangedEvent(string name, TSettingsGroup value) : base(name, value)
        {
        }
    }

    public class GlobalSettingsChangedEvent : BaseSettingsChangedEvent<ISettingsGroup>
    {
        public GlobalSettingsChangedEvent(string name, ISettingsGroup value) : base(name, value)
        {
        }
    }
}
