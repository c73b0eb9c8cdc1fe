/*
 * Base for message wrappers: stores the plugin's raw message for subclasses to read data, path and
 * text.
 */
using System.Collections.Generic;

namespace TaldaRio.WebViewSDK
{
    public abstract class WebViewMessage<T> : IWebViewMessage
    {
        protected T rawMessage;

        protected WebViewMessage(T message)
        {
            this.rawMessage = message;
        }

        public abstract Dictionary<string, string> GetData();
        public abstract string GetPath();
        public abstract string GetRawMessage();
    }
}
