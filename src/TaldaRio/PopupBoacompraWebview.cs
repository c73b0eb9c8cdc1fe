/*
 * Runs a Boacompra payment inside a webview popup and reports the outcome to a
 * PaymentProcessedHandler. Init posts the form data to the given URL. The page then sends payment
 * messages: webview.onLoad updates paymentResult from resultPayment, and webview.close reports the
 * result and closes. Closing the popup also reports the current paymentResult, which stays
 * canceled if no result arrived.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace TaldaRio
{
	public class PopupBoacompraWebview : PopupWebview
	{
		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Store;

		// Default result.
		private string paymentResult = "canceled";

		private PaymentProcessedHandler paymentHandler;

		public void Init(string url, string postData, PaymentProcessedHandler paymentHandler)
		{
			// A null handler is replaced by a no-op, so the reporting calls need no null checks.
			this.paymentHandler = paymentHandler ?? (_ => {});

			ConfigurePopupSettings(true, true, true, new OnPopupDelegate(OnClose));

			// Configure the webview to load Boacompra data.
			ConfigureWidgetWebview(null, false);

			try
			{
				// A failed post is only logged, and the popup is still shown.
				widgetWebview.PostUrl(url, postData);
			}
			catch (Exception e)
			{
				PSLog.E (LOG_CATEGORY)(PSLog.Format("{0}", e.Message));
			}

			ChangeVisibility(true);
		}

		private void OnClose (Popup popup)
		{
			paymentHandler(paymentResult);
		}

		protected override void ConfigureWidgetWebview(Transform box, bool transparent, bool forceFullScreen = false)
		{
			base.ConfigureWidgetWebview(box, transparent, forceFullScreen);

			widgetWebview.ShowSpinnerWhenLoading = true;

			widgetWebview.OnMessageReceived += OnMessageReceived;
		}

		private void OnMessageReceived(string message, Dictionary<string, string> parameters)
		{
			PSLog.L (LOG_CATEGORY)(PSLog.Format("[BoaCompra] Received message: {0}", message));

			if (message != "payment")
			{
				PSLog.W (LOG_CATEGORY)(PSLog.Format("[BoaCompra] Ignoring message: {0}", message));
				return;
			}

			string command;

			if (!parameters.TryGetValue("command", out command))
			{
				PSLog.W (LOG_CATEGORY)("[BoaCompra] Ignoring message without a command argument");
				return;
			}

			if (command == "webview.onLoad")
			{
				// Got the response code from Boacompra.
				var resultCode = 0;
				string resultString = string.Empty;

				if(parameters.TryGetValue("resultPayment", out resultString))
				{
					// Code 1 maps to completed, 2 to canceled, and 3 or any other number to
					// failed; a non-numeric value makes Int32.Parse throw.
					resultCode = Int32.Parse(resultString);

					switch(resultCode)
					{
						case 1:
							paymentResult = "completed";
							break;
						case 2:
							paymentResult = "canceled";
							break;
						case 3:
						default:
							paymentResult = "failed";
							break;
					}
				}
				else
				{
					PSLog.W (LOG_CATEGORY)("[BoaCompra] Error getting resultPayment value");
				}
			}
			else if (command == "webview.close")
			{
				paymentHandler(paymentResult);
				CleanUpAndClose();
			}
		}
	}
}
