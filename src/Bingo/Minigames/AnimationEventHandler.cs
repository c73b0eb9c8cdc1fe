/*
 * Delegate for animation events that passes an event name and an int current target.
 */
namespace Bingo.Minigames {

    public delegate void AnimationEventHandler(string eventName, int currentTarget);
}
