/*
 * Settings group named payments that holds a global enabled flag, a payment configuration and the
 * provider list, along with its changed event. The static accessors read through the shared
 * Instance. The nested objects start null, so a chain such as Providers.Fortumo.GetProductWithId
 * needs a null check at each step.
 */
#region namespaces

using TaldaRio.Extensions;


#endregion

namespace TaldaRio.Settings
{
    [Name("payments")]
    [Setting(false)]
    public class PaymentsServerSettings : SettingsGroup<PaymentsServerSettings, PaymentSettingsChangedEvent>
    {
        #region Public Properties
        #region enabled
        [HashableField("enabled", false, "Enabled")]
        private bool enabled;

        public static bool Enabled
        {
            get { return Instance.enabled; }
        }
        #endregion
        #region configuration
        [HashableField("configuration", null, "Configuration")]
        private PaymentConfigurationHash configuration;

        public static PaymentConfigurationHash Configuration
        {
            get { return Instance.configuration; }
        }
        #endregion
        #region providers
        [HashableField("providers", null, "Providers")]
        private PaymentProvidersHash providers;

        public static PaymentProvidersHash Providers
        {
            get { return Instance.providers; }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Event that carries the changed PaymentsServerSettings group.
    /// </summary>
    public class PaymentSettingsChangedEvent : BaseSettingsChangedEvent<PaymentsServerSettings>
    {
        public PaymentSettingsChangedEvent(string name, PaymentsServerSettings value) : base(name, value) { }
    }
}
