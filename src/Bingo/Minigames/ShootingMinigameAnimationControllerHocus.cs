/*
 * Makes each shot pick a random side: Random.Range(0,2) returns 0 or 1, so target 3 plays either
 * "AnimationMiniGameRight3" or "AnimationMiniGameLeft3".
 */
using Spine;
using UnityEngine;

namespace Bingo.Minigames
{
    public class ShootingMinigameAnimationControllerHocus : ShootingMinigameAnimationController
    {
        protected override string GetAnimationName(int posTarget)
        {
            string sideTarget = Random.Range(0,2) == 0 ? "Right" : "Left";
            return string.Format("AnimationMiniGame{0}{1}", sideTarget, posTarget);
        }
    }
}
