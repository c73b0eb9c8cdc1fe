/*
 * Holds a minigame reward amount and benefit type, built either from a benefit prize or from a
 * spin result, where the type is always COINS.
 */
namespace TaldaRio.REST.Minigames
{
	public class MinigameReward
	{
		public int[] SpinResult;

		public MinigameReward(long amount, BenefitWrapper prize)
		{
			Amount = amount;
			Prize = prize;
			// With a null prize, BenefitType keeps its enum default.
			if (prize != null)
			{
				BenefitType = Prize.BenefitType;
			}
		}

		public MinigameReward(long bet, long prize, int[] spinResult)
		{
			Amount = prize;
			BenefitType = BenefitWrapper.BenefitTypes.COINS;
			SpinResult = spinResult;
		}

		public long Amount { get; private set; }
		public BenefitWrapper Prize { get; private set; }
		public BenefitWrapper.BenefitTypes BenefitType { get; private set; }

		/// <summary>
		/// Shared empty reward: amount 0, a null Prize and the default BenefitType.
		/// </summary>
		public static readonly MinigameReward NO_REWARD = new MinigameReward (0, null);
	}
}
