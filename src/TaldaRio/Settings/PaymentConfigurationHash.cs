/*
 * Hashable payment configuration with a single integer, the receipt expire time; its HashableField
 * entry lists 5 while the field itself starts at 0.
 */
#region namespaces

using TaldaRio.Extensions;


#endregion

namespace TaldaRio.Settings
{
    public class PaymentConfigurationHash : Hashable
    {
        #region Public Properties
        #region receiptExpireTime
        [HashableField("receipt_expire_time", 5, "ReceiptExpireTime")]
        private int receiptExpireTime;

        public int ReceiptExpireTime
        {
            get { return receiptExpireTime; }
        }
        #endregion
        #endregion
    }
}
