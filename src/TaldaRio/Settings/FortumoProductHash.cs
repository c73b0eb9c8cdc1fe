/*
 * Read-only hashable record for one Fortumo product: its product id, display name, service id and
 * app secret, each exposed through a getter with no setter.
 */
#region namespaces

using TaldaRio.Extensions;


#endregion

namespace TaldaRio.Settings
{
    public class FortumoProductHash : Hashable
    {
        #region Public Properties
        #region productId
        /// <summary>
        /// ProductId is the value that FortumoProviderHash.GetProductWithId matches with a
        /// case-sensitive string Equals.
        /// </summary>
        [HashableField("product_id", null, "ProductId")]
        private string productId;

        public string ProductId
        {
            get { return productId; }
        }
        #endregion
        #region displayName
        [HashableField("display_name", null, "DisplayName")]
        private string displayName;

        public string DisplayName
        {
            get { return displayName; }
        }
        #endregion
        #region serviceId
        [HashableField("service_id", null, "ServiceId")]
        private string serviceId;

        public string ServiceId
        {
            get { return serviceId; }
        }
        #endregion
        #region appSecret
        /// <summary>
        /// The secret is held as a plain string and AppSecret returns it unchanged.
        /// </summary>
        [HashableField("app_secret", null, "AppSecret")]
        private string appSecret;

        public string AppSecret
        {
            get { return appSecret; }
        }
        #endregion
        #endregion
    }
}
