/*
 * Wraps Unity IAP as its store listener. Init registers the given SKUs and starts asynchronous
 * initialization; the outcome arrives through OnInitialized or OnInitializeFailed and is passed on
 * through OnStoreInitialized. Once initialized, BuyProduct and RestorePurchases use the store
 * controller and extensions saved at that point. The store reports back through ProcessPurchase
 * and OnPurchaseFailed, both of which call OnPurchaseComplete. ProcessPurchase validates the
 * receipt locally and uses a per-transaction lock, so repeated callbacks for one transaction are
 * ignored until ReleasePurchaseLock is called.
 */
using TaldaRio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using static TaldaRio.StoreSKUManager;

namespace TaldaRio
{
    public class UnityIAP : IStoreListener
    {
        private IStoreController storeController;
        private IExtensionProvider storeExtensionProvider;
        /// <summary>
        /// Null, not an empty array, until initialization has succeeded.
        /// </summary>
        public Product[] Products
        {
            get
            {
                return IsInitialized() ? storeController.products.all : null;
            }
        }


        public Action<bool, Product, PurchaseFailureReason> OnPurchaseComplete = null;
        public Action<Product[]> OnStoreInitialized = null;
        private HashSet<string> purchaseLock = new HashSet<string>();

        public UnityIAP Init(StoreProductDefinition[] productDefinitions)
        {
            // Only a completed initialization returns early here; IsInitialized stays false until
            // OnInitialized runs.
            if (IsInitialized())
            {
                PSLog.D(CommonLogCategories.StoreSKUs)(PSLog.Format("Already initialized, returning current instance."));
                return this;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var productDef in productDefinitions)
            {
                builder.AddProduct(productDef.sku, productDef.type);
                PSLog.L(CommonLogCategories.StoreSKUs)(PSLog.Format("Adding product {0} of type {1}", productDef.sku, productDef.type));
            }

            // Returns before the store answers; callers learn the outcome from OnStoreInitialized.
            UnityPurchasing.Initialize(this, builder);
            return this;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Both are saved here because IsInitialized and every store call depend on them being
            // set.
            storeController = controller;
            storeExtensionProvider = extensions;
            Product[] products = controller.products.all;

            if (OnStoreInitialized != null)
            {
                OnStoreInitialized(products);
            }

            if (PSLog.IsEnabled(CommonLogCategories.StoreSKUs))
            {
                foreach (Product product in products)
                {
                    PSLog.L(CommonLogCategories.StoreSKUs)(PSLog.Format("Registered product: {0}", product.definition.id));
                }
            }
        }


        public void OnInitializeFailed(InitializationFailureReason error)
        {
            PSLog.E(CommonLogCategories.Store)(PSLog.Format("Initialization failed reason:{0}", error));
            if (OnStoreInitialized != null)
            {
                // On failure, listeners receive an empty array rather than no call.
                OnStoreInitialized(new Product[0]);
            }
        }

        public bool IsInitialized()
        {
            // All three must be non-null; products is checked too because Products and GetProduct
            // read it directly.
            return storeController != null && storeExtensionProvider != null && storeController.products != null;
        }

        public Product GetProduct(string sku)
        {
            PSLog.L(CommonLogCategories.StoreSKUs)(PSLog.Format("GetProduct: sku: " + sku));
            if (!IsInitialized()) return null;
            return storeController.products.WithID(sku);
        }

        public void BuyProduct(string sku)
        {
            if (!IsInitialized())
            {
                PSLog.E(CommonLogCategories.Store)(PSLog.Format("Purchasing product FAIL. IAP not initialized: {0}", sku));
                return;
            }

            var product = GetProduct(sku);
            // A missing SKU and a product the store marks unavailable both end in the same error
            // log, with no OnPurchaseComplete call.
            if (product != null && product.availableToPurchase)
            {
                PSLog.L(CommonLogCategories.Store)(PSLog.Format("Purchasing product asynchronously: {0}", product.definition.id));
                storeController.InitiatePurchase(product);
            }
            else
            {
                PSLog.E(CommonLogCategories.Store)(PSLog.Format("Purchasing product FAIL. Product was not found or it is not available for purchase. {0}", sku));
            }
        }

        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                PSLog.E(CommonLogCategories.Store)(PSLog.Format("RestorePurchases FAIL. IAP not initialized."));
                return;
            }

