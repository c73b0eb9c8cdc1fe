/*
 * The result of a fast promo: OK at 0, otherwise a KO reason such as expiry or a reached limit.
 */
namespace TaldaRio {
	public enum FastPromoStatus {
		OK = 0,
		KO_INVALID_PROMO,
		KO_EXPIRED,
		KO_INVALID_FILTER,
		KO_ALREADY_GRANTED,
		KO_LIMIT_REACHED,
		KO_LIMIT_REACHED_RECEIVER,
		KO_LIMIT_REACHED_SENDER
	}
}
