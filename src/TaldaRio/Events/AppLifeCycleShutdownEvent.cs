/*
 * This lifecycle event has no payload; PersistentEventManager raises it when the app quits.
 */
namespace TaldaRio.Events
{
    public class AppLifeCycleShutdownEvent : AppLifeCycleEvent
    {
        public AppLifeCycleShutdownEvent() : base(null) { }
    }
}
