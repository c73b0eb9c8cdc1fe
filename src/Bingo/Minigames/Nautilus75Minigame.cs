/*
 * A shooting minigame variant with a looping idle sound. ResetState starts the loop, each
 * animation event stops it with 0.25 as its last argument, and deactivation clears it. Fire and
 * ShowReward play the fire sound and show the reward.
 */
using Bingo;
using Bingo.SFX;
using UnityEngine;

namespace  Bingo.Minigames
{
	public class Nautilus75Minigame : ShootingMinigame
	{
		protected override void OnAnimationEvent(string eventName, int currentTarget)
		{
			base.OnAnimationEvent(eventName, currentTarget);

		    // This stop runs for every event, not only Fire, so any animation event ends the idle
		    // loop.
		    gameClient.Shouter.StopShoutLoop (MinigameSFXKeys.IDLE, false, 0.25f);
		    
            switch (eventName)
			{
			case "Fire":
				gameClient.Shouter.Shout (MinigameSFXKeys.FIRE, currentTarget);
				break;
			case "ShowReward":
				ui.SetRewardVisible(true);
				break;
			}
		}

	    protected override void ResetState()
	    {
	        base.ResetState();
            gameClient.Shouter.ShoutLoop (MinigameSFXKeys.IDLE);
	    }

	    protected override void OnActiveChanged (bool active)
	    {
	        base.OnActiveChanged(active);
	        if (!active)
	        {
	            gameClient.Shouter.ClearShoutLoop (MinigameSFXKeys.IDLE);
	        }
	    }
	}
}
