/*
 * Adds sound effects and reward display to the shooting minigame by reacting to named Spine events
 * after the base has logged them. Four event names each play their own sound. "ShowReward" makes
 * the UI show the prize message.
 */
using Bingo.SFX;

namespace Bingo.Minigames
{
    public class Space75Minigame : ShootingMinigame
    {
        protected override void OnAnimationEvent(string eventName, int currentTarget)
        {
            base.OnAnimationEvent(eventName, currentTarget);

            // Names match exactly and with case; any other event is only logged by the base.
            switch (eventName)
            {
                case "RocketLaunch":
                    gameClient.Shouter.Shout(MinigameSFXKeys.ROCKET_LAUNCH);
                    break;
                case "Laser":
                    gameClient.Shouter.Shout(MinigameSFXKeys.LASER);
                    break;
                case "Cannon":
                    gameClient.Shouter.Shout(MinigameSFXKeys.CANNON);
                    break;
                case "Explosion":
                    gameClient.Shouter.Shout(MinigameSFXKeys.EXPLOSION);
                    break;
                case "ShowReward":
                    // This leads the UI to raise TriggerOnRewardShown.
                    ui.SetRewardVisible(true);
                    break;
            }
        }
    }
}
