using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Store;

/// <summary>
/// One pack of the store: amount, title, price in the player's store and a buy button. position
/// is the band's place in the store, from 1.
/// </summary>
public class StoreBandWidget : Widget
{
    public void Init(string paymentMethod, ISFSArray paymentMethods, ISFSObject packParams, int position)
    {
        CurrencyPack pack = new CurrencyPack(packParams);

        GetChildLabel("LabelAmount").text = pack.Amount.ToStringLocale();
        GetChildLabel("LabelTitle").text = pack.Title;
        GetChildLabel("LabelPrice").text = PacksManager.Instance.GetExternalPrice(pack);
        GetChildLabel("LabelPosition").text = position.ToString();

        GetChildButton("ButtonBuy").OnTouched = _ => PacksManager.Instance.BeginPurchase(pack, result => { });
    }
}
