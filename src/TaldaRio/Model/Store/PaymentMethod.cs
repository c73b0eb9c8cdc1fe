/*
 * Exposes a payment method's uid and graphic, read from the wrapped data each time a property is
 * accessed.
 */
namespace TaldaRio.Model.Store
{
    /// <summary>
    /// Object with PaymentMethod information.
    /// </summary>
    public class PaymentMethod : SFSObjectWrapper<PaymentMethod>
    {
        public string Uid => GetString("uid");
        public string Graphic => GetString("graphic");

        public PaymentMethod(object obj) : base(obj) { }
    }
}
