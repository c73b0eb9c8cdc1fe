/*
 * This is the concrete animation event that AnimationEventTrigger sends, carrying a name and a
 * data string.
 */
namespace TaldaRio.Events
{
    public class AnimationEvent : BaseAnimationEvent
    {
        public AnimationEvent(string eventName, string eventData) : base(eventName, eventData)
        {

        }
    }
}
