/*
 * Declares a minigame animation event handler and minigame error codes.
 */
namespace TaldaRio.Minigames
{
    public delegate void AnimationEventHandler(string eventName, int currentTarget);

    public enum MinigameErrors
    {
        NO_ERROR,
        NO_RESPONSE
    }
}
