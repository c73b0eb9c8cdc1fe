using Sfs2X.Entities.Data;
using TaldaRio;

/// <summary>
/// One pack of a starter-pack campaign: title, price and a buy button that starts the purchase of
/// the pack's paymentUid.
/// </summary>
public class CampaignPackWidget : Widget
{
    public void Init(ISFSObject pack)
    {
        GetChildLabel("LabelTitle").text = pack.GetUtfString("title");
        GetChildLabel("LabelPrice").text = pack.GetUtfString("formatPrice");

        string paymentUid = pack.GetUtfString("paymentUid");
        GetChildButton("ButtonBuy").OnTouched = _ =>
        {
            PlatformPayments.Instance.BeginPurchase(new PlatformPayments.GenericProduct(paymentUid), PaymentZone.CAMPAIGN, null, "PopupError.StarterPackBuy");
        };
    }
}
