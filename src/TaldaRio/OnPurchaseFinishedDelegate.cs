/*
 * Callback at the end of a purchase, given a result string and a PaymentReceipt.
 */
namespace TaldaRio {
	public delegate void OnPurchaseFinishedDelegate(string result, PaymentReceipt receipt);
}
