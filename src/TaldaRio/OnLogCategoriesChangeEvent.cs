/*
 * Empty IEvent type with no fields, so any information it carries lies in its type alone.
 */
using TaldaRio.Events;

namespace TaldaRio
{
    public class OnLogCategoriesChangeEvent : IEvent
    {
    }
}
