/*
 * This is the base for animation events, holding a read-only name and data. Every
 * PlayShoutAnimEvent uses ANIM_EVENT_SHOUT as its name.
 */
namespace TaldaRio.Events
{
    public abstract class BaseAnimationEvent : IEvent
    {
        public const string ANIM_EVENT_SHOUT = "animevent.playshout";

        public readonly string Name;
        public readonly string Data;

        protected BaseAnimationEvent(string eventName, string eventData)
        {
            Name = eventName;
            Data = eventData;
        }
    }
}
