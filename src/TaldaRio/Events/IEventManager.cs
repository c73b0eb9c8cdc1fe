/*
 * Declares type-keyed event dispatch: listeners are registered per event type T, and TriggerEvent
 * takes any IEvent and returns a bool. IQueuedEventManager adds queueing, a queued-check and
 * UpdateQueue.
 */
namespace TaldaRio.Events
{
    public delegate void EventDelegate<T>(T e) where T : IEvent;

    public delegate void EventValidatror(bool isValid);

    public interface IEventManager
    {
        void AddListener<T>(EventDelegate<T> del) where T : IEvent;

        void AddListenerOnce<T>(EventDelegate<T> del) where T : IEvent;

        void RemoveListener<T>(EventDelegate<T> del) where T : IEvent;

        void RemoveAll();

        /// <summary>
        /// This overload checks one specific delegate; the parameterless overload below asks about
        /// any listener for T.
        /// </summary>
        bool HasListener<T>(EventDelegate<T> del) where T : IEvent;

        bool HasListener<T>() where T : IEvent;

        bool TriggerEvent(IEvent e);
    }

    public interface IQueuedEventManager : IEventManager
    {
        bool QueueEvent(IEvent e);

        bool IsEventQueued(IEvent e);

        void UpdateQueue();
    }

    public interface IValidationEvent : IEvent
    {
        /// <summary>
        /// Validate has the same void(bool) shape as EventValidatror, so it can be passed where
        /// that delegate is expected.
        /// </summary>
        void Validate(bool isValid);
    }
}
