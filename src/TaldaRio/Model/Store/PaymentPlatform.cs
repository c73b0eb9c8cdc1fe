/*
 * Exposes a payment platform's uid, graphic and default currency, each read from the wrapped data
 * whenever the property is accessed.
 */
namespace TaldaRio.Model.Store
{
    /// <summary>
    /// Object with Payment information.
    /// </summary>
    public class PaymentPlatform : SFSObjectWrapper<PaymentPlatform>
    {
        public string Uid => GetString("uid");
        public string Graphic => GetString("graphic");
        public string DefaultCurrency => GetString("defaultCurrency");

        public PaymentPlatform(object obj) : base(obj) { }
    }
}
