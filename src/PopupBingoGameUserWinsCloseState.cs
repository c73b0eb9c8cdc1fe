/*
 * Closes the PopupBingoGameUserWins popup as soon as this animator state is entered.
 */
using UnityEngine;

public class PopupBingoGameUserWinsCloseState : StateMachineBehaviour {

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex){
        // The popup component must be on the animator object's direct parent.
        Transform goGameEnd = animator.gameObject.transform.parent;
        PopupBingoGameUserWins popupbingoGameUserWins = goGameEnd.gameObject.GetComponent<PopupBingoGameUserWins> ();
        popupbingoGameUserWins.Close ();
    }
}
