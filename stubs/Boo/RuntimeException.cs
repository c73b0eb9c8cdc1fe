// Stand-in for the Boo runtime's Boo.Lang.Runtime.RuntimeException (thrown by src/TaldaRio/SmartFoxUtils.cs).
namespace Boo.Lang.Runtime
{
    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
}
