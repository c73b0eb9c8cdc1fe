/*
 * This is a component base that wraps a shout name in a PlayShoutAnimEvent and sends it through
 * the global event manager, either at once or queued for a later update.
 */
namespace TaldaRio.Events
{
    public abstract class AnimationEventShouterTrigger : AnimationEventTrigger
    {
        protected AnimationEventShouterTrigger() { }

        public void PlayShout(string shout)
        {
            PersistentEventManager<GlobalEventManager>.TriggerEvent(new PlayShoutAnimEvent(shout));
        }

        public void QueueShout(string shout)
        {
            PersistentEventManager<GlobalEventManager>.QueueEvent(new PlayShoutAnimEvent(shout));
        }
    }
}
