/*
 * Where in the app a payment started, with NONE last at 8.
 */
namespace TaldaRio {
	public enum PaymentZone {
		COINS_STORE = 0,
		CREDITS_STORE,
		CAMPAIGN,
		SUPER_OFFER,
		PUSH_NOTIFICATION,
		TICKET_RECOVER,
		POPUP_NOADS,
		PIGGY,
		NONE
	}
}
