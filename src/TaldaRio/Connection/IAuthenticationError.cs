/*
 * Authentication errors whose message is fixed at construction; the protected constructor leaves
 * creation to subclasses such as InvalidTokenError.
 */
namespace TaldaRio.Connection
{
    public class BaseAuthenticationError : IAuthenticationError
    {
        protected BaseAuthenticationError(string message)
        {
            Message = message;
        }
        
        public string Message { get; private set; }
    }
    
    public class InvalidTokenError : BaseAuthenticationError
    {
        public InvalidTokenError() : base("Invalid token")
        {
        }
    }
}
