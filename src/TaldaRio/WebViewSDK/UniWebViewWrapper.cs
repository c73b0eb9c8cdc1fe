/*
 * Adapts a UniWebView component to the IWebView interface so callers never touch the plugin
 * directly. Init must run first, since every other member uses the component it attaches or reuses
 * on the parent. Properties and setters pass straight through to the component, and the Register
 * methods turn plugin events into handlers that receive this wrapper instead of the native view.
 * Incoming messages are wrapped so their args, path and raw text come out through the
 * WebViewMessage accessors.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.WebViewSDK
{
    public class UniWebViewWrapper : WebViewInitialize, IWebView
    {
        private UniWebView webView;

        public UniWebViewWrapper(Hashtable args) : base(args) {}

        public IWebView Init(Component parent)
        {
            // Reuses an existing UniWebView on the parent when present, so several wrappers on one
            // parent share a single view.
            webView = parent.GetOrAddComponent<UniWebView>();

            return this;
        }

        public void Show()
        {
            // Shows without a fade or edge transition and with no completion handler.
            webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }

        public void Hide()
        {
            webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }

        public void Load(string aUrl)
        {
            webView.Load(aUrl);
        }

        public void Post(string url, string postData)
        {
            webView.Post(url, postData);
        }

        public void Stop()
        {
            webView.Stop();
        }

        public bool BouncesEnable
        {
            get { return webView.bouncesEnable; }
            set { webView.bouncesEnable = value; }
        }

        public bool ImmersiveMode
        {
            get { return webView.immersiveMode; }
            set { webView.immersiveMode = value; }
        }

        public bool BackButtonEnable
        {
            get { return webView.backButtonEnable; }
            set { webView.backButtonEnable = value; }
        }

        public bool OpenLinksInExternalBrowser
        {
            get { return webView.openLinksInExternalBrowser; }
            set { webView.openLinksInExternalBrowser = value; }
        }

        public bool AutoShowWhenLoadComplete
        {
            get { return webView.autoShowWhenLoadComplete; }
            set { webView.autoShowWhenLoadComplete = value; }
        }

        public void SetMargins(int left, int top, int right, int bottom)
        {
            // UniWebViewEdgeInsets takes top, left, bottom, right, so the arguments are reordered
            // from this method's left, top, right, bottom order.
            webView.insets = new UniWebViewEdgeInsets(top, left, bottom, right);
        }

        public void SetBackgroundColor(Color color)
        {
            webView.SetBackgroundColor(color);
        }

        public void SetShowSpinnerWhenLoading(bool show)
        {
            webView.SetShowSpinnerWhenLoading(show);
        }

        public void SetUseWideViewPort(bool use)
        {
            webView.SetUseWideViewPort(use);
        }

        public void EvaluatingJavascript(string javascript)
        {
            webView.EvaluatingJavaScript(javascript);
        }

        public void CleanCookie(string key = null)
        {
            webView.CleanCookie(key);
        }

        public void RegisterShouldCloseDelegate(ShouldCloseDelegate handler)
        {
            // Each Register call adds another handler; earlier ones stay attached.
            webView.OnWebViewShouldClose += view => handler(this);
        }

        public void RegisterReceivedMessageDelegate(ReceivedMessageDelegate handler)
        {
            webView.OnReceivedMessage += (view, message) => handler(this, new UniWebViewMessageWrapper(message));
        }

        public void RegisterLoadCompleteDelegate(LoadCompleteDelegate handler)
        {
            webView.OnLoadComplete += (view, success, errorMessage) => handler(this, success, errorMessage);
        }

        public void RegisterOnEvalJavaScriptCompleteDelegate(OnEvalJavaScriptCompleteDelegate handler)
        {
            webView.OnEvalJavaScriptFinished += (view, result) => handler(this, result);
        }

		public void RegisterKeyReceivedDelegate(KeyReceivedDelegate handler)
		{
			webView.OnReceivedKeyCode += (view, code) => handler(this, code);
		}

        /// <summary>
        /// Exposes the plugin message's args, path and raw text through the common message
        /// accessors.
        /// </summary>
        public class UniWebViewMessageWrapper : WebViewMessage<UniWebViewMessage>
        {
            public UniWebViewMessageWrapper(UniWebViewMessage message) : base(message) { }

            public override Dictionary<string, string> GetData()
            {
                return rawMessage.args;
            }

            public override string GetPath()
            {
                return rawMessage.path;
            }

            public override string GetRawMessage()
            {
                return rawMessage.rawMessage;
            }
        }
    }
}
