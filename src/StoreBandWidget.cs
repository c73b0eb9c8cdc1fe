using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Store;
using UnityEngine;

/// <summary>
/// One pack of the store: amount, title, price in the player's store and a buy button. position
/// is the band's place in the store, from 1.
/// </summary>
public class StoreBandWidget : Widget
{
    [SerializeField] tk2dTextMesh labelAmount;
    [SerializeField] tk2dTextMesh labelTitle;
    [SerializeField] tk2dTextMesh labelPrice;
    [SerializeField] tk2dTextMesh labelPosition;
    [SerializeField] Button buttonBuy;

    public void Init(string paymentMethod, ISFSArray paymentMethods, ISFSObject packParams, int position)
    {
        CurrencyPack pack = new CurrencyPack(packParams);

        labelAmount.text = pack.Amount.ToStringLocale();
        labelTitle.text = pack.Title;
        labelPrice.text = PacksManager.Instance.GetExternalPrice(pack);
        labelPosition.text = position.ToString();

        buttonBuy.OnTouched = _ => PacksManager.Instance.BeginPurchase(pack, result => { });
    }
}
