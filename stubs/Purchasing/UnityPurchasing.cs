// Stand-in for Unity IAP's set-up (UnityPurchasing, ConfigurationBuilder, StandardPurchasingModule) and its store: every purchase answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// Ignores both module arguments; Unity IAP builds its stores from them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            // Calls the listener within Initialize; Unity IAP answers later, once the store
            // replies.
            var store = new StandInStore(listener, builder.products.Select(d => new Product(d)).ToArray());
            listener.OnInitialized(store, store);
        }
    }

    // The store behind UnityPurchasing: lists the products it was given; a purchase fails as declined unless a test called PayNextPurchase.
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions, IMicrosoftExtensions
    {
        static bool payNext;
        static readonly HashSet<string> paid = new HashSet<string>();
        internal static bool IsPaid(string transactionId) { return transactionId != null && paid.Contains(transactionId); }
        readonly IStoreListener listener;

        internal StandInStore(IStoreListener listener, Product[] products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        // For tests only: the next purchase is paid and handed to the listener's ProcessPurchase with a receipt.
        public static void PayNextPurchase() { payNext = true; }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (!payNext)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            payNext = false;
            product.transactionID = Guid.NewGuid().ToString("N");
            paid.Add(product.transactionID);
            product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string> {
                { "Store", "StandInStore" }, { "TransactionID", product.transactionID }, { "Payload", product.definition.id } });
            // The returned Complete or Pending is ignored and ConfirmPendingPurchase does nothing;
            // Unity IAP keeps a pending purchase open until it is confirmed.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public void ConfirmPendingPurchase(Product product) { }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(IStoreExtension)this; }

        // Nothing was ever bought here, so there is nothing to restore.
        public void RestoreTransactions(Action<bool> callback) { callback(true); }
        public void RestoreTransactions() { }
    }
}
