/*
 * Exposes one method that plays the assigned Animation component on request.
 */
using UnityEngine;

public class BingoAnimationTrigger : MonoBehaviour {
	public Animation anim;
	public void PlayBingoAnim() {
		anim.Play();
	}
}
