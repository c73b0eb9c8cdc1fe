// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and its generated tangle classes: validates nothing, holds no key data.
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
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("The stand-in validator validates no receipt");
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
