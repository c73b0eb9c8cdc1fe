/*
 * Base for currency-gain particle effects that play their sound once, on start. OnStart calls
 * PlaySFX, which shouts the subclass key through the game client's shouter if there is one;
 * otherwise it fades in the subclass sound path through AudioManager.
 */
namespace TaldaRio
{
	public abstract partial class ParticlesCurrencyAdded : Node
    {
        protected abstract System.Enum GetShouterKey();

        protected abstract string GetSoundPath();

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
