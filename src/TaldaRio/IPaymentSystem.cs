/*
 * Self-referencing generic constraints tie each payment system to its own product type;
 * BeginPurchase reports through OnPurchaseFinishedDelegate.
 */
namespace TaldaRio {
	public interface IPaymentSystem<TPaymentSystem, TProduct>
	where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
	where TProduct : IProduct<TPaymentSystem, TProduct> {
		void BeginPurchase(TProduct product, PaymentZone z, OnPurchaseFinishedDelegate callback);
	}
}
