/*
 * Plain pair of card and number values.
 */
namespace TaldaRio.Bingo
{
	public class Bingo75PlayerPowerUpSlot
	{
		public int Card;
		public int Number;

		public Bingo75PlayerPowerUpSlot(int card, int number)
		{
			Card = card;
			Number = number;
		}
	}
}
