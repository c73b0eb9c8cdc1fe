/*
 * Moves a GameObject to a fixed x,y target from its fetched position, in world or local space, and
 * keeps its z unchanged. Its fields are protected so subclasses can replace the start and target
 * before calling this step.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionMoveTo : NodeAction {
		/// <summary>
		/// Vector2 fields, so the z of the fetched position is not stored.
		/// </summary>
		protected Vector2 initialPosition;
		protected Vector2 finalPosition;
		protected bool absolut;

		/// <summary>
		/// Arguments are 0 duration, 1 target, 2 world-space flag and 3 interpolator.
		/// </summary>
		public override void Init(params object[] args) {
			base.Init(args.GetOrDefault(0, 0f), args.GetOrDefault<Interpolator>(3,null));
			finalPosition = args.GetOrDefault(1, Vector2.zero);
			absolut = args.GetOrDefault(2, false);
		}

		protected override void FetchNodeProperties() {
			// Reads world or local position to match the space that PerformActionLogic writes.
			initialPosition = absolut?GameObject.transform.position:GameObject.transform.localPosition;
		}

		protected override void PerformActionLogic() {
			var x = Interpolator.Eval(initialPosition.x, finalPosition.x, Percent);
			var y = Interpolator.Eval(initialPosition.y, finalPosition.y, Percent);

			// z is read back from the transform on each step, so only x and y change.
			if (absolut) {
				GameObject.transform.position = new Vector3 {
					x = x,
					y = y,
					z = GameObject.transform.position.z
				};
			} else {
				GameObject.transform.localPosition = new Vector3 {
					x = x,
					y = y,
					z = GameObject.transform.localPosition.z
				};
			}
		}

		public static NodeActionMoveTo Create(float duration, Vector2 position, bool absolut = false, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionMoveTo>(duration, position, absolut, interpolator);
		}
	}
}
