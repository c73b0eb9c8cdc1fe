using UnityEngine;

namespace TaldaRio 
{
    /// <summary>
    /// An AudioSource with it's source bank reference for looped clips
    /// used by LoopedShouterBank class.
    /// </summary>
    public class LoopSource
    {
        public readonly ShouterBank Owner;
        public readonly AudioSource Audio;

        /// <summary>
        /// Pairs a looping source with the bank that owns it, so the bank can be looked up from the
        /// source.
        /// </summary>
        public LoopSource(ShouterBank owner, AudioSource audio)
        {
            this.Owner = owner;
            this.Audio = audio;
        }
    }
}
