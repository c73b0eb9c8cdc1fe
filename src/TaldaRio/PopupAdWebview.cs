/*
 * Full-screen popup that loads an ad page in a webview while hidden and reacts to messages the
 * page sends. An "ad" message reporting a start without a skip time shows the popup with dim if
 * shouldShowAd allows it, and reports availability through onAdAvailable. A skip or a disallowed
 * ad closes the popup. An external-link message also closes it, and the start of scene travel
 * reports the ad as unavailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
public class PopupAdWebview : PopupWebview
{
	public delegate void AdAvailabilityHandler(bool available);
	
	private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Advertising;
	
	private AdAvailabilityHandler onAdAvailable;
	private Func<bool> shouldShowAd;
	
	protected override void OnAwake()
	{
		applyDim = false;
		GameController.OnTravelStart += OnTravelStart;
	}

	/// <summary>
	/// Null callbacks are replaced with a no-op and an always-true check, so later calls need no
	/// null test.
	/// </summary>
	public void Init(string url, Func<bool> shouldShowAd, AdAvailabilityHandler onAdAvailable)
	{
		ConfigureWidgetWebview();
		// The page loads while hidden; the popup appears only once the page reports a started ad.
		Hide();
		
		this.onAdAvailable	= onAdAvailable ?? ((bool _) => {});
		this.shouldShowAd	= shouldShowAd ?? (() => true);
		
		widgetWebview.LoadUrl(url);
	}

	private void Show()
	{
		widgetWebview.Visible = true;
		this.SetVisible(true);
		EatInput = true;
		applyDim = true;
		AddDim();
	}

	private void Hide()
	{
		widgetWebview.Visible = false;
		this.SetVisible(false);
		EatInput = false;
	}

	private void ConfigureWidgetWebview()
	{
		widgetWebview = this.GetChildWidget<WidgetWebview>("WidgetWebview");

		widgetWebview.Init(true);
		
		//Parameters
		widgetWebview.Transparent = true;
		widgetWebview.BackButtonEnable = false;
		widgetWebview.ImmersiveMode = true;
		widgetWebview.ShowSpinnerWhenLoading = false;
		widgetWebview.UseWideViewport = true;
		widgetWebview.BouncesEnable = false;
		
		widgetWebview.OnMessageReceived += HandleMessageReceived;
	}
	
	private void HandleMessageReceived(string message, Dictionary<string, string> parameters)
	{
		PSLog.L(CommonLogCategories.Advertising).Invoke(PSLog.Format("Handling message from webview: {0}", message));
		
		if (message.Equals("ad"))
		{
			ProcessAdMessage(parameters);
		}
		else if (message.Equals("openingLinkInExternalBrowser"))
		{
			ProcessExternalLinkMessage(parameters);
		}
	}

	private void ProcessAdMessage(Dictionary<string, string> parameters)
	{
		var started = parameters.ContainsKey("started") && parameters["started"].Equals("true");
		var skiped = parameters.ContainsKey("skiped") && parameters["skiped"].Equals("true");
		var info = !parameters.ContainsKey("info") ? string.Empty : parameters["info"];
		// A missing skip_time becomes -1, which is the only value that lets a started ad be shown
		// below.
		var skipTime = !parameters.ContainsKey("skip_time") ? -1 : Convert.ToInt32(parameters["skip_time"]);
		PSLog.L(CommonLogCategories.Advertising).Invoke(PSLog.Format("Message parameters: (started: {0}), (skipped: {1}), (info: {2}), (skipTime: {3})", started, skiped, info, skipTime));
		
		if (skiped)
		{
			CleanUpAndClose();
			
			// Only the "noad" and "timeout" infos report unavailability; any other skip just
			// closes.
			if (info.Equals("noad") || info.Equals("timeout"))
			{
				onAdAvailable(false);
			}
		}
		else if (started && skipTime == -1)
		{
			if (shouldShowAd())
			{
				onAdAvailable(true);
				Show();
			}
			else
			{
				PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format("Disposing ad because we are not allowed to show ads."));
				CleanUpAndClose();
				onAdAvailable(false);
			}
		}
	}

	private void ProcessExternalLinkMessage(Dictionary<string, string> parameters)
	{
		var url = !parameters.ContainsKey("url") ? string.Empty : parameters["url"];
		PSLog.L(CommonLogCategories.Advertising).Invoke(PSLog.Format("Message parameters: (url: {0})", url));
		CleanUpAndClose();
	}

	protected override void OnTravelStart(string scene, string newScene)
	{
		onAdAvailable(false);
	}
}
}
