/*
 * Declares a platform web view and its callbacks. Init attaches it to a Unity Component and
 * returns an IWebView, allowing chained calls. Content is driven by Load, Post, Stop and
 * JavaScript evaluation, while appearance is set through margins, colour, spinner and viewport
 * options. Results come back through registered delegates, each of which receives the web view
 * first, so one handler can serve several views.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.WebViewSDK
{
    public interface IWebView
    {
        IWebView Init(Component parent);

        void Show();

        void Hide();

        void Load(string aUrl);

        /// <summary>
        /// Here the post body is a single string, unlike the dictionary used by IPostServerApi.
        /// </summary>
        void Post(string url, string postData);

        void Stop();

        bool BouncesEnable { get; set; }

        bool ImmersiveMode { get; set; }

        bool BackButtonEnable { get; set; }

        bool OpenLinksInExternalBrowser { get; set; }

        bool AutoShowWhenLoadComplete { get; set; }

        /// <summary>
        /// Margins are integers given in left, top, right, bottom order.
        /// </summary>
        void SetMargins(int left, int top, int right, int bottom);

        void SetBackgroundColor(Color color);

        void SetShowSpinnerWhenLoading(bool show);

        void SetUseWideViewPort(bool use);

        /// <summary>
        /// Results do not come back from this call; they arrive through
        /// OnEvalJavaScriptCompleteDelegate.
        /// </summary>
        void EvaluatingJavascript(string javascript);

        void CleanCookie(string key);

        /// <summary>
        /// Each Register method takes one handler of its matching delegate type.
        /// </summary>
        void RegisterShouldCloseDelegate(ShouldCloseDelegate handler);

        void RegisterReceivedMessageDelegate(ReceivedMessageDelegate handler);

        void RegisterLoadCompleteDelegate(LoadCompleteDelegate handler);

        void RegisterOnEvalJavaScriptCompleteDelegate(OnEvalJavaScriptCompleteDelegate handler);

        void RegisterKeyReceivedDelegate(KeyReceivedDelegate handler);
    }

    /// <summary>
    /// A received message exposes a path, parsed data as string pairs, and the raw text.
    /// </summary>
    public interface IWebViewMessage
    {
        string GetPath();

        Dictionary<string, string> GetData();

        string GetRawMessage();
    }

    public delegate void KeyReceivedDelegate(IWebView webview, int keyCode);

    /// <summary>
    /// A failed load is reported through the same delegate, with success false and an error
    /// message.
    /// </summary>
    public delegate void LoadCompleteDelegate(IWebView webView, bool success, string errorMessage);

    public delegate void OnEvalJavaScriptCompleteDelegate(IWebView webView, string result);

    public delegate void ReceivedMessageDelegate(IWebView webView, IWebViewMessage message);

    /// <summary>
    /// This is the only delegate here that returns a value, which it passes back to the web view.
    /// </summary>
    public delegate bool ShouldCloseDelegate(IWebView webView);
}
