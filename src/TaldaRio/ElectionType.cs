/*
 * Ways to choose among items: all of them, at random, or in sequence.
 */
namespace TaldaRio
{
    public enum ElectionType
    {
        All,
        Random,
        Sequence
    }
}
