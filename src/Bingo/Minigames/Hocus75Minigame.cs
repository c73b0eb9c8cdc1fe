/*
 * A shooting minigame variant whose only addition to the base animation handling is showing the
 * reward on "ShowReward".
 */
using Bingo;
using UnityEngine;

namespace  Bingo.Minigames
{
	public class Hocus75Minigame : ShootingMinigame
	{
		protected override void OnAnimationEvent(string eventName, int currentTarget)
		{
			base.OnAnimationEvent(eventName, currentTarget);
			
			switch (eventName)
			{
			case "ShowReward":
				ui.SetRewardVisible(true);
				break;
			}
		}
	}
}