            PSLog.L(CommonLogCategories.Store)(PSLog.Format("Restore purchases started."));
            // Restoring is invoked only on iOS and Windows Store players; on other platforms the
            // method logs the start and returns without calling the store.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                IAppleExtensions apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions(OnTransactionsRestored);
            }
            else if (Application.platform == RuntimePlatform.WSAPlayerX64 ||
                   Application.platform == RuntimePlatform.WSAPlayerARM ||
                   Application.platform == RuntimePlatform.WSAPlayerX86)
            {
                IMicrosoftExtensions ms = storeExtensionProvider.GetExtension<IMicrosoftExtensions>();
                ms.RestoreTransactions();
            }
        }

        private void OnTransactionsRestored(bool success)
        {
            PSLog.L(CommonLogCategories.Store)(PSLog.Format("Restoring purchase result: {0}", success));
        }

        public void ConfirmPendingPurchase(Product product)
        {
            storeController.ConfirmPendingPurchase(product);
        }

        public void ReleasePurchaseLock(string id)
        {
            purchaseLock.Remove(id);
        }

        /// <summary>
        /// Returns true only for the first caller with a given id; later calls return false until
        /// ReleasePurchaseLock removes it.
        /// </summary>
        public bool AquirePurchaseLock(string id)
        {
            bool hasLock = purchaseLock.Contains(id);
            if (!hasLock)
            {
                purchaseLock.Add(id);
                return true;
            }
            return false;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
        {
            // Handling Duplicated callbacks
            if (!AquirePurchaseLock(purchaseEvent.purchasedProduct.transactionID))
            {
                // A repeated transaction gets Pending and no callback, leaving the outcome to the
                // first call.
                return PurchaseProcessingResult.Pending;
            }

            PSLog.L(CommonLogCategories.Store)(PSLog.Format("Processing purchase product: {0}", purchaseEvent.purchasedProduct.definition.id));
            // The validator is built from the tangle data and the application identifier and
            // checks receipts on the device.
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

            try
            {
                if (purchaseEvent.purchasedProduct.receipt == null)
                {
                    Debug.Log(":UnityIAP: Trying to validate a product with a null receipt. Aborting!");

                    if (OnPurchaseComplete != null)
                    {
                        OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                    }

                    // Complete tells the store to drop this transaction, even though the purchase
                    // is reported as failed.
                    return PurchaseProcessingResult.Complete;
                }

                Debug.Log(string.Format(":UnityIAP: About to validate receipt: {0}", purchaseEvent.purchasedProduct.receipt));

                // Validate throws on a bad receipt, and each exception type is handled below; the
                // returned receipts are only logged.
                IPurchaseReceipt[] result = validator.Validate(purchaseEvent.purchasedProduct.receipt);

                PSLog.L(CommonLogCategories.Store)(PSLog.Format("Receipt is valid. Contents:"));
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    PSLog.L(CommonLogCategories.Store)(PSLog.Format("{0}", productReceipt.productID));
                    PSLog.L(CommonLogCategories.Store)(PSLog.Format("{0}", productReceipt.purchaseDate));
                    PSLog.L(CommonLogCategories.Store)(PSLog.Format("{0}", productReceipt.transactionID));
                }
            }
            catch (IAPSecurityException ex)
            {
                PSLog.E(CommonLogCategories.Store)(PSLog.Format("Invalid receipt, not unlocking content: {0}", ex.ToString()));
                if (OnPurchaseComplete != null)
                {
                    OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                }
                return PurchaseProcessingResult.Complete;
            }
            catch (FormatException ex)
            {
                PSLog.E(CommonLogCategories.Store)(PSLog.Format("Invalid receipt (not base64), not unlocking content: {0}", ex.ToString()));
                if (OnPurchaseComplete != null)
                {
                    OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                }
                return PurchaseProcessingResult.Complete;
            }
            catch (IndexOutOfRangeException ex)
            {
                PSLog.E(CommonLogCategories.Store)(PSLog.Format("Invalid receipt (out of range internal), not unlocking content: {0}", ex.ToString()));
                if (OnPurchaseComplete != null)
                {
                    OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                }
                return PurchaseProcessingResult.Complete;
            }
            catch (Exception ex)
            {
                PSLog.E(CommonLogCategories.Store)(PSLog.Format("Invalid receipt (Unknown), not unlocking content: {0}", ex.ToString()));
                if (OnPurchaseComplete != null)
                {
                    OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                }
                // Any other exception answers Pending, so the store keeps the transaction; the
                // three specific receipt errors above answer Complete.
                return PurchaseProcessingResult.Pending;
            }

            // A validated purchase is reported with success true and returned as Pending, so the
            // store keeps the transaction until ConfirmPendingPurchase is called. The reason
            // argument is Unknown on success.
            var result2 = PurchaseProcessingResult.Pending;
            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete(true, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
            }

            return result2;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            PSLog.E(CommonLogCategories.Store)(PSLog.Format(":UnityIAP: Purchasing product FAIL. Product: {0}, FailureReason: {1}",
                product.definition.id, failureReason));
            if (OnPurchaseComplete != null)
            {
                // Failures reported by the store pass the store's own reason through, while
                // validation failures above always report Unknown.
                OnPurchaseComplete(false, product, failureReason);
            }
        }
    }
}
