// Stands in for spine-unity's SkeletonRenderer, SkeletonAnimation and SkeletonDataAsset: the skeleton component whose animation state moves on every frame.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject { }

	public class SkeletonRenderer : MonoBehaviour
	{
		Skeleton skeleton;

		public Skeleton Skeleton { get { Initialize(); return skeleton; } }

		public virtual void Initialize() { if (skeleton == null) skeleton = new Skeleton(); }

		protected virtual void Awake() { Initialize(); }
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		public AnimationState state;

		public AnimationState AnimationState { get { Initialize(); return state; } }

		public override void Initialize()
		{
			base.Initialize();
			// A copied component starts with its own state, as state is not serialized in Unity.
			if (state == null || !ReferenceEquals(state.owner, this)) state = new AnimationState { owner = this };
		}

		protected virtual void Update() { if (state != null) state.Update(Time.deltaTime); }
	}
}
