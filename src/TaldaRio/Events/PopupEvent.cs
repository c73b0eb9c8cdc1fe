/*
 * These events mark a popup opening or closing. Each one holds the popup and passes an empty,
 * non-null Hashtable to BaseEvent.
 */
using System.Collections;

namespace TaldaRio.Events
{
    public abstract class PopupEvent : BaseEvent
    {
        protected PopupEvent(Popup popup, Hashtable data) : base(data)
        {
            Popup = popup;
        }

        public Popup Popup { get; protected set; }
    }

    public class PopupOpenedEvent : PopupEvent
    {
        public PopupOpenedEvent(Popup popup) : base(popup, new Hashtable()) { }
    }

    public class PopupClosedEvent : PopupEvent
    {
        public PopupClosedEvent(Popup popup) : base(popup, new Hashtable()) { }
    }
}
