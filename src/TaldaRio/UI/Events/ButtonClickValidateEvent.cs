/*
 * Button click event with a validator; Validate passes the listener's verdict straight to that
 * delegate.
 */
using TaldaRio;
using TaldaRio.Events;

namespace TaldaRio.UI.Events
{
	public class ButtonClickValidateEvent : ButtonClickedEvent, IValidationEvent 
	{
		private EventValidatror validator;

		public ButtonClickValidateEvent(Button widget, EventValidatror Validatror) : base(widget)
		{
			this.validator = Validatror;
		}

		public void Validate(bool isValid)
		{
			validator(isValid);
		}
	}
}
