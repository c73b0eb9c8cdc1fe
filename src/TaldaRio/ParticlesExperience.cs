/*
 * Experience variant of the currency particles: it shouts ExpAdded, or plays the "pointsAdded"
 * sound when there is no shouter.
 */
namespace TaldaRio
{
    using System;

	public class ParticlesExperience : ParticlesCurrencyAdded
	{
	    protected override Enum GetShouterKey()
	    {
            return CommonShouterKeys.ExpAdded;
	    }

	    protected override string GetSoundPath()
	    {
	        return "pointsAdded";
	    }
	}
}
