// Stand-in for UniWebView (UniWebView, UniWebViewMessage, UniWebViewEdgeInsets, UniWebViewHelper): shows nothing; a page load is a real HTTP request whose outcome is reported on the main loop.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public struct UniWebViewMessage
{
    public string rawMessage { get; private set; }
    public string path { get; private set; }
    public Dictionary<string, string> args { get; private set; }
}

public class UniWebViewEdgeInsets
{
    public int top, left, bottom, right;
    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) { top = aTop; left = aLeft; bottom = aBottom; right = aRight; }
}

public static class UniWebViewHelper
{
    public static int screenWidth { get { return Screen.width; } }
    public static int screenHeight { get { return Screen.height; } }
}

public class UniWebView : MonoBehaviour
{
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
    public delegate void ReceivedKeyCodeDelegate(UniWebView webView, int keyCode);

    // No back key, page script or page message reaches this stand-in, so these never fire.
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
    public event ReceivedKeyCodeDelegate OnReceivedKeyCode;
    public event LoadCompleteDelegate OnLoadComplete;

    public bool bouncesEnable { get; set; }
    public bool immersiveMode { get; set; } = true;
    public bool backButtonEnable { get; set; } = true;
    public bool openLinksInExternalBrowser { get; set; }
    public bool autoShowWhenLoadComplete { get; set; }
    public UniWebViewEdgeInsets insets { get; set; } = new UniWebViewEdgeInsets(0, 0, 0, 0);

    readonly CookieContainer cookies = new CookieContainer();
    Task<HttpResponseMessage> loading;

    public void Load(string url) { Request(new HttpRequestMessage(HttpMethod.Get, url)); }

    public void Post(string url, string postData)
    {
        Request(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(postData ?? string.Empty, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded") });
    }

    void Request(HttpRequestMessage request)
    {
        var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies }) { Timeout = TimeSpan.FromSeconds(30) };
        // An address HttpClient refuses (not absolute) fails the load as a bad page would, reported on the main loop.
        try { loading = client.SendAsync(request); } catch (InvalidOperationException e) { loading = Task.FromException<HttpResponseMessage>(e); }
    }

    public void Stop() { loading = null; }

    void Update()
    {
        if (loading == null || !loading.IsCompleted) return;
        var done = loading;
        loading = null;
        bool success = done.Status == TaskStatus.RanToCompletion && done.Result.IsSuccessStatusCode;
        string error = success ? null : done.IsFaulted ? done.Exception.GetBaseException().Message : done.Status == TaskStatus.Canceled ? "Timed out" : "HTTP " + (int)done.Result.StatusCode;
        if (success && autoShowWhenLoadComplete) Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        if (OnLoadComplete != null) OnLoadComplete(this, success, error);
    }

    /// <summary>
    /// Nothing is shown and there is no transition, so finishAction runs at once, whereas
    /// UniWebView calls it when its native view has finished the fade or slide over duration
    /// seconds.
    /// </summary>
    public void Show(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
    {
        if (finishAction != null) finishAction();
    }

    /// <summary>
    /// As with Show, no view is hidden and finishAction runs at once, whereas UniWebView calls it
    /// after the hide transition ends.
    /// </summary>
    public void Hide(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
    {
        if (finishAction != null) finishAction();
    }

    /// <summary>
    /// These three setters keep nothing here, whereas UniWebView passes each one to its native web
    /// view.
    /// </summary>
    public void SetBackgroundColor(Color color) { }
    public void SetShowSpinnerWhenLoading(bool show) { }
    public void SetUseWideViewPort(bool use) { }
    // There is no script engine here: the script is not run.
    public void EvaluatingJavaScript(string javaScript) { }

    public void CleanCookie(string key = null)
    {
        foreach (Cookie cookie in cookies.GetAllCookies()) if (key == null || cookie.Name == key) cookie.Expired = true;
    }
}
