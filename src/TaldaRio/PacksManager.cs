using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Model.Store;

namespace TaldaRio
{
    /// <summary>
    /// This controller is responsible to Request all the packs of the given currency type and manage the Benefits that belongs to each one and the PackFilters that we can apply in this.
    /// </summary>
    public class PacksManager : SingletonDefault<PacksManager>
    {
        /// <summary>
        /// Delegate used to return the pack.
        /// </summary>
        public delegate void OnReceivedPackByUIdDelegate(string result);

        /// <summary>
        /// Callback used to return the requested pack response.
        /// </summary>
        public OnReceivedPackByUIdDelegate OnReceivedPackByUId;

        /// <summary>
        /// Requests a pack from the backend by the Uid.
        /// </summary>
        /// <param name="packToRequestUId">The uid of the pack to request.</param>
        /// <param name="onSuccess">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        public void RequestPackByUId(string packToRequestUId, Action<List<CurrencyPack>> onSuccess = null, Action<string> onError = null)
        {
            // The pack lookup answers with a hash whose "currencyPacks" list is unwrapped; a
            // missing key yields an empty list rather than null.
            PacksApiRequests.GetPackByUId(packToRequestUId, response =>
            {
                var list = SFSObjectWrapper<CurrencyPack>.CreateFromArray(response.GetList("currencyPacks", new ArrayList()));
                // SafeInvoke lets callers omit onSuccess.
                onSuccess.SafeInvoke(list);
            }, onError);
        }

        /// <summary>
        /// Callback of the RequestPackByUId
        /// </summary>
        /// <param name="result">json with the pack data.</param>
        void OnReceivedPackByUIdCallback(string result)
        {
            // Forwards the raw JSON only when a listener is attached, so an unset delegate is
            // never invoked.
            if (OnReceivedPackByUId != null) OnReceivedPackByUId(result);
        }

        /// <summary>
        /// Requests packs from the backend based on a currency type.
        /// </summary>
        /// <param name="currency">The currency type. (Coin, Energy, Nuts...)</param>
        /// <param name="onSuccess">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        public void RequestPacks(CurrencyType currency, Action<StorePack> onSuccess = null, Action<string> onError = null)
        {
            // Converts the enum to the numeric code the backend expects and reuses the int
            // overload.
            RequestPacks(CurrencyTypeConv.ToInt(currency), onSuccess, onError);
        }
        
        /// <summary>
        /// Requests packs from the backend based on a currency type.
        /// </summary>
        /// <param name="currency">The currency type. (Coin, Energy, Nuts...)</param>
        /// <param name="onSuccess">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        public void RequestPacks(int currency, Action<StorePack> onSuccess = null, Action<string> onError = null)
        {
            PacksApiRequests.GetCurrencyPacks(currency, response =>
            {
                // The legacy response arrives as a JSON string and is parsed into a Hashtable
                // before wrapping.
                var data = response.FromJSONString();
                // CreateOrNull can hand back null, so onSuccess may receive a null pack.
                var pack = SFSObjectWrapper<StorePack>.CreateOrNull(data);
                // onSuccess is only invoked when supplied, since its declared default is null.
                if (onSuccess != null) onSuccess(pack);
            }, onError);
        }
        
        /// <summary>
        /// Requests packs from the backend based on a currency type.
        /// </summary>
        /// <param name="listPacks">The list with ids of the packs to get.</param>
        /// <param name="onSuccess">Callback for success.</param>
        /// <param name="onError">Callback for error.</param>
        public void RequestPacksById(List<string> listPacks, Action<List<StorePack>> onSuccess = null, Action<string> onError = null)
        {
            PacksApiRequests.GetCurrencyPacksById(listPacks, response =>
            {
                // Each array entry becomes one StorePack, in server order.
                var pack = SFSObjectWrapper<StorePack>.CreateFromArray(response);
                // As above, onSuccess may be omitted.
                if (onSuccess != null) onSuccess(pack);
            }, onError);
        }

        /// <summary>
        /// Get the local value of a pack.
        /// </summary>
        public string GetExternalPrice(CurrencyPack pack)
        {
            // A localized price label exists only for packs bound to a platform product UID.
            if (!string.IsNullOrEmpty(pack.PaymentUID))
            {
                var product = new PlatformPayments.GenericProduct(pack.PaymentUID);
                return PlatformPayments.Instance.GetProductPriceLabel(product);
            }

            UnityEngine.Debug.LogError("StoreBandWidget: Unknown payment method for (" + pack.PaymentUID + ")");
            // This placeholder is shown as the price when the pack has no payment UID.
            return "???";
        }

        /// <summary>
        /// Begins the purchase process of a pack.
        /// </summary>
        public void BeginPurchase(CurrencyPack pack, Action<string> callback)
        {
            // The country is read but not used in the purchase call below.
            var country = GameController.Instance.Client.Player.UserVariables.Country;
            
            var isCoins = pack.CurrencyType == CurrencyType.Coins;
            // Coin packs are reported under the gameplay payment zone and every other currency
            // under the store zone.
            var zone = isCoins ? PaymentZone.COINS_STORE : PaymentZone.CREDITS_STORE;

            // Packs without a payment UID do nothing, and the callback is never invoked for them.
            if (!string.IsNullOrEmpty(pack.PaymentUID))
            {
                var product = new PlatformPayments.GenericProduct(pack.PaymentUID);
                // Only the result string is passed on; the receipt is dropped.
                PlatformPayments.Instance.BeginPurchase(product, zone, (result, receipt) => callback(result));
            }
        }
    }
}
