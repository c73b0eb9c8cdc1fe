/*
 * Coordinates in-app purchases. After login it requests device product definitions, initializes
 * Unity IAP billing and two further payment systems, and registers a travel blocker that returns
 * true until the store reports it is initialized. BeginPurchase stores the payment zone, a
 * per-product callback and custom message keys in shared fields. A successful Unity IAP purchase
 * then flows through OnPurchaseComplete, FinishPurchaseWithServer, ValidateReceiptWithServer and
 * FinishPurchase into OnPurchaseFinished, which raises global events, shows popups and runs the
 * callbacks. Each such purchase is kept as a pending receipt, with a timestamp in Prefs, until the
 * server says to consume it or it expires. VerifyPendingReceipts replays the pending receipts one
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TaldaRio.Extensions;
using TaldaRio.Events;
using TaldaRio.Settings;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Persistent singleton, so the static members below reach per-instance state through Instance.
    /// </summary>
    public class StoreController : PersistentSingleton<StoreController, ReuseGameObject>
    {
        #region Vars/Props

        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Store;

        /// <summary>
        /// Result is one of RESULT_COMPLETED, RESULT_FAILED or RESULT_CANCELED.
        /// </summary>
        public delegate void StorePurchaseCallback(string Result, PaymentReceipt receipt);

        /// <summary>
        /// Seconds the validation coroutine waits while the game client is paused before it sends
        /// the receipt anyway.
        /// </summary>
        private const float MAX_RECONNECT_TIME = 5.0f;

        /// <summary>
        /// Null until InitBilling creates it; GetProductPriceLabel only reads it once IsInitialized
        /// is true.
        /// </summary>
        public UnityIAP unityIap = null;

        /// <summary>
        /// Set true only in OnStoreInitialized and never reset here; it gates BeginPurchase,
        /// OnLoginCompleted and the travel blocker.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// A lookup in InvokeAndRemoveCallback builds a new GenericProduct from the receipt id, so
        /// an entry is found only if the key type's equality treats the two products as equal.
        /// </summary>
        private Dictionary<IProduct, StorePurchaseCallback> registeredCallbacks = new Dictionary<IProduct, StorePurchaseCallback>();
        /// <summary>
        /// Raised at the end of OnPurchaseFinished for every result, cancellations included, unless
        /// the verify-dialog branch returns early.
        /// </summary>
        public event StorePurchaseCallback OnStorePurchase;

        /// <summary>
        /// Localization keys that BeginPurchase and SetVerificationError put into customFailedKey.
        /// </summary>
        public const string ERROR_ITEM_NOT_FOUND = "PopupError.PurchaseItemNotFound";
        public const string ERROR_PENDING_RECEIPT_FOR_ITEM = "PopupError.PurchasePendingReceiptForItem";
        public const string ERROR_VERIFICATION_FAILED = "PopupError.PurchaseVerificationFailed";
        public const string RECEIPT_EXPIRE_TIME_DROP = "game.store.receiptexpiretime";

        private string pendingReceiptsPath;
        /// <summary>
        /// False while a VerifyPendingReceipts run is in progress; true once the chain has gone
        /// through every receipt.
        /// </summary>
        public bool ShowStartupVerify { get; private set; }

        /// <summary>
        /// Prefs key for the Hashtable that maps each transaction id to a Unix timestamp in
        /// milliseconds.
        /// </summary>
        private const string RECEIPT_KEY = "ps.store.receipttimestamps";
        private const string RECEIP_LIST_KEY = "receipts";
        public const string RESULT_COMPLETED = "completed";
        public const string RESULT_FAILED = "failed";
        public const string RESULT_CANCELED = "canceled";
        /// <summary>
        /// Starts at -1, is reset to 0 when a verification run begins, and counts the receipts the
        /// server accepted.
        /// </summary>
        private int verifiedStartupReceipts = -1;
        /// <summary>
        /// Filled only by AddPendingReceipts; entries leave through RemovePendingReceipts after a
        /// successful validation, or through ClearExpiredReceipts.
        /// </summary>
        private List<PaymentReceipt> pendingReceiptsList = new List<PaymentReceipt>();
        private Hashtable receiptsTimestamps = new Hashtable();

        private static string customCompleteKey = null;
        /// <summary>
        /// Overwritten on every BeginPurchase and by SetVerificationError. OnPurchaseFinished uses
        /// it to choose between the verify dialog and the error text.
        /// </summary>
        private static string customFailedKey = null;

        public const string FailValidationKey = "game.config.store.debug.fail";
        public const string BreakSignatureValidationKey = "game.config.store.debug.breaksignature";

        /// <summary>
        /// Static listener that receives RESULT_* strings. It is called with a null receipt when
        /// the player has no Talsavik id.
        /// </summary>
        public static OnPurchaseFinishedDelegate OnPurchaseFinishedCallback;

        public static bool IsPurchasingPopupOpen { get; private set; }

        /// <summary>
        /// Set by BeginPurchase, attached to the purchase events, and reset to NONE after each
        /// OnPurchaseFinished.
        /// </summary>
        private PaymentZone currentZone = PaymentZone.NONE;

        public static StoreSKUManager.StoreProductDefinition[] ProductDefinitions { get; private set; }

        public bool FailValidation
        {
            // Debug-only property
            get
            {
                // The setter stores the flag for anyone, but this getter returns false for
                // non-admin players whatever PlayerPrefs holds.
                return GameClient.Instance.IsPlayerAdmin() && PlayerPrefs.GetInt("game.config.store.debug.fail", 0) == 1;
            }

            set
            {
                PlayerPrefs.SetInt("game.config.store.debug.fail", value ? 1 : 0);
            }
        }

        public bool BreakSignatureValidation
        {
            // Debug-only property
            get
            {
                // Same admin gate as FailValidation.
                return GameClient.Instance.IsPlayerAdmin() && PlayerPrefs.GetInt("game.config.store.debug.breaksignature", 0) == 1;
            }

            set
            {
                PlayerPrefs.SetInt("game.config.store.debug.breaksignature", value ? 1 : 0);
            }
        }

        #endregion

        #region Init/Shutdown

        protected override void OnAwake()
        {
            base.OnAwake();
            // Subscribes early so that the first login triggers store setup.
            RegisterToOnLoginCompleted();
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            // Guarded because GameController.Instance may be null during shutdown.
            if (GameController.Instance != null)
            {
                GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
            }
        }

        #endregion

        private void RegisterToOnLoginCompleted()
        {
            // Only the live singleton subscribes. Removing the handler before adding it stops a
            // repeated call from subscribing twice.
            if (this == StoreController.Instance)
            {
                GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
                GameController.Instance.OnLoginCompleted += OnLoginCompleted;
            }
        }

        private void OnLoginCompleted()
        {
            // Once the store is initialized, later logins do nothing.
            if (IsInitialized)
                return;
            AddTravelBlocker();
            StoreSKUManager.RequestDevicePayments(OnDevicePaymentsReceived);
        }

        private void AddTravelBlocker()
        {
            Traveler.OnPreTravelBlocked += TravelBlockerHandler;
        }

        /// <summary>
        /// Returns true while the store is not yet initialized.
        /// </summary>
        private bool TravelBlockerHandler(Traveler.TravelConfig data)
        {
            return !IsInitialized;
        }

        private void OnDevicePaymentsReceived(StoreSKUManager.StoreProductDefinition[] productDefinitions, bool success)
        {
            // InitBilling must run first because it creates unityIap, which PlatformPayments.Init
            // receives; in the reverse order it would get null.
            InitBilling(productDefinitions);
            FortumoPayments.Instance.Init();
            PlatformPayments.Instance.Init(unityIap);
        }

        public void InitBilling(StoreSKUManager.StoreProductDefinition[] productDefinitions)
        {
            ProductDefinitions = productDefinitions;

            // Loads the persisted transaction timestamps so that receipt expiry survives restarts.
            receiptsTimestamps = Prefs.Get(RECEIPT_KEY, new Hashtable(), true);

            if (receiptsTimestamps == null)
            {
                // Logs the raw stored string to help diagnose why the Hashtable failed to load.
                PSLog.W((Enum)CommonLogCategories.Store, true).Invoke(PSLog.Format("receiptsTimestamps is NULL after loading it from Prefs. Creating new Hashtable.\nValue read: {0}",
                                            new object[] { Prefs.Get<string>(RECEIPT_KEY, "NO_KEY", true) }));
                receiptsTimestamps = new Hashtable();
            }

            unityIap = new UnityIAP();
            // The handlers are attached before Init so that callbacks raised during initialization
            // are not missed.
            unityIap.OnPurchaseComplete = OnPurchaseComplete;
            unityIap.OnStoreInitialized = OnStoreInitialized;
            unityIap.Init(productDefinitions);
        }

        private void OnStoreInitialized(UnityEngine.Purchasing.Product[] products)
        {
            IsInitialized = true;
            // Queued rather than triggered, so listeners get it on the event manager's next
            // dispatch.
            PersistentEventManager<GlobalEventManager>.QueueEvent(new StoreControllerInitializedEvent());
        }

        /// <summary>
        /// Does nothing, and leaves IsPurchasingPopupOpen unchanged, when there is no current
        /// scene.
        /// </summary>
        private static void OpenPurchasingPopup(float timeoutSeconds)
        {
            Scene scene = GameController.GetCurrentScene();

            if (scene != null)
            {
                // Closes any earlier loading popup first, so only one is open.
                ClosePurchasingPopup();

                scene.ShowLoading("PopupLoading.purchasing",
                                    "PurchasingPopup");

                IsPurchasingPopupOpen = true;

                // With 5.0f the popup closes about 10 frames plus 5 seconds later, even if no
                // result has arrived; 0 or less means no auto-close.
                if (timeoutSeconds > 0)
                {
                    CoroutineExt.WaitForFramesAndExec(Instance, 10, (args) =>
                    {
                        CoroutineExt.WaitForSecondsAndExec(Instance, timeoutSeconds, () => { ClosePurchasingPopup(); });
                    });
                }
            }
        }

        private static void ClosePurchasingPopup()
        {
            Scene scene = GameController.GetCurrentScene();

            if (scene != null)
            {
                scene.CloseLoading("PurchasingPopup");

                IsPurchasingPopupOpen = false;
            }
        }

        /// <summary>
        /// Shows nothing when there is no scene or the receipt is null. Accept validates the same
        /// receipt again and routes the outcome through FinishPurchase; Cancel sends a support mail
        /// about the receipt.
        /// </summary>
        private static void ShowVerifyPurchaseDialog(string messageKey, PaymentReceipt receipt)
        {
            Scene scene = GameController.GetCurrentScene();

            if (scene != null)
            {
                if (receipt != null)
                {
                    scene.ShowDialog("PopupError.PurchaseVerification",
                                     messageKey,
                                     r =>
                                     {
                                         switch (r)
                                         {
                                             case PopupGeneric.ResultCode.Accept:
                                                 OpenPurchasingPopup(5.0f);
                                                 Instance.ValidateReceiptWithServer(receipt, Instance.FinishPurchase);
                                                 break;
                                             case PopupGeneric.ResultCode.Cancel:
                                                 Utils.SendPurchaseValidationFailedSupportMail(receipt);
                                                 break;
                                         }
                                     },
                                     true,
                                     true,
                                     "PurchaseVerification",
                                     "PopupError.Button.VerifyPurchase",
                                     "PopupError.Button.ContactSupport",
                                     true);
                }
            }
        }

        /// <summary>
        /// Central sink for every payment result. It raises the matching global event, resets the
        /// zone, shows UI or calls the static callback, runs the per-product callback, raises
        /// OnStorePurchase and finally closes the loading popup.
        /// </summary>
        public static void OnPurchaseFinished(string reason, PaymentReceipt receipt)
        {
            if (reason != null)
            {
                switch (reason)
                {
                    case RESULT_COMPLETED:
                        PersistentEventManager<GlobalEventManager>.TriggerEvent(new StoreControllerOnPurchaseSuccessEvent(receipt, Instance.currentZone));
                        break;
                    case RESULT_CANCELED:
                        PersistentEventManager<GlobalEventManager>.TriggerEvent(new StoreControllerOnPurchaseCancelledEvent(receipt, Instance.currentZone));
                        break;
                    case RESULT_FAILED:
                        PersistentEventManager<GlobalEventManager>.TriggerEvent(new StoreControllerOnPurchaseFailedEvent(receipt, Instance.currentZone));
                        break;
                }
            }
            // Cleared right after the events, so the next purchase does not inherit this zone.
            Instance.currentZone = PaymentZone.NONE;

            if (!reason.Equals(RESULT_CANCELED))
            {
                Scene scene = GameController.GetCurrentScene();

                if (scene != null)
                {
                    // Pending-receipt and verification failures open the retry dialog. The key is
                    // cleared, and the method returns before the callbacks, OnStorePurchase and
                    // the popup close run.
                    if (!string.IsNullOrEmpty(customFailedKey))
                    {
                        if (customFailedKey.Equals(ERROR_PENDING_RECEIPT_FOR_ITEM) ||
                            customFailedKey.Equals(ERROR_VERIFICATION_FAILED))
                        {
                            ShowVerifyPurchaseDialog(customFailedKey, receipt);
                            customFailedKey = null;

                            return;
                        }
                    }

                    if (reason.Equals(RESULT_COMPLETED))
                    {
                        // Requests the user's payments before the static callback is told the
                        // purchase completed.
                        GameClient.Instance.RequestUserPayments(0, 1,
                                                                0, 0);

                        if (OnPurchaseFinishedCallback != null)
                        {
                            OnPurchaseFinishedCallback(RESULT_COMPLETED, receipt);
                        }
                    }
                    else
                    {
                        scene.OpenPopup<PopupError>((p) =>
                        {
                            // A custom failure key takes priority over the generic message. It is
                            // not cleared here, so it stays until the next BeginPurchase
                            // overwrites it.
                            p.SetText(Locales.GetInstance().Get(!string.IsNullOrEmpty(customFailedKey) ? customFailedKey : "PopupError.PurchaseGenericFailed"));
                            p.SetFeedback(PopupError.FeedbackType.Error);
                        }, null, "PurchaseConfirm");

                        if (OnPurchaseFinishedCallback != null)
                        {
                            OnPurchaseFinishedCallback(RESULT_FAILED, receipt);
                        }
                    }
                }
            }
            else
            {
                if (OnPurchaseFinishedCallback != null)
                {
                    OnPurchaseFinishedCallback(RESULT_CANCELED, receipt);
                }
            }

            // Runs for completed and failed results; InvokeAndRemoveCallback ignores cancellations
            // itself.
            Instance.InvokeAndRemoveCallback(reason, receipt);

            if (Instance.OnStorePurchase != null)
            {
                Instance.OnStorePurchase(reason, receipt);
            }
            ClosePurchasingPopup();
        }

        /// <summary>
        /// On a cancellation the callback stays registered, so the next RegisterCallback for that
        /// product overwrites it and logs an error. A null receipt also leaves it registered.
        /// </summary>
        private void InvokeAndRemoveCallback(string reason, PaymentReceipt receipt)
        {
            if (reason == RESULT_CANCELED)
            {
                PSLog.W((Enum)CommonLogCategories.Store, true).Invoke("Cannot invoke callback of a cancelled purchase");
                return;
            }

            if (receipt == null)
                return;

            PlatformPayments.GenericProduct key = new PlatformPayments.GenericProduct(receipt.Id);
            StorePurchaseCallback callback;
            if (registeredCallbacks.TryGetValue(key, out callback))
            {
                // Removed before it is invoked, so each callback runs at most once even if it
                // throws.
                registeredCallbacks.Remove(key);
                try
                {
                    callback.Invoke(reason, receipt);
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed, so OnStorePurchase and the popup
                    // close in OnPurchaseFinished still run.
                    PSLog.E((Enum)CommonLogCategories.Store, true).Invoke(PSLog.Format("Failed to invoke store callback: {0}", new object[] { e }));
                }
            }
        }

        private void OnPurchaseComplete(bool success, UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason)
        {
            PSLog.L((Enum)CommonLogCategories.Store, true).Invoke(PSLog.Format("OnPurchaseComplete: Result: {0} Error; {1}", new object[] { success, reason }));

            // Only a successful purchase goes to server validation; failures and cancellations
            // skip it and build a receipt that carries the failure reason text.
            if (success)
            {
                OpenPurchasingPopup(5.0f);
                FinishPurchaseWithServer(product, FinishPurchase);
                return;
            }

            if (reason ==  UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled)
            {
                OnPurchaseFinished(RESULT_CANCELED, new PaymentReceipt(product, GameClient.Instance.IdUser, 0, reason.ToString()));
            }
            else
            {
                OnPurchaseFinished(RESULT_FAILED, new PaymentReceipt(product, GameClient.Instance.IdUser, 0, reason.ToString()));
            }
        }

        /// <summary>
        /// result follows the validation convention: an empty string means success and any text is
        /// the error. The campaign list is requested in both cases.
        /// </summary>
        private void FinishPurchase(string result, PaymentReceipt receipt)
        {
            GameClient.Instance.RequestCampaignList();

            if (!string.IsNullOrEmpty(result))
            {
                Scene scene = GameController.GetCurrentScene();

                if (scene != null)
                {
                    // Closes any existing error popup before opening a new one, so only one
                    // validation error is shown.
                    scene.ClosePopup<PopupError>();
                    scene.OpenPopup<PopupError>((p) =>
                    {
                        p.SetText(Locales.GetInstance().Get("PopupError.PurchaseGenericFailed"));
                        p.SetFeedback(PopupError.FeedbackType.Error);
                    }, null, "ValidationFailed");
                }

                Debug.LogError(string.Format("Failed to verify purchase: {0}", result));
            }

            OnPurchaseFinished(!string.IsNullOrEmpty(result) ? RESULT_FAILED : RESULT_COMPLETED, receipt);
        }

        /// <summary>
        /// The receipt is stored as pending before validation, so it is still listed if validation
        /// fails.
        /// </summary>
        private void FinishPurchaseWithServer(UnityEngine.Purchasing.Product product, Action<string, PaymentReceipt> onVerifed)
        {
            var receipt = AddPendingReceipts(product);
            ValidateReceiptWithServer(receipt, onVerifed);
        }

        //! Get a label with the product price
        public string GetProductPriceLabel(string itemId)
        {
            PSLog.D((Enum)CommonLogCategories.Store, true).Invoke(PSLog.Format("GetProductPriceLabel for item '{0}'", new object[] { itemId }));
            // Before initialization, or when the product or its price string is missing, this
            // returns the "??" sentinel.
            if (IsInitialized)
            {
                UnityEngine.Purchasing.Product product = unityIap.GetProduct(itemId);
                if (product != null && !string.IsNullOrEmpty(product.metadata.localizedPriceString))
                {
                    return product.metadata.localizedPriceString;
                }
            }
            PSLog.W((Enum)CommonLogCategories.Store, true).Invoke(PSLog.Format("Failed to acquire info for store item '{0}'", new object[] { itemId }));
            return "??";
        }

        public static bool HasPendingReceipt(string itemId)
        {
            // Always false while FailValidation is on, so the pending-receipt check in
            // BeginPurchase is skipped.
            return !Instance.FailValidation &&
                   Instance.FindPendingReceiptById(itemId) != null;
        }

        // Begin purchase process
        public void BeginPurchase<TPaymentSystem, TProduct>(TPaymentSystem paySystem, TProduct product, PaymentZone z, StorePurchaseCallback callback = null, string customCompleteKey = null, string customFailedKey = null, bool showNotification = true)
            where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
            where TProduct : IProduct<TPaymentSystem, TProduct>
        {
            // Returns silently before initialization: no callback is registered and no listener is
            // told.
            if (!IsInitialized)
                return;

            currentZone = z;

            // The callback and message keys are stored before the early-failure checks, so
            // OnPurchaseFinished can use them on those paths.
            RegisterCallback((IProduct)product, callback);
            StoreController.customCompleteKey = customCompleteKey;
            StoreController.customFailedKey = customFailedKey;

            // Without a Talsavik id only the static callback hears of the failure; no event is
            // raised and no popup opens.
            if (GameClient.Instance.GetPlayerTalsavikId() == 0)
            {
                if (OnPurchaseFinishedCallback != null)
                {
                    OnPurchaseFinishedCallback(RESULT_FAILED, null);
                }
                return;
            }

            if (showNotification)
                OpenPurchasingPopup(10.0f);

            if (paySystem is PlatformPayments) // Platform specific StoreManager
            {
                if (product is PlatformPayments.GenericProduct)
                {
                    var genericProduct = (PlatformPayments.GenericProduct)(object)product;
                    string sku = genericProduct.sku;
                    string price = PlatformPayments.Instance.GetProductPriceLabel(genericProduct);
                    // "??" is the price-label sentinel for a product the platform store does not
                    // know, and it is reported as ERROR_ITEM_NOT_FOUND.
                    if (price.Equals("??"))
                    {
                        StoreController.customFailedKey = ERROR_ITEM_NOT_FOUND;
                        OnPurchaseFinished(RESULT_FAILED, null);
                        return;
                    }
                    // A valid, unexpired pending receipt for the same SKU blocks a new purchase.
                    // The existing receipt is passed on, so OnPurchaseFinished offers to verify it
                    // again.
                    if (HasPendingReceipt(sku))
                    {
                        StoreController.customFailedKey = ERROR_PENDING_RECEIPT_FOR_ITEM;
                        OnPurchaseFinished(RESULT_FAILED, FindPendingReceiptById(sku));
                        return;
                    }
                }
                paySystem.BeginPurchase(product, z, (result, receipt) =>
                {
                });
            }
            else
            {
                // Other payment systems report straight into OnPurchaseFinished.
                paySystem.BeginPurchase(product, z, OnPurchaseFinished);
            }
        }

        private void RegisterCallback(IProduct product, StorePurchaseCallback Callback)
        {
            // A null callback is ignored. A second registration for the same product replaces the
            // first and logs an error.
            if (Callback == null)
                return;

            if (registeredCallbacks.ContainsKey(product))
            {
                PSLog.E((Enum)CommonLogCategories.Store, true).Invoke("Trying to register a callback for a product ID that already has a registered callback. Previous callback will be overwritten!"); 
            }

            registeredCallbacks[product] = Callback;
        }

        #region Timestamps

        private void CreateTransactionTimeStamp(string transactionId)
        {
            if (!string.IsNullOrEmpty(transactionId))
            {
                // An existing stamp is kept, so retries do not reset a receipt's age.
                if (!receiptsTimestamps.ContainsKey(transactionId))
                {
                    // Stamped with DateTime.Today, which is midnight of the current day, so age is
                    // counted from the start of the purchase day.
                    receiptsTimestamps[transactionId] = TimeUtils.GetUnixTimestampMilliseconds(DateTime.Today);
                    // Persisted right away, so the timestamp survives a restart.
                    Prefs.Set(RECEIPT_KEY, receiptsTimestamps, true, true);
                }
            }
        }

        private void ClearTransactionTimeStamp(string transactionId)
        {
            if (!string.IsNullOrEmpty(transactionId))
            {
                if (receiptsTimestamps.ContainsKey(transactionId))
                {
                    receiptsTimestamps.Remove(transactionId);
                    Prefs.Set(RECEIPT_KEY, receiptsTimestamps, true, true);
                }
            }
        }

        #endregion

        public PaymentReceipt AddPendingReceipts(UnityEngine.Purchasing.Product product)
        {
            // The same instance is returned and stored, so later removal by PendingProduct matches
            // this entry.
            PaymentReceipt receipt = new PaymentReceipt(product, GameClient.Instance.IdUser, 0, string.Empty);
            PSLog.L((Enum)CommonLogCategories.StoreReceipt, true).Invoke(PSLog.Format("Adding new receipt: [{0}] {1} ", new object[] { receipt.Id, receipt.Receipt }));
            pendingReceiptsList.Add(receipt);
            CreateTransactionTimeStamp(receipt.TransactionID);
            return receipt;
        }

        /// <summary>
        /// A receipt with no transaction id, no stored stamp or a non-positive stamp never expires.
        /// </summary>
        private bool IsReceiptExpired(PaymentReceipt receipt)
        {
            if (receipt != null && !string.IsNullOrEmpty(receipt.TransactionID))
            {
                if (receiptsTimestamps.ContainsKey(receipt.TransactionID))
                {
                    long uts = receiptsTimestamps.Get<long>(receipt.TransactionID, 0);

                    if (uts > 0)
                    {
                        DateTime dt = TimeUtils.DateTimeFromUnixTimestampMilliseconds(uts);
                        TimeSpan timeDiff = System.DateTime.Now - dt;

                        // Example: stamped Monday 00:00 and checked Thursday 10:00 gives 3 days 10
                        // hours, so Days is 3; with ReceiptExpireTime 3 the receipt is expired.
                        return timeDiff.Days >= PaymentsServerSettings.Configuration.ReceiptExpireTime;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Removes only the newest entry whose PendingProduct equals the receipt's, and clears the
        /// timestamp under the argument's transaction id.
        /// </summary>
        private bool RemovePendingReceipts(PaymentReceipt receipt)
        {
            for (int i = pendingReceiptsList.Count - 1; i >= 0; i--)
            {
                if (pendingReceiptsList[i].PendingProduct == receipt.PendingProduct)
                {
                    ClearTransactionTimeStamp(receipt.TransactionID);
                    pendingReceiptsList.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches newest first with a case-insensitive id match, skipping expired receipts and
        /// those whose user is not valid.
        /// </summary>
        private PaymentReceipt FindPendingReceiptById(string id)
        {
            for (int i = pendingReceiptsList.Count - 1; i >= 0; i--)
            {
                if (pendingReceiptsList[i].PendingProduct.definition.id.EqualsIgnoreCase(id) && 
                    !IsReceiptExpired(pendingReceiptsList[i]) &&
                    pendingReceiptsList[i].IsValidUser)
                {
                    return pendingReceiptsList[i];
                }
            }

            return null;
        }

        private void ClearExpiredReceipts()
        {
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            for (int i = pendingReceiptsList.Count - 1; i >= 0; i--)
            {
                if (IsReceiptExpired(pendingReceiptsList[i]))
                {
                    // Confirms the expired purchase with Unity IAP before dropping its timestamp
                    // and list entry.
                    unityIap.ConfirmPendingPurchase(pendingReceiptsList[i].PendingProduct);
                    ClearTransactionTimeStamp(pendingReceiptsList[i].TransactionID);
                    pendingReceiptsList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns a new filtered list, so callers can consume it without changing
        /// pendingReceiptsList.
        /// </summary>
        public List<PaymentReceipt> GetPendingReceipts()
        {
            if (pendingReceiptsList == null)
                return null;

            List<PaymentReceipt> receipts = new List<PaymentReceipt>();

            for (int i = 0; i < pendingReceiptsList.Count; i++)
            {
                if (pendingReceiptsList[i].IsValidUser && !IsReceiptExpired(pendingReceiptsList[i]))
                {
                    receipts.Add(pendingReceiptsList[i]);
                }
            }

            return receipts;
        }

        public void VerifyPendingReceipts()
        {
            List<PaymentReceipt> pendingList = GetPendingReceipts();
            // With nothing pending, ShowStartupVerify and notifications are left as they are.
            if (pendingList != null && pendingList.Count > 0)
            {
                ShowStartupVerify = false;
                verifiedStartupReceipts = 0;

                // Notifications stay off until CheckPendingReceipts reaches the end of the list.
                GameClient.Instance.Player.DisableNotifications();
                CheckPendingReceipts(pendingList);
            }
        }

        /// <summary>
        /// Validates the last receipt, then pops it in the callback and recurses, so requests run
        /// one at a time. Example: three receipts with two accepted end with
        /// verifiedStartupReceipts 2 and ShowStartupVerify true.
        /// </summary>
        private void CheckPendingReceipts(List<PaymentReceipt> pendingList)
        {
            if (pendingList != null && pendingList.Count > 0)
            {
                PaymentReceipt pr = pendingList[pendingList.Count - 1];
                ValidateReceiptWithServer(pr, (result, processedReceipt) =>
                {
                    if (pendingList.Count > 0)
                    {
                        // Popped even on failure, so each receipt is tried once per run.
                        pendingList.RemoveAt(pendingList.Count - 1);
                    }

                    if (string.IsNullOrEmpty(result))
                    {
                        verifiedStartupReceipts++;
                    }
                    else
                    {
                        PSLog.W((Enum)CommonLogCategories.StoreReceipt, true).Invoke(PSLog.Format("Failed to verify pending purchase: {0}. Will retry next startup.", new object[] { result }));
                    }

                    CheckPendingReceipts(pendingList);
                });
            }
            else
            {
                ShowStartupVerify = true;

                GameClient.Instance.Player.UserVariables.ClearAccumValues();
                GameClient.Instance.Player.EnableNotifications();
            }
        }

        private void SetVerificationError(string error, PaymentReceipt receipt, Action<string, PaymentReceipt> onVerifed)
        {
            PSLog.E((Enum)CommonLogCategories.StoreReceipt, true).Invoke(PSLog.Format("VALIDATION ERROR: {0}", new object[] { error }));
            // Makes the next OnPurchaseFinished open the verify dialog instead of a plain error.
            customFailedKey = ERROR_VERIFICATION_FAILED;

            receipt.IncrementAttempts(error);

            if (onVerifed != null)
            {
                onVerifed.Invoke(error, receipt);
            }

            // Runs after the callback, so an expired receipt can be dropped and confirmed once its
            // failure has been reported.
            ClearExpiredReceipts();
        }

        /// <summary>
        /// Runs as a coroutine on this object. onVerifed gets string.Empty on success and the error
        /// text otherwise.
        /// </summary>
        private void ValidateReceiptWithServer(PaymentReceipt receipt, Action<string, PaymentReceipt> onVerifed)
        {
            StartCoroutine(WaitForConnectedAndValidateReceiptWithServer(receipt, onVerifed));
        }

        private IEnumerator WaitForConnectedAndValidateReceiptWithServer(PaymentReceipt receipt, Action<string, PaymentReceipt> onVerifed)
        {
            if (string.IsNullOrEmpty(receipt.PendingProduct.receipt))
            {
                SetVerificationError(string.Format("Empty or null receipt"), receipt, onVerifed);
                yield break;
            }

            if (FailValidation)
            {
                SetVerificationError("DEBUG: Failing Validations on purpose", receipt, onVerifed);
                yield break;
            }

            //! waiting for relay socket client connected before validate
            float startTime = Time.time;
            // Waits at most MAX_RECONNECT_TIME seconds while the client is paused, then sends
            // whether or not it has reconnected.
            while (GameClient.Instance.IsPausedInProgress
                && Time.time < startTime + MAX_RECONNECT_TIME)
            {
                yield return null;
            }

            switch (Application.platform)
            {
                // In the editor the receipt is treated as valid and removed without any request;
                // Unity IAP is not confirmed and no purchase lock is released.
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                    RemovePendingReceipts(receipt);
                    if (onVerifed != null)
                    {
                        onVerifed.Invoke(string.Empty, receipt);
                    }
                    yield break;
            }

            var serverUrl = ProjectSettings.GetGameName();
            // Builds host/api/endpoint/gamename/ from ProjectSettings.
            var url = string.Format("{0}/api/{1}/{2}/", ProjectSettings.GetGameHost(), ProjectSettings.GetPaymentEndpoint(), serverUrl);
            Debug.Log("url: " + url);

            //! fill server HTTP with receipt
            var fields = new Dictionary<string, object>();
            fields.Add("data", receipt.Receipt);
            fields.Add("idUser", receipt.UserId.ToString());
            fields.Add("transactionId", receipt.TransactionID);

            // 60 second request. The receipt is consumed and confirmed only when the response has
            // "consume" set to true; otherwise the "error" field or the raw result becomes the
            // failure text.
            HTTPClient.Instance.SendForm(url, fields, null, (response) =>
            {
                if (response.HasData)
                {
                    Hashtable responseTable = response.ResultHash;
                    if (responseTable != null && responseTable.Get<bool>("consume", false))
                    {
                        PSLog.D((Enum)CommonLogCategories.StoreReceipt, true).Invoke(PSLog.Format("Response Data: {0}", new object[] { response.Data }));

                        RemovePendingReceipts(receipt);

                        PSLog.L((Enum)CommonLogCategories.StoreReceipt, true).Invoke(PSLog.Format("Confirming product: {0}", new object[] { receipt.PendingProduct.receipt }));
                        unityIap.ConfirmPendingPurchase(receipt.PendingProduct);

                        if (onVerifed != null)
                        {
                            onVerifed.Invoke(string.Empty, receipt);
                        }
                    }
                    else
                    {
                        SetVerificationError(responseTable.Get<string>("error", response.GetResultString()), receipt, onVerifed);
                    }
                }
                else
                {
                    SetVerificationError(response.Error, receipt, onVerifed);
                }

                // Runs after every response branch, so the transaction's purchase lock is released
                // whether validation passed or failed.
                unityIap.ReleasePurchaseLock(receipt.PendingProduct.transactionID);
            }, 60f);
        }
    }
}
