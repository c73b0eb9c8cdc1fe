/*
 * This event has no payload and signals a login; listeners match it by its type alone.
 */
namespace TaldaRio.Events
{
    public class AppLoginEvent : BaseEvent
    {
        public AppLoginEvent() : base(null) { }
    }
}
