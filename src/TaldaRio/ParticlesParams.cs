/*
 * Settings asset that ParticlesBehavior reads to configure a particle system and its optional
 * movement toward a destination. Serialized fields hold tuning values. Non-serialized fields carry
 * runtime references that code sets.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio
{
	[System.Serializable]
	public class ParticlesParams : ScrtiptableAsset<ParticlesParams>
	{
		[SerializeField]
		public bool executeOnStart = true;

		[SerializeField]
		public int maxParticles = 1000;
		[SerializeField]
		public float duration = 5f;
		[SerializeField]
		public float lifeTime = 5f;
		/// <summary>
		/// Movement runs only when this is positive and a destination resolves.
		/// </summary>
		[SerializeField]
		public float moveDuration = 5f;
		[SerializeField]
		public float rateOverTime = 50f;
		[SerializeField]
		public bool loop = false;
		[SerializeField]
		public bool destroyOnFinish = false;

		[SerializeField]
		public bool moveGameObject = false;
		/// <summary>
		/// Index into Interpolator.GetInterpolatorTypeNames. It is resolved to an interpolator when
		/// the behavior starts.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		public int interpolatorIdx = 0;
		/// <summary>
		/// At 0, particles do not move even during the movement phase.
		/// </summary>
		[SerializeField]
		public float moveSpeed = 0f;
		[SerializeField]
		public float moveDelayTime = 0f;
		[SerializeField]
		public string destinationObjectName = null;
		/// <summary>
		/// Runtime-only. destinationObject is cached here after a name lookup, so every holder of
		/// this instance sees it.
		/// </summary>
		[System.NonSerialized]
		public GameObject destinationParent;
		[System.NonSerialized]
		public GameObject destinationObject;
		[System.NonSerialized]
		public Interpolator interpolator;
	}
}
