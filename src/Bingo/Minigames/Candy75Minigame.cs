/*
 * A shooting minigame variant that, after the base handling, plays the fire sound for the current
 * target on "Fire", shows the reward on "ShowReward" and plays the idle sound on "Idle".
 */
using Bingo;
using Bingo.SFX;
using UnityEngine;

namespace Bingo.Minigames
{
	public class Candy75Minigame : ShootingMinigame
	{
		protected override void OnAnimationEvent(string eventName, int currentTarget)
		{
			base.OnAnimationEvent(eventName, currentTarget);

			switch (eventName)
			{
			case "Fire":
				gameClient.Shouter.Shout (MinigameSFXKeys.FIRE, currentTarget);
				break;
			case "ShowReward":
				ui.SetRewardVisible(true);
				break;
			case "Idle":
				gameClient.Shouter.Shout (MinigameSFXKeys.IDLE);
				break;
			} 
		}
	}
}
