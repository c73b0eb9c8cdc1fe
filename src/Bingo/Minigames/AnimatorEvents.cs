using UnityEngine;

namespace Bingo.Minigames
{
	[RequireComponent(typeof(Animator))]
	public class AnimatorEvents : MonoBehaviour
	{
		public delegate void StateChangeHandler(int oldState, int newState);
		public delegate void AnimationFinishedHandler(int state);

		public int layer = 0;

		public StateChangeHandler OnStateChange = delegate { };
		public AnimationFinishedHandler OnAnimationFinished = delegate { };

		private Animator animator;
		private int previousStateHash;
		private int currentStateHash;

		protected void Awake()
		{
			animator = GetComponent<Animator>();

			// -1 makes the first Update report a change from -1 to the starting state.
			previousStateHash = currentStateHash = -1;
		}

		protected void Update()
		{
			currentStateHash = animator.GetCurrentAnimatorStateInfo(layer).shortNameHash;

			if (currentStateHash != previousStateHash)
			{
				OnStateChange(previousStateHash, currentStateHash);
				previousStateHash = currentStateHash;
			}

			// The fractional part is taken so looping states also report each cycle.
			float normalizedTime = animator.GetCurrentAnimatorStateInfo(layer).normalizedTime;
			normalizedTime -= Mathf.FloorToInt(normalizedTime);

			// This fires on every frame past 0.99, so a listener can be called more than once per
			// cycle, or never if a frame skips that window.
			if (normalizedTime > 0.99f)
			{
				OnAnimationFinished(currentStateHash);
			}
		}

		public Animator GetAnimator()
		{
			return animator;
		}
	}
}
