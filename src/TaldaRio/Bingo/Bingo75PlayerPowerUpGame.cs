/*
 * Plain mutable holder for one power-up's progress and prize totals in a game; SlotNumbersMarked
 * starts as an empty list.
 */
using System.Collections.Generic;

namespace TaldaRio.Bingo
{
	public class Bingo75PlayerPowerUpGame
	{
		public string Uid;
		public int AmountOfEvents;
		public int AmountOfEventsAchieved;
		public List<Bingo75PlayerPowerUpSlot> SlotNumbersMarked = new List<Bingo75PlayerPowerUpSlot>();
		public long PrizeCurrencyAccumulatedAmount;
		public string PrizeCurrencyAccumulatedType;
		public long PrizeCurrencyAmount;
		public string PrizeCurrencyType;
	}
}
