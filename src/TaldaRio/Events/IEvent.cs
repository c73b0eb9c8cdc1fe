namespace TaldaRio.Events
{
    /// <summary>
    /// Marker for everything the event managers can trigger or queue; listeners are keyed by the
    /// event's runtime type.
    /// </summary>
    public interface IEvent
    {
    }
}
