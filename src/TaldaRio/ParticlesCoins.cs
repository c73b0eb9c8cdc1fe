/*
 * Coin variant of the currency particles: it shouts CoinsAdded, or plays the "coinsAdded" sound
 * when there is no shouter.
 */
namespace TaldaRio
{
	using System;

	public class ParticlesCoins : ParticlesCurrencyAdded
	{
	    protected override Enum GetShouterKey()
	    {
            return CommonShouterKeys.CoinsAdded;
	    }

	    protected override string GetSoundPath()
	    {
	        return "coinsAdded";
	    }
	}
}
