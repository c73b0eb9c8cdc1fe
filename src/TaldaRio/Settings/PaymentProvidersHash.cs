/*
 * Container for per-provider payment settings. It exposes one provider, Fortumo, read-only and
 * starting null.
 */
#region namespaces

using TaldaRio.Extensions;


#endregion

namespace TaldaRio.Settings
{
    public class PaymentProvidersHash : Hashable
    {
        #region Public Properties
        #region fortumo
        [HashableField("fortumo", null, "Fortumo")]
        private FortumoProviderHash fortumo;

        public FortumoProviderHash Fortumo
        {
            get { return fortumo; }
        }
        #endregion
        #endregion
    }
}
