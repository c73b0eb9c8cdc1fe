/*
 * Plays roulette sounds through an IShouter: spin start and stop, a prize sound chosen by benefit
 * type, and a switch to minigame music that the current scene's refresh later undoes.
 */
using TaldaRio;
using TaldaRio.REST.Minigames;

public class ExtraBonusMinigameSFX {

    private readonly IShouter shouter;

	private UnityEngine.AudioSource previousMusic;

    public ExtraBonusMinigameSFX(IShouter shouter) {
        this.shouter = shouter;
    }

    public void PlayStartSpin() {
        shouter.Shout(CommonSFXKeys.SFX_001);
    }

    public void PlayStopSpin() {
        shouter.Shout(CommonSFXKeys.SFX_002);
    }

    public void PlayPrizeWon(MinigameReward reward) {
        // Only COINS and ITEM rewards play a sound; other benefit types are silent.
        switch(reward.BenefitType) {
            case BenefitWrapper.BenefitTypes.COINS:
                shouter.Shout(CommonSFXKeys.SFX_003);
                break;
            case BenefitWrapper.BenefitTypes.ITEM:
                shouter.Shout(CommonSFXKeys.SFX_004);
                break;
        }
    }

    public void SetMinigameBackgroundMusic()
    {
        shouter.EnableMusic(true);

        shouter.ShoutMusic(CommonShouterKeys.BackgroundDoubleOrNothing);
    }

    public void RestoreBackgroundMusic()
    {
        Scene current = GameController.GetCurrentScene();
        current.RefreshBackgroundMusic();
    }
}
