/*
 * Currency kinds with fixed values; Points and Items sit apart at 254 and 255.
 */
namespace TaldaRio {
	public enum CurrencyType {
		Coins = 0,
		Credits = 1,
		Exp = 2,
		ItemPack = 3,
		Subscription = 4,
		PowerUps = 5,
		Lives = 6,
		MaxLives = 7,
		Points = 254,
		Items = 255
	}
}
