/*
 * This animation event always uses ANIM_EVENT_SHOUT as its name and carries the shout as its data.
 */
namespace TaldaRio.Events
{
    public class PlayShoutAnimEvent : BaseAnimationEvent
    {
        public PlayShoutAnimEvent(string shout) : base(ANIM_EVENT_SHOUT, shout) { }
    }
}
