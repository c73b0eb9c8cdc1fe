using Sfs2X.Entities.Data;
using TaldaRio;
using UnityEngine;

/// <summary>
/// One pack of a starter-pack campaign: title, price and a buy button that starts the purchase of
/// the pack's paymentUid.
/// </summary>
public class CampaignPackWidget : Widget
{
    [SerializeField] tk2dTextMesh labelTitle;
    [SerializeField] tk2dTextMesh labelPrice;
    [SerializeField] Button buttonBuy;

    public void Init(ISFSObject pack)
    {
        labelTitle.text = pack.GetUtfString("title");
        labelPrice.text = pack.GetUtfString("formatPrice");

        string paymentUid = pack.GetUtfString("paymentUid");
        buttonBuy.OnTouched = _ =>
        {
            PlatformPayments.Instance.BeginPurchase(new PlatformPayments.GenericProduct(paymentUid), PaymentZone.CAMPAIGN, null, "PopupError.StarterPackBuy");
        };
    }
}
