/*
 * This immutable event carries an error message and a numeric code. It is not backed by a
 * Hashtable, so it implements IEvent directly.
 */
namespace TaldaRio.Events
{
    public class FrontendErrorEvent : IEvent
    {
        public FrontendErrorEvent(string message, int code)
        {
            Message = message;
            Code = code;
        }

        public string Message { get; private set; }
        public int Code { get; private set; }
    }
}
