/*
 * Multiplies a GameObject's local x and y scale by given factors over the action's duration,
 * starting from the scale at each run. The factors are kept apart from the target so that each
 * fetch can rebuild the target from the current scale.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionScaleBy : NodeAction {
		private float initialScaleX;
		private float initialScaleY;
		private float finalScaleX;
		private float finalScaleY;
		private float factorX;
		private float factorY;

		public override void Init(params object[] args) {
			base.Init(args.GetOrDefault(0, 0f));
			// Exactly two arguments mean one uniform factor. Otherwise indexes 1 and 2 are the x
			// and y factors, each defaulting to 1.
			if(args.Length == 2) {
				finalScaleX = args.GetOrDefault(1, 1f);
				finalScaleY = finalScaleX;
			} else {
				finalScaleX = args.GetOrDefault(1, 1f);
				finalScaleY = args.GetOrDefault(2, 1f);
			}
			// The finalScale fields hold the raw factors only until the fetch replaces them with
			// products.
			factorX = finalScaleX;
			factorY = finalScaleY;
		}

		protected override void FetchNodeProperties() {
			initialScaleX = GameObject.transform.localScale.x;
			initialScaleY = GameObject.transform.localScale.y;
			// The target scale is the scale at each fetch times the stored factors,
			// so a repeat with factor 2 from scale 1 goes 1 to 2, then 2 to 4.
			finalScaleX = initialScaleX*factorX;
			finalScaleY = initialScaleY*factorY;
		}


		public override void Run() {
			// Clearing propsFetched makes each run re-read the scale and recompute the target.
			propsFetched = false;
			base.Run();
		}

		protected override void PerformActionLogic() {
			var x = Interpolator.Eval(initialScaleX, finalScaleX, Percent);
			var y = Interpolator.Eval(initialScaleY, finalScaleY, Percent);

			// A Vector2 converts to a Vector3 with z 0, so the z scale becomes 0.
			GameObject.transform.localScale = new Vector2(x,y);
		}

		public static NodeActionScaleBy Create(float duration, float scaleX, float scaleY) {
			return NodeActionFactory.BuildNodeAction<NodeActionScaleBy>(duration, scaleX, scaleY);
		}
		
		public static NodeActionScaleBy Create(float duration, float scale) {
			return NodeActionFactory.BuildNodeAction<NodeActionScaleBy>(duration, scale);
		}
	}
}
