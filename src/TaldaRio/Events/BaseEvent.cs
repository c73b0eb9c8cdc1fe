/*
 * This is the base for events backed by a Hashtable. Subclasses read the payload through Get, or
 * through GetEnum for enum values.
 */
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio.Events
{
    public abstract class BaseEvent : IEvent
    {
        private readonly Hashtable data;

        protected BaseEvent(Hashtable data = null)
        {
            this.data = data;
        }

        protected T Get<T>(string key, T defaultValue)
        {
            return data.Get(key, defaultValue);
        }

        protected TEnumType GetEnum<TEnumType>(string key, TEnumType defaultValue)
        {
            // The default is converted to an int before the lookup, so the stored value must be an
            // int for ToEnum to convert back.
            return Get(key, System.Convert.ToInt32(defaultValue)).ToEnum<TEnumType>();
        }
    }
}
