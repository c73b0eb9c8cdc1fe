/*
 * Credit variant of the currency particles, supplying the CreditsAdded shouter key and the
 * "creditsAdded" fallback sound.
 */
namespace TaldaRio
{
    using System;

    public class ParticlesCredits : ParticlesCurrencyAdded
    {
        protected override Enum GetShouterKey()
        {
            return CommonShouterKeys.CreditsAdded;
        }

        protected override string GetSoundPath()
        {
            return "creditsAdded";
        }
    }
}
