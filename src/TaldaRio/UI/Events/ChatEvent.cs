/*
 * Chat events hold the chat widget and message; the send variant adds a validator delegate that
 * Validate calls with the listener's verdict.
 */
using TaldaRio.Events;

namespace TaldaRio.UI.Events
{
	/// <summary>
	/// Both values are set once in the constructor.
	/// </summary>
	public abstract class ChatEvent : IEvent
	{
		public WidgetChat Chat { get; private set; }

		public string Message { get; private set; }

		public ChatEvent(WidgetChat widget, string message)
		{
			Chat = widget;
			Message = message;
		}
	}

	public class ChatSendValidateEvent : ChatEvent, IValidationEvent
	{
		private EventValidatror validator;

		public ChatSendValidateEvent(WidgetChat widget, string message, EventValidatror Validatror) : base(widget, message)
		{
			validator = Validatror;
		}

		public void Validate(bool isValid)
		{
			validator(isValid);
		}
	}
}
