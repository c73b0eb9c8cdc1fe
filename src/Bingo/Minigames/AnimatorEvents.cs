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
		private int finishedCycles;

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
				finishedCycles = 0;
			}

			// The whole part counts completed cycles, so looping states also report each cycle.
			float normalizedTime = animator.GetCurrentAnimatorStateInfo(layer).normalizedTime;
			int completedCycles = Mathf.FloorToInt(normalizedTime);

			// The state was restarted, so count its cycles again.
			if (completedCycles < finishedCycles)
			{
				finishedCycles = completedCycles;
			}

			// This fires once each time a cycle completes.
			if (completedCycles > finishedCycles)
			{
				finishedCycles = completedCycles;
				OnAnimationFinished(currentStateHash);
			}
		}

		public Animator GetAnimator()
		{
			return animator;
		}
	}
}
