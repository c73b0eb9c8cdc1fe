/*
 * Stub enum of message billing states.
 */
namespace mp
{
    public enum MessageStatus
    {
        NotSent,
        Pending,
        Billed,
        Failed
    }
}
