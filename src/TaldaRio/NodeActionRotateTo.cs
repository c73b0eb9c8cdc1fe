/*
 * Turns a GameObject's z angle to a fixed degree value in world or local space, keeping the other
 * two Euler angles.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionRotateTo : NodeAction {
		private float initialRotation;
		private float finalRotation;
		private float degrees;
		private bool absolut;

		public override void Init(params object[] args) {
			// Arguments are 0 duration, 1 target degrees, 2 world-space flag and 3 interpolator.
			base.Init(args.GetOrDefault(0, 0f), args.GetOrDefault<Interpolator>(3,null));
			degrees = args.GetOrDefault(1, 0f);
			absolut = args.GetOrDefault(2, false);
		}

		protected override void FetchNodeProperties() {
			// The space chosen here is the same as the one written below; absolut reads world
			// and writes world.
			initialRotation = absolut?GameObject.transform.rotation.eulerAngles.z:GameObject.transform.localRotation.eulerAngles.z;
			// The target is used as given, and the start comes from eulerAngles in [0,360). From
			// 10 to -10 the path is 20 degrees, but from 350 to 10 it runs back through 340.
			finalRotation = degrees;
		}

		protected override void PerformActionLogic() {
			// A plain number blend of angles, not a shortest-path turn.
			var r = Interpolator.Eval(initialRotation, finalRotation, Percent);
			if(absolut) {
				GameObject.transform.rotation = Quaternion.Euler(
					GameObject.transform.rotation.eulerAngles.x,
					GameObject.transform.rotation.eulerAngles.y,
					r
				);
			} else {
				GameObject.transform.localRotation = Quaternion.Euler(
					GameObject.transform.localRotation.eulerAngles.x,
					GameObject.transform.localRotation.eulerAngles.y,
					r
				);
			}
		}

		public static NodeActionRotateTo Create(float duration, float degrees, bool absolut = false, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionRotateTo>(duration, degrees, absolut, interpolator);
		}
	}
}
