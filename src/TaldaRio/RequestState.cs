/*
 * Holds a web request, its response and an error message, all null until assigned.
 */
using System.Net;

namespace TaldaRio
{
    public class RequestState
    {
        public WebRequest WebRequest;
        public WebResponse WebResponse;
        public string ErrorMessage;

        public RequestState()
        {
            WebRequest = null;
            WebResponse = null;
            ErrorMessage = null;
        }
    }
}
