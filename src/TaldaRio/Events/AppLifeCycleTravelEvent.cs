/*
 * These are lifecycle events for the back button and for travel between scenes. Travel events
 * store the old and new scene names in a Hashtable. The five concrete travel classes differ only
 * in type. EventManager routes each event by its exact runtime type, so listeners must subscribe
 * to each stage separately. A listener registered for the abstract AppLifeCycleTravelEvent is
 * never called by EventManager.TriggerEvent.
 */
using System.Collections;

namespace TaldaRio.Events
{
    public class AppLifeCycleBackButtonEvent : AppLifeCycleEvent
    {
        public AppLifeCycleBackButtonEvent() : base(null){}
    }
    
    public abstract class AppLifeCycleTravelEvent : AppLifeCycleEvent
    {
        /// <summary>
        /// These keys are private, so the scene names can only be read through OldScene and
        /// NewScene, which return empty as the default.
        /// </summary>
        private const string OLD_SCENE_KEY = "oldScene";
        private const string NEW_SCENE_KEY = "newScene";

        protected AppLifeCycleTravelEvent(string oldScene, string newScene)
            : base(new Hashtable(){
                {OLD_SCENE_KEY, oldScene},
                {NEW_SCENE_KEY, newScene}
            })
        { }

        public string OldScene { get { return Get(OLD_SCENE_KEY, string.Empty); } }

        public string NewScene { get { return Get(NEW_SCENE_KEY, string.Empty); } }
    }

    public class AppLifeCycleTravelStartedEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelStartedEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }

    public class AppLifeCycleTravelPreLoadSceneEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelPreLoadSceneEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }

    public class AppLifeCycleTravelNewSceneLoadedEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelNewSceneLoadedEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }
    
    public class AppLifeCycleTravelCompletedEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelCompletedEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }
    
    public class AppLifeCycleTravelOutroCompletedEvent : AppLifeCycleTravelEvent
    {
        public AppLifeCycleTravelOutroCompletedEvent(string oldScene, string newScene) : base(oldScene, newScene) { }
    }
}
