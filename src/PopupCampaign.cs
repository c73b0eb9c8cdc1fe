/*
 * Shows a server-sent campaign as a popup, either as one generic banner widget or as up to two
 * purchasable pack widgets. Init reads the campaign's a object, wires the buttons and calls
 * ShowCampaign, which fills the widgets or closes the popup when nothing can be shown. The public
 * Open does nothing. The popup opens only after WaitForPopupLoad has let the generic widget finish
 * loading and has waited for downloads and blocking popups to clear. Close(bool) reports
 * acceptance to the server when asked.
 */
using System.Collections.Generic;

using Sfs2X.Entities.Data;


using TaldaRio.Extensions;

using TaldaRio;

public class PopupCampaign : Popup {

	public ISFSObject Campaign { get; protected set; }
	public long RemainingTime { get; protected set; }
	private CampaignGenericWidget genericCampaingWidget;
	public bool IsGeneric { get; private set; }
	public int Id { get; private set; }

	public ISFSObject A { get; private set; }

	public tk2dTextMesh LabelPrice { get; protected set; }
	public tk2dTextMesh LabelOldPrice { get; protected set; }
	public tk2dTextMesh LabelRemainingTime { get; protected set; }
	public tk2dTextMesh LabelRemainingTimeTitle { get; protected set; }

	public void Init(ISFSObject campaign, long serverTime, bool forceOpen = false)
	{
		Campaign = campaign;

		// A missing a object becomes an empty SFSObject, so later lookups on A return their
		// defaults and Id becomes -1.
		A = Campaign.GetObject("a", new SFSObject());
		Id = A.GetInt("id", -1);

		var buttonClose = GetChildButton("ButtonClose");
		buttonClose.OnTouched = (Button x) => {
			Close(false);
		};

		var buttonBuy = GetChildButton ("ButtonBuy");
		if (buttonBuy)
		{
			// Calls Close without an argument, which cannot bind to Close(bool), so buying sends
			// no acceptance request.
			buttonBuy.OnTouched = (Button x) => {
				gameClient.RequestCurrencyPacks( CurrencyType.Coins);
				Close();
			};
		}

		Closable = false;

		if (forceOpen)
		{
			isStackable = false;
		}
		else {
			// Without forceOpen the object stays deactivated until OpenCampaign runs.
			gameObject.SetActive (false);
		}

		ShowCampaign ();
	}

	public override void Open() {
	}

	public override bool DelayedPreInit()
	{
		return true;
	}

	private void OpenCampaign()
	{
		// actually open the popup.
		base.Open();

		// Are we supposed to tell the server immediately that the user has saw the campaign? If so, let it know!
		if (Campaign.GetBool("onlyShow", false))
		{
			gameClient.RequestCampaignShowed(Id);
		}
	}

	protected virtual void ShowCampaign() {
		bool showed = false;
		IsGeneric = A.GetBool ("gr", false);

		if (IsGeneric)
		{
			var title = A.GetString ("tit", string.Empty);
			// A literal null string from the server is treated like a missing title; the image URL
			// below gets the same treatment.
			if (title == null || title.Equals("null", System.StringComparison.OrdinalIgnoreCase)) {
				title = string.Empty;
			}

			var campaignImageUrl = A.GetString ("m", string.Empty);
			if (campaignImageUrl == null || campaignImageUrl.Equals("null", System.StringComparison.OrdinalIgnoreCase)) {
				campaignImageUrl = string.Empty;
			}

			var bannerUrl = A.ContainsKey("g") ? A.GetUtfString("g") : string.Empty;

			// Generic campaigns need a banner URL; without one, showed stays false and the popup
			// closes.
			if (!string.IsNullOrEmpty(bannerUrl))
			{
				genericCampaingWidget = this.GetChildWidget<CampaignGenericWidget>("WidgetCampaignGeneric");

				if (genericCampaingWidget)
				{
					genericCampaingWidget.Init(Campaign, title, campaignImageUrl, bannerUrl);
				}

				List<CampaignPackWidget> packWidgets = this.GetAllChildrenWidget<CampaignPackWidget>(gameObject);

				foreach (CampaignPackWidget campaignPackWidget in packWidgets)
				{
					campaignPackWidget.SetActive(false);
				}

				showed = true;
			} else {
				PSLog.W((CommonLogCategories.Campaigns)).Invoke(PSLog.Format("Generic campaign [{0}] has no valid campaign image.", Id));
			}
		}
		else
		{
			var packs = Campaign.GetSFSArray("pk");

			if (packs != null)
			{
				// At most two packs are used, and the pack index picks WidgetCampaignPack1 or
				// WidgetCampaignPack2; a pack without a paymentUid is skipped but still uses up
				// its slot.
				int length = packs.Size() <= 2 ? packs.Size() : 2; // make sure we don't have more than 2 packs.

				for (int i = 0 ; i < length ; i++)
				{
					var pack = packs.GetSFSObject(i);
					string paymentUid = pack.GetUtfString("paymentUid");

					if (paymentUid != null)
					{
						CampaignPackWidget campaignPackWidget = this.GetChildWidget<CampaignPackWidget>("WidgetCampaignPack" + (i + 1));
						campaignPackWidget.Init(pack);
						showed = true;
					}
				}

				if (!showed)
				{
					PSLog.W((CommonLogCategories.Campaigns)).Invoke(PSLog.Format("Starter Pack [{0}] has no valid paymentUid in it's pack (pk) list.", Id));
				}

				this.GetChildWidget<CampaignGenericWidget>("WidgetCampaignGeneric").NullChain(g => { g.SetActive(false); return g; });
			}
			else {
				PSLog.W((CommonLogCategories.Campaigns)).Invoke(PSLog.Format("Starter Pack [{0}] does not have any pack (pk is empty)", Id));
			}
		}

		if (showed)
		{
			// The coroutine runs on the GameController because this object may be inactive, and
			// Unity does not start coroutines on inactive objects.
			GameController.GetInstance().StartCoroutine(WaitForPopupLoad());
		}
		else {
			PSLog.W(CommonLogCategories.Campaigns).Invoke(PSLog.Format("(AutoClosingPopup) Couldn't show campaign [{0}] with A:{1}", () => new object[] { Id, A.GetDump() }));
			Close (false);
		}
	}

	private System.Collections.IEnumerator WaitForPopupLoad()
	{
		// The generic widget must report IsReady and then CanShow before OnReady is called; a
		// rejection closes the popup without opening it.
		if (genericCampaingWidget != null)
		{
			genericCampaingWidget.PostInit();

			while (!genericCampaingWidget.IsReady)
			{
				yield return null;
			}

			if (!genericCampaingWidget.CanShow)
			{
				PSLog.W(CommonLogCategories.Campaigns).Invoke(PSLog.Format("(AutoClosingPopup) Couldn't show campaign [{0}], rejected by widget with A:{1}", () => new object[] { Id, A.GetDump() }));
				Close (false);
				yield break;
			}

			genericCampaingWidget.OnReady ();
		}

		// Opening waits until no downloads are pending and no system popup, loading screen or
		// daily bonus popup is showing.
		while (Node.PendingDownloads () > 0 || this.IsPopupOpen<PopupSystem> () || IsLoadingShown () || this.IsPopupOpen<PopupDailyBonus>()) {
			yield return null; // wait for queued downloads to finish
		}

		OpenCampaign();
	}

	public void Close (bool accepted)
	{
		if (accepted)
		{
			gameClient.RequestCampaignAccepted(Id);
		}
		base.Close ();
	}
}
