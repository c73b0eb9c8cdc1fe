/*
 * This component plays or queues a CommonSFXKeys value as a shout. It turns the key into a name
 * with Name(true, true) and passes that name to the base methods.
 */
using TaldaRio.Extensions;

namespace TaldaRio.Events
{
    public class CommonAnimationEventShouterTrigger : AnimationEventShouterTrigger
    {
        public CommonAnimationEventShouterTrigger() { }

        public void PlayCommonSFX(CommonSFXKeys shout)
        {
            PlayShout(shout.Name(true, true));
        }

        public void QueueCommonSFX(CommonSFXKeys shout)
        {
            QueueShout(shout.Name(true, true));
        }
    }
}
