/*
 * Rotates a GameObject about z by a fixed number of degrees in local space. It starts from the
 * angle read at the start of each run and keeps the x and y Euler angles.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionRotateBy : NodeAction {
		private float initialRotation;
		private float finalRotation;
		private float degrees;

		public override void Init(params object[] args) {
			base.Init(args.GetOrDefault(0, 0f), args.GetOrDefault<Interpolator>(2,null));
			degrees = args.GetOrDefault(1, 0f);
		}

		/// <summary>
		/// From 350 with 20 degrees the target is 370, so the turn passes through 360 instead of
		/// going back to 10.
		/// </summary>
		protected override void FetchNodeProperties() {
			initialRotation = GameObject.transform.localRotation.eulerAngles.z;
			finalRotation = initialRotation+degrees;
		}

		/// <summary>
		/// Clearing propsFetched makes each run take a fresh start angle.
		/// </summary>
		public override void Run() {
			propsFetched = false;
			base.Run();
		}

		protected override void PerformActionLogic() {
			var r = Interpolator.Eval(initialRotation, finalRotation, Percent);
			GameObject.transform.localRotation = Quaternion.Euler(
				GameObject.transform.localRotation.eulerAngles.x,
				GameObject.transform.localRotation.eulerAngles.y,
				r
			);
		}

		public static NodeActionRotateBy Create(float duration, float degrees, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionRotateBy>(duration, degrees, interpolator);
		}
	}
}
