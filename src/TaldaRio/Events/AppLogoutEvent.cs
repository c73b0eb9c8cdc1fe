/*
 * This event has no payload and signals a logout; listeners match it by its type alone.
 */
namespace TaldaRio.Events
{
    public class AppLogoutEvent : BaseEvent
    {
        public AppLogoutEvent() : base(null) { }
    }
}
