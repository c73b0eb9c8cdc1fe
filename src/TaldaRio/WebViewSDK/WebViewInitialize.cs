/*
 * Base for web view implementations that take a Hashtable of arguments, which it ignores.
 */
using System.Collections;

namespace TaldaRio.WebViewSDK
{
    public abstract class WebViewInitialize
    {
        protected WebViewInitialize(Hashtable args) { }
    }
}
