/*
 * Base hashable record for a payment provider. It holds only an enabled flag, which starts false,
 * and subclasses such as FortumoProviderHash add their own fields.
 */
#region namespaces

using TaldaRio.Extensions;


#endregion

namespace TaldaRio.Settings
{
    public class PaymentProviderHash : Hashable
    {
        #region Public Properties
        #region enabled
        [HashableField("enabled", false, "Enabled")]
        private bool enabled;

        public bool Enabled
        {
            get { return enabled; }
        }
        #endregion
        #endregion
    }
}
