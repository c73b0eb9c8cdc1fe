/*
 * Lets a medal report the end of its animation: when its animator state exits, PopupBingoGameEnd
 * is told which medal finished.
 */
using UnityEngine;

public class AnimMedalBehaviour : StateMachineBehaviour {

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject goMedal = animator.gameObject;
        // The popup component must sit exactly two levels above the medal, or this lookup fails.
        Transform transCenterObj = goMedal.transform.parent.parent;

        PopupBingoGameEnd comp = transCenterObj.GetComponent<PopupBingoGameEnd>();

        comp.OnMedalAnimationFinished(goMedal);
    }
}
