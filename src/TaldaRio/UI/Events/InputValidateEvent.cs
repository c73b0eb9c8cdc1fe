/*
 * Carries input data to listeners and lets them answer through Validate, which forwards the result
 * to the delegate given at construction.
 */
using TaldaRio.Events;
using TaldaRio.UI.Events;

namespace TaldaRio.UI.Events
{
	
	#region Background sends events and expects Widgets to validate

	public class InputValidateEvent : IValidationEvent
	{
		private EventValidatror validator;
		public UITypes.InputData InputData;

		public InputValidateEvent (UITypes.InputData inputData, EventValidatror Validator)
		{
			validator = Validator;
			InputData = inputData;
		}

		public void Validate (bool isValid)
		{
			validator (isValid);
		}
	}
	#endregion
}
