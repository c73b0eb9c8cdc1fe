/*
 * This is the abstract base for app lifecycle events; it passes an optional Hashtable payload
 * through to BaseEvent.
 */
using System.Collections;

namespace TaldaRio.Events
{
    public abstract class AppLifeCycleEvent : BaseEvent
    {
        protected AppLifeCycleEvent(Hashtable data = null) : base(data) { }
    }
}
