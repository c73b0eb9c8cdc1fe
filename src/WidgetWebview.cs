/*
 * Wraps a platform web view, made by WebViewSDK.WebViewFactory, inside a Unity widget. Init must
 * run first: it creates the web view, applies default settings, clears cookies, registers the
 * message and key handlers, and then sets the margins. Most properties forward straight to the web
 * view. The callback properties add to a stored delegate and register the combined delegate again.
 * Messages and keys from any other web view are dropped before the virtual handlers raise
 * OnMessageReceived or OnKeyReceived.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Collections;

using TaldaRio;
using WebViewSDK = TaldaRio.WebViewSDK;

public class WidgetWebview : TaldaRio.Widget {
	private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.UI;
	private const CommonLogCategories LOG_CATEGORY_VERBOSE = CommonLogCategories.WebViewVerbose;
	
	/// <summary>
	/// Receives the message path and its key-value data, as split by HandleOwnMessage.
	/// </summary>
	public delegate void MessageHandler(String message, Dictionary<String, String> parameters);
	public event MessageHandler OnMessageReceived;

	public delegate void KeyReceivedHandler(int keyCode);
    public event KeyReceivedHandler OnKeyReceived;

	/// <summary>
	/// Holds the last URL passed to LoadUrl or PostUrl, set before the request is made.
	/// </summary>
	public string CurrentUrl { get; protected set; }
	/// <summary>
	/// True only after full-screen margins; any explicit margins reset it to false.
	/// </summary>
	public bool IsFullscreen { get; private set; }
	
	protected bool visible = false;

	public bool Visible {
		get { return visible; }
		// Calls Show or Hide on every set, even when the value is unchanged; the field only
		// records the last value set.
		set {
			visible = value;
			if (visible) {
				webview.Show();
			} else {
				webview.Hide();
			}
		}
	}

	public bool BouncesEnable {
		// Reads and writes go straight to the web view, with no local copy, so using this before
		// Init throws a NullReferenceException.
		get {
			return webview.BouncesEnable;
		}
		set {
			webview.BouncesEnable = value;
		}
	}

	public bool ImmersiveMode {
		get {
			return webview.ImmersiveMode;
		}
		set {
			webview.ImmersiveMode = value;
		}
	}

	public bool BackButtonEnable {
		get {
			return webview.BackButtonEnable;
		}
		set {
			webview.BackButtonEnable = value;
		}
	}

	WebViewSDK.ShouldCloseDelegate onWebViewShouldClose;
	public WebViewSDK.ShouldCloseDelegate OnWebViewShouldClose {
		get {
			return onWebViewShouldClose;
		}

		// Assigning adds to the stored delegate rather than replacing it. For example, setting A
		// and then B registers A, then A+B. Assigning null keeps the existing handlers and
		// registers them again.
		set {
			onWebViewShouldClose += value;
			webview.RegisterShouldCloseDelegate(onWebViewShouldClose);
		}
	}

	WebViewSDK.LoadCompleteDelegate onWebViewLoadComplete;
	public WebViewSDK.LoadCompleteDelegate OnWebViewLoadComplete {
		get {
			return onWebViewLoadComplete;
		}

		// Adds to the stored delegate in the same way as OnWebViewShouldClose.
		set {
			onWebViewLoadComplete += value;
			webview.RegisterLoadCompleteDelegate(onWebViewLoadComplete);
		}
	}

	WebViewSDK.OnEvalJavaScriptCompleteDelegate onEvalJavaScriptComplete;
	public WebViewSDK.OnEvalJavaScriptCompleteDelegate OnEvalJavaScriptComplete {
		get {
			return onEvalJavaScriptComplete;
		}

		set {
			onEvalJavaScriptComplete += value;
			webview.RegisterOnEvalJavaScriptCompleteDelegate(onEvalJavaScriptComplete);
		}
	}

	public bool OpenLinksInExternalBrowser { get; protected set; }
	
	protected bool transparent = false;

	public bool Transparent {
		get { return transparent; }
		// False resets the colour to white, so a custom BgColor is lost.
		set {
			transparent = value;
			bgColor = !transparent ? Color.white : Color.clear;
			webview.SetBackgroundColor(bgColor);
		}
	}

	/// <summary>
	/// White by default, to match transparent being false.
	/// </summary>
	protected Color bgColor = Color.white;
	/// <summary>
	/// Gets or sets the background colour of the transition on final WebView.
	/// Use Color.clear instead of Transparent = true
	/// </summary>
	/// <value>Transition background colour.</value>
	public Color BgColor {
		get { return bgColor; }
		// Color.clear is routed through Transparent so that both fields agree. Any other colour
		// clears the flag directly, without going through Transparent, which would reset the
		// colour to white.
		set {
			if (value == Color.clear) {
				Transparent = true;
				return;
			}
			transparent = false;
			bgColor = value;
			webview.SetBackgroundColor(bgColor);
		}
	}

	/// <summary>
	/// Reaches the web view only through its setter, which SetDefaultProperties calls during
	/// creation.
	/// </summary>
	protected bool showSpinnerWhenLoading = true;
	public bool ShowSpinnerWhenLoading {
		get {
			return showSpinnerWhenLoading;
		}
		set {
			showSpinnerWhenLoading = value;
			webview.SetShowSpinnerWhenLoading(value);
		}
	}

	protected bool useWideViewport = false;
	public bool UseWideViewport {
		get { return useWideViewport; }
		set {
			useWideViewport = value;
			webview.SetUseWideViewPort(value);
		}
	}

	public bool AutoShowWhenLoadComplete {
		get {
			return webview.AutoShowWhenLoadComplete;
		}

		set {
			webview.AutoShowWhenLoadComplete = value;
		}
	}

	/// <summary>
	/// Null until Init calls CreateWebView; almost every member dereferences it.
	/// </summary>
	protected WebViewSDK.IWebView webview;

	public void Init(bool openLinksInExternalBrowser, Transform box = null, bool forceFullScreen = false) {
		// Set before CreateWebView because creation copies it onto the new web view.
		OpenLinksInExternalBrowser = openLinksInExternalBrowser;
		CreateWebView();

		// Full screen takes priority over a box; a null box gives the default margins.
		if (forceFullScreen) {
			SetFullScreenMargins();
		} else if (box != null) {
			SetMargins(box);
		} else {
			SetDefaultMargins();
		}
	}

	private void CreateWebView() {
		gameObject.SetActive(false);
		// The web view is created and initialised with this widget while the GameObject is
		// inactive; the widget is reactivated afterwards.
		webview = WebViewSDK.WebViewFactory.CreateWebView(new Hashtable()).Init(this);
		webview.OpenLinksInExternalBrowser = OpenLinksInExternalBrowser;
		gameObject.SetActive(true);

        // Must run after the web view exists, because every property setter it calls dereferences
        // webview.
        SetDefaultProperties();
        // Passes a null key, which is also CleanCookie's default.
        CleanCookie(null);

        webview.RegisterReceivedMessageDelegate(HandleMessageReceived);
		webview.RegisterKeyReceivedDelegate(HandleKeyReceived);
	}

	/// <summary>
	/// Subclasses can override these defaults; each assignment goes through its setter, so both the
	/// stored field and the web view are updated.
	/// </summary>
	protected virtual void SetDefaultProperties() {
		BouncesEnable = true;
		ImmersiveMode = false;
		BackButtonEnable = true;
        ShowSpinnerWhenLoading = true;
		UseWideViewport = false;
	}

	protected virtual void HandleMessageReceived(WebViewSDK.IWebView webview, WebViewSDK.IWebViewMessage message) {
		// The parameter shadows the field, so this.webview is needed for the comparison.
		if (webview != this.webview) {
			return;
		}

		HandleOwnMessage(message);
	}

	protected virtual void HandleOwnMessage(WebViewSDK.IWebViewMessage message) {
		// Logs the raw message under UI, then passes on only the path and data.
		PSLog.L(CommonLogCategories.UI).Invoke(PSLog.Format("Message received: {0}", message.GetRawMessage()));

		if (OnMessageReceived != null) {
			OnMessageReceived(message.GetPath(), message.GetData());
		}
	}

	protected virtual void HandleKeyReceived(WebViewSDK.IWebView webview, int keyCode) {
		if (webview != this.webview) {
			return;
		}

		HandleOwnKeyReceived(keyCode);
	}

	protected virtual void HandleOwnKeyReceived(int keyCode) {
		PSLog.L(CommonLogCategories.UI).Invoke(PSLog.Format("Key received: {0}", keyCode.ToString()));
		if (OnKeyReceived != null) {
			OnKeyReceived(keyCode);
		}
	}

	public void UpdateMargins(bool fullScreen, Transform box = null) {
		// Unlike Init, passing false with a null box does nothing, so the margins and IsFullscreen
		// stay as they were.
		if (fullScreen) {
			SetFullScreenMargins();
		} else if (box != null) {
			SetMargins(box);
		}
	}

	protected virtual void SetDefaultMargins() {
		// Integer division gives an eighth of the screen on each side; for example, 1920x1080
		// gives 240 left and right and 135 top and bottom.
		int w = UniWebViewHelper.screenWidth;
        int h = UniWebViewHelper.screenHeight;
        SetMargins(w / 8, h / 8, w / 8, h / 8);
	}

	protected void SetMargins(Transform box) {
		// The box is measured against the HUD camera of the game camera's tk2dCamera. The result
		// is ceiled to ints, with x, y, z and w as left, top, right and bottom.
		Camera cameraHUD = ScreenUtils.GetGameCamera().GetComponent<tk2dCamera>().ScreenCamera;
		IVector.IVector4 margins = IVector.CeilToInt(ScreenUtils.GetScreenMarginsFromBox(box, cameraHUD));
		SetMargins(margins.x, margins.y, margins.z, margins.w);
	}

	protected void SetMargins(int left, int top, int right, int bottom) {
		webview.SetMargins(left, top, right, bottom);
		IsFullscreen = false;
	}

	private void SetFullScreenMargins() {
		webview.SetMargins(0, 0, 0, 0);
		IsFullscreen = true;
	}

	public void LoadUrl(String url) {
		// Logged twice: once under WebViewVerbose and once under UI.
		PSLog.L(CommonLogCategories.WebViewVerbose).Invoke(PSLog.Format(CommonLogCategories.WebViewVerbose, "WidgetWebview LoadURL: {0}", url));

		CurrentUrl = url;
		PSLog.L(CommonLogCategories.UI).Invoke(PSLog.Format("Loading url: {0}", url));
		webview.Load(url);
	}

	public void EvaluatingJavascript(string javascript) {
		webview.EvaluatingJavascript(javascript);
	}

    public void CleanCookie(string key = null) {
        webview.CleanCookie(key);
    }
	
	public void PostUrl(String url, String postData) {
		CurrentUrl = url;
		// Logs only the URL and never the post data.
		PSLog.L(CommonLogCategories.UI).Invoke(PSLog.Format("Posting to url: {0}", url));
		webview.Post(url, postData);
	}
	
	public void Destroy() {
		// Stops the web view before its GameObject is destroyed.
		webview.Stop();
		Utils.Destroy(this.gameObject);
	}
}
