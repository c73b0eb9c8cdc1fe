/*
 * Extension that starts a purchase of a product from a payment system. It forwards every argument
 * unchanged to the shared StoreController instance, and the generic constraints tie the product
 * type to its payment system type.
 */
using UnityEngine;

namespace TaldaRio
{
    public static class PaymentSystemExt
    {
        public static void BeginPurchase<TPaymentSystem,TProduct>(this TPaymentSystem paySystem, TProduct product, PaymentZone z, StoreController.StorePurchaseCallback callback=null,
            string customCompleteKey=null, string customFailedKey=null, bool showNotification=true)
            where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
            where TProduct : IProduct<TPaymentSystem, TProduct>
        {
            StoreController.Instance.BeginPurchase(paySystem, product, z, callback, customCompleteKey, customFailedKey, showNotification);
        }
    }
}
