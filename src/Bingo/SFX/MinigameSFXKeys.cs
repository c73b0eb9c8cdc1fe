/*
 * Sound effect keys for minigames, from rocket launch to idle.
 */
namespace Bingo.SFX {
    public enum MinigameSFXKeys {
        ROCKET_LAUNCH,
	    EXPLOSION,
	    LASER,
	    CANNON,
	    FIRE,
	    IDLE
    }
}
