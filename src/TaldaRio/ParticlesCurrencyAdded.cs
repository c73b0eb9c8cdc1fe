namespace TaldaRio
{
	public partial class ParticlesCurrencyAdded : Node
    {
        /// <summary>
        /// A shouter, when present, takes over the cue; the direct faded-in sound plays only when
        /// there is none.
        /// </summary>
        protected virtual void PlaySFX()
        {
            if (gameClient.Shouter != null)
            {
                gameClient.Shouter.Shout(GetShouterKey());
            }
            else
            {
                AudioManager.Instance.PlaySoundFadeIn(GetSoundPath());
            }
        }

        protected override void OnStart()
		{
		    base.OnStart();
            PlaySFX();
		}
	}
}
