/*
 * Rotates a GameObject to a target quaternion in world or local space. It blends from the fetched
 * rotation by the eased progress, using Lerp or Slerp.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionRotateToQuat : NodeAction {
		private Quaternion initialRotation;
		private Quaternion targetRotation;
		private bool absolut;
		private bool slerp;
		
		public override void Init(params object[] args) {
			// Arguments are 0 duration, 1 target rotation, 2 world-space flag, 3 slerp flag and 4
			// interpolator.
			base.Init(args.GetOrDefault(0, 0f), args.GetOrDefault<Interpolator>(4,null));
			targetRotation = args.GetOrDefault<Quaternion>(1);
			absolut = args.GetOrDefault(2, false);
			slerp = args.GetOrDefault(3, false);
		}

		protected override void FetchNodeProperties() {
			initialRotation = !absolut
				? GameObject.transform.localRotation
				: GameObject.transform.rotation;
		}

		protected override void PerformActionLogic() {
			// Eval(0,1,Percent) turns progress into a blend weight. Unity's Quaternion.Lerp and
			// Slerp clamp it to [0,1], so an overshooting curve does not overshoot the rotation.
			// Slerp turns at a constant angular speed.
			var t = (!slerp)
				? Quaternion.Lerp(initialRotation, targetRotation, Interpolator.Eval(0, 1, Percent))
				: Quaternion.Slerp(initialRotation, targetRotation, Interpolator.Eval(0, 1, Percent));

			// Writes to the same space the start rotation was read from.
			if(absolut) {
				GameObject.transform.rotation = t;
			} else {
				GameObject.transform.localRotation = t;
			}
		}


		public static NodeActionRotateToQuat Create(float duration, Quaternion targetRotation, bool absolut = false, bool slerp = false, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionRotateToQuat>(duration, targetRotation, absolut, slerp, interpolator);
		}
	}
}
