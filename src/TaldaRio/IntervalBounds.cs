/*
 * Whether an interval bound is open or closed.
 */
namespace TaldaRio {
    public enum IntervalBounds {
        Open,
        Closed
    }
}
