namespace TaldaRio.REST
{
    /// <summary>
    /// The outcome of a REST call: its code (RESTClient.SUCCESS, NOT_FOUND...), error type and
    /// message.
    /// </summary>
    public class ResultCode
    {
        public ResultCode(long code, string type, string message)
        {
            Code = code;
            Type = type;
            Message = message;
        }

        public long Code { get; private set; }
        public string Type { get; private set; }
        public string Message { get; private set; }
    }
}
