/*
 * This attribute marks an event type as rejected or kept when it has no listener.
 * QueuedEventManager keeps events marked false for retry.
 */
using System;

namespace TaldaRio.Events
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class EventInfoAttribute : Attribute
    {
        public EventInfoAttribute(bool rejectIfNoListener = true)
        {
            RejectIfNoListener = rejectIfNoListener;
        }

        public bool RejectIfNoListener { get; private set; }
    }
}
