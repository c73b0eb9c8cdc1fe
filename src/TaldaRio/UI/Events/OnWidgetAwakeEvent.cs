/*
 * Event that carries a single Widget, set once at construction.
 */
using TaldaRio.Events;

namespace TaldaRio.UI.Events
{
	public class OnWidgetAwakeEvent : IEvent
	{
		public OnWidgetAwakeEvent (Widget Widget)
		{
			this.Widget = Widget;
		}

		public Widget Widget { get; private set; }
	}
}
