/*
 * Moves a GameObject toward a target along only the chosen axes, in world or local space. An axis
 * that is left off keeps whatever value the transform holds at each step. The start is captured
 * when properties are fetched.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionMoveToAxis : NodeAction {
		private Vector2 initialPosition;
		private Vector2 finalPosition;
		private bool absolut;

		private bool xAxis;
		private bool yAxis;

		/// <summary>
		/// Arguments are 0 duration, 1 target, 2 move-x flag, 3 move-y flag, 4 world-space flag and
		/// 5 interpolator.
		/// </summary>
		public override void Init(params object[] args) {
			base.Init(args.GetOrDefault(0, 0f), args.GetOrDefault<Interpolator>(5,null));
			finalPosition = args.GetOrDefault(1, Vector2.zero);
			xAxis = args.GetOrDefault(2, false);
			yAxis = args.GetOrDefault(3, false);
			absolut = args.GetOrDefault(4, false);
		}

		protected override void FetchNodeProperties() {
			initialPosition = absolut?GameObject.transform.position:GameObject.transform.localPosition;
		}

		protected override void PerformActionLogic() {
			// Reads the current position on each step, so unselected axes keep live values. With
			// only xAxis set and target (5,9) from (1,2), x goes from 1 to 5 while y stays 2
			// unless something else moves it.
			var pos = absolut?GameObject.transform.position:GameObject.transform.localPosition;
			var x = xAxis ? Interpolator.Eval(initialPosition.x, finalPosition.x, Percent) : pos.x;
			var y = yAxis ? Interpolator.Eval(initialPosition.y, finalPosition.y, Percent) : pos.y;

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

		public static NodeActionMoveToAxis Create(float duration, Vector2 position, bool xAxis, bool yAxis, bool absolut = false, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionMoveToAxis>(duration, position, xAxis, yAxis, absolut, interpolator);
		}
	}
}
