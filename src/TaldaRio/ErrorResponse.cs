/*
 * Wraps a server error payload and derives its Type from the numeric error code each time the
 * object is updated.
 */
using System;

namespace TaldaRio
{
    public class ErrorResponse : SFSObjectWrapper<ErrorResponse>
    {
        public enum ErrorResponseType
        {
            NotFound,
            Unauthorized,
            Unknown,
            InvalidArguments
        }

        public ErrorResponse(object obj) : base(obj)
        {
        }

        public ErrorResponseType Type { get; private set; }        
        
        public string ErrorType => GetString("errorType", String.Empty);
        
        public int ErrorCode => GetInt("errorCode", -1);

        public string Message => GetString("message", "EMPTY ERROR MESSAGE");

        public override void UpdateObject()
        {
            base.UpdateObject();
            Type = ParseErrorResponseType(ErrorCode);
        }

        ErrorResponseType ParseErrorResponseType(int errorCode)
        {
            // Casts the code straight onto the enum's declaration order, so 0 gives NotFound, 1
            // Unauthorized, 2 Unknown and 3 InvalidArguments. Reordering the enum members changes
            // this mapping.
            return (ErrorResponseType) errorCode;
        }
    }
}
