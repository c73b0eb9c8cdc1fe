/*
 * Moves a GameObject by a fixed offset from the position it has when properties are fetched, in
 * world or local space. All three axes are interpolated. The start and target are re-fetched on
 * each run, so repeated runs keep moving on from where the last one ended.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionMoveBy : NodeAction {
		private Vector3 initialPosition;
		private Vector3 finalPosition;
		private Vector3 distance;
		private bool absolut;

		/// <summary>
		/// Arguments are 0 duration, 1 offset, 2 world-space flag and 3 interpolator.
		/// </summary>
		public override void Init(params object[] args) {
			base.Init(args.GetOrDefault(0, 0f), args.GetOrDefault<Interpolator>(3,null));
			distance = args.GetOrDefault(1, Vector3.zero);
			absolut = args.GetOrDefault(2, false);
		}

		/// <summary>
		/// The target is the start plus the offset: from (1,2,0) with offset (3,0,0), it is
		/// (4,2,0). The base fetch is not called.
		/// </summary>
		protected override void FetchNodeProperties() {
			initialPosition = absolut?GameObject.transform.position:GameObject.transform.localPosition;
			finalPosition = new Vector3(
				initialPosition.x+distance.x,
				initialPosition.y+distance.y,
				initialPosition.z+distance.z
			);
		}

		/// <summary>
		/// Clearing propsFetched before base.Run makes this run fetch a fresh start and target.
		/// </summary>
		public override void Run() {
			propsFetched = false;
			base.Run();
		}

		protected override void PerformActionLogic() {
			var x = Interpolator.Eval(initialPosition.x, finalPosition.x, Percent);
			var y = Interpolator.Eval(initialPosition.y, finalPosition.y, Percent);
			var z = Interpolator.Eval(initialPosition.z, finalPosition.z, Percent);
			
			// Unlike MoveTo, z is interpolated here instead of kept.
			if (absolut) {
				GameObject.transform.position = new Vector3 {
					x = x,
					y = y,
					z = z
				};
			} else {
				GameObject.transform.localPosition = new Vector3 {
					x = x,
					y = y,
					z = z
				};
			}
		}

		public static NodeActionMoveBy Create(float duration, Vector3 position, bool absolut = false, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionMoveBy>(duration, position, absolut, interpolator);
		}
	}
}
