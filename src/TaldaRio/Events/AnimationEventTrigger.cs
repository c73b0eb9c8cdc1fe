/*
 * This is a Unity component base that turns a name and data pair into an AnimationEvent for the
 * global event manager. TriggerEvent dispatches it now, while QueueEvent defers it to the queued
 * manager's next Update.
 */
using UnityEngine;

namespace TaldaRio.Events
{
    public abstract class AnimationEventTrigger : MonoBehaviour
    {
        protected AnimationEventTrigger() { }

        public void TriggerEvent(string eventName, string eventData)
        {
            PersistentEventManager<GlobalEventManager>.TriggerEvent(new AnimationEvent(eventName, eventData));
        }

        public void QueueEvent(string eventName, string eventData)
        {
            PersistentEventManager<GlobalEventManager>.QueueEvent(new AnimationEvent(eventName, eventData));
        }
    }
}
