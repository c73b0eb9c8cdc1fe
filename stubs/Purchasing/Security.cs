// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and its generated tangle classes: holds no key data;
// accepts only the receipts the stand-in store issued for a purchase a test paid (StandInStore.PayNextPurchase), refuses every other.
using System;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string transactionID { get; }
        string productID { get; }
        DateTime purchaseDate { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// This stub ignores the keys and bundle id; Unity's validator checks receipts against
        /// them.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            var r = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(unityIAPReceipt ?? "null");
            string id = null, product = null;
            if (r == null || !r.TryGetValue("TransactionID", out id) || !StandInStore.IsPaid(id) || !r.TryGetValue("Payload", out product))
                throw new IAPSecurityException("The stand-in validator validates no receipt but the stand-in store's paid ones");
            // The purchase date here is the time of validation, not the store's.
            return new IPurchaseReceipt[] { new PaidReceipt { transactionID = id, productID = product, purchaseDate = DateTime.UtcNow } };
        }

        class PaidReceipt : IPurchaseReceipt
        {
            public string transactionID { get; set; }
            public string productID { get; set; }
            public DateTime purchaseDate { get; set; }
        }
    }

    public class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }
}
