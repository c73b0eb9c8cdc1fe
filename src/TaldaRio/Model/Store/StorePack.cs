/*
 * Groups a store's currency packs with payment method and platform pairings and a payment method
 * UID. UpdateObject turns the currencyPacks and paymentCountryMethodPlatforms arrays into typed
 * lists, passing a new SFSArray as each call's second argument, while the UID is read on access.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio.Model.Store
{
    /// <summary>
    /// Object with all information of a store pack.
    /// </summary>
    public class StorePack : SFSObjectWrapper<StorePack>
    {
        public List<CurrencyPack> CurrencyPacks { get; private set; }
        public List<PaymentCountryMethodPlatform> PaymentCountryMethodPlatforms { get; private set; }
        public string PaymentMethodUID => GetString("paymentMethodUID");

        public StorePack(object obj) : base(obj) { }

        public override void UpdateObject()
        {
            base.UpdateObject();
            
            CurrencyPacks = SFSObjectWrapper<CurrencyPack>.CreateFromArray(GetCollection("currencyPacks", new SFSArray()));
            PaymentCountryMethodPlatforms = SFSObjectWrapper<PaymentCountryMethodPlatform>.CreateFromArray(GetCollection("paymentCountryMethodPlatforms", new SFSArray()));
        }
    }
}
