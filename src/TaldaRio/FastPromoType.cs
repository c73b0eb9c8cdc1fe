/*
 * Channels a fast promo can come through, from manual to push notification.
 */
namespace TaldaRio {
	public enum FastPromoType {
		MANUAL,
		NOTIFICATION,
		APP_REQUEST,
		MAIL,
		PUSH_NOTIFICATION
	}
}
