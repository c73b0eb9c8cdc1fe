/*
 * Gives a persistent singleton static access to an event manager. On awake it gets or adds a
 * QueuedEventManager component on its own object and sets that component's log category. Each
 * static method forwards to the component, but only while the application is playing and the
 * instance exists; otherwise it does nothing or returns false. GlobalEventManager is the concrete
 * singleton the rest of the code calls.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Events
{
    public abstract class PersistentEventManager<TEventManager> :
        PersistentSingleton<TEventManager, ShowInHierarchy> where TEventManager : PersistentEventManager<TEventManager>
    {
        public QueuedEventManager Manager { get; private set; }

        protected PersistentEventManager() { }

        protected override void OnAwake()
        {
            base.OnAwake();
            // An existing QueuedEventManager on the object is reused rather than a second one
            // being added.
            Manager = this.GetOrAddComponent<QueuedEventManager>();
            Manager.LogCategory = CommonLogCategories.GloablEventManager;
        }

        public static void AddListener<T>(EventDelegate<T> del) where T : IEvent
        {
            // Instance is tested with Unity's bool conversion, which is false for a destroyed
            // object, so calls made during teardown are dropped.
            if (Application.isPlaying && Instance)
            {
                Instance.Manager.AddListener(del);
            }
        }

        public static void AddListenerOnce<T>(EventDelegate<T> del) where T : IEvent
        {
            if (Application.isPlaying && Instance)
            {
                Instance.Manager.AddListenerOnce(del);
            }
        }

        public static void RemoveListener<T>(EventDelegate<T> del) where T : IEvent
        {
            if (Application.isPlaying && Instance)
            {
                Instance.Manager.RemoveListener(del);
            }
        }

        public static void RemoveAll()
        {
            if (Application.isPlaying && Instance)
            {
                Instance.Manager.RemoveAll();
            }
        }

        public static bool HasListener<T>(EventDelegate<T> del) where T : IEvent
        {
            // For a Unity object, != null also treats a destroyed instance as null.
            return Application.isPlaying && Instance != null && Instance.Manager.HasListener(del);
        }

        public static bool TriggerEvent(IEvent e)
        {
            return Application.isPlaying && Instance != null && Instance.Manager.TriggerEvent(e);
        }

        public static bool TriggerEventConditional<T>(System.Func<IEvent> e) where T : IEvent
        {
            return Application.isPlaying && Instance != null && Instance.Manager.TriggerEventConditional<T>(e);
        }

        protected override void OnAppQuit()
        {
            // The event is sent synchronously, so shutdown listeners run before the base class
            // finishes quitting.
            TriggerEvent(new AppLifeCycleShutdownEvent());
            base.OnAppQuit();
        }

        public static bool QueueEvent(IEvent e)
        {
            // Returns false when the instance is absent or when the queue rejects the event.
            return Application.isPlaying && Instance != null && Instance.Manager.QueueEvent(e);
        }

        public static bool IsEventQueued(IEvent e)
        {
            return Application.isPlaying && Instance != null && Instance.Manager.IsEventQueued(e);
        }

        public static void DumpEventInfo()
        {
            if (Application.isPlaying && Instance)
            {
                Instance.Manager.DumpEventInfo();
            }
        }
    }

    public class GlobalEventManager : PersistentEventManager<GlobalEventManager>
    {
        public GlobalEventManager() { }
    }
}
