/*
 * Event raised for a button click, carrying the clicked Button widget.
 */
using TaldaRio;
using TaldaRio.Events;

namespace TaldaRio.UI.Events
{
	public class ButtonClickedEvent : IEvent
	{
		public ButtonClickedEvent(Button widget)
		{
			Widget = widget;
		}

		public Button Widget { get; private set; }
	}
}
