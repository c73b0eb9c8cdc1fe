/*
 * Pairs one payment method with one payment platform. Both are nested wrappers built in
 * UpdateObject, after base.UpdateObject, from the paymentMethod and paymentPlatform sub-objects,
 * and they are stored until the next UpdateObject call.
 */
namespace TaldaRio.Model.Store
{
    /// <summary>
    /// Object with Payment Country Method Platform information.
    /// </summary>
    public class PaymentCountryMethodPlatform : SFSObjectWrapper<PaymentCountryMethodPlatform>
    {
        public PaymentMethod PaymentMethod { get; private set; }
        public PaymentPlatform PaymentPlatform { get; private set; }

        public PaymentCountryMethodPlatform(object obj) : base(obj) { }

        public override void UpdateObject()
        {
            base.UpdateObject();
            
            PaymentMethod = SFSObjectWrapper<PaymentMethod>.CreateOrNull(GetObject("paymentMethod"));
            PaymentPlatform = SFSObjectWrapper<PaymentPlatform>.CreateOrNull(GetObject("paymentPlatform"));
        }
    }
}
