using UnityEngine;

namespace TaldaRio.Bingo
{
	/// <summary>
	/// Particles that fly: StartParticles plays the particle systems below it and moves the object
	/// to Target over Duration; ResetPosition stops and puts it back where it started.
	/// </summary>
	public class MoveParticles : Node
	{
		public Transform Target;
		public float Duration = 0.5f;

		public void StartParticles()
		{
			foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
			{
				particles.Play();
			}
			if (Target != null)
			{
				RunAction(NodeActionMoveTo.Create(Duration, Target.position, true));
			}
		}

		public void ResetPosition()
		{
			StopAllActions();
			transform.localPosition = InitialPosition3;
		}
	}
}
