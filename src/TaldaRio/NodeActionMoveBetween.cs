/*
 * Moves a GameObject between the current positions of two Transforms. Both are read on every step,
 * so the path follows them if they move. The interpolation comes from MoveTo, whose start and
 * target fields are overwritten before each base step.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionMoveBetween : NodeActionMoveTo {
		public Transform StartTransform;
		public Transform EndTransform;

		public override void Init(params object[] args) {
			// Vector3.zero goes in as the base target and is replaced every step. Arguments are 0
			// duration, 1 start, 2 end, 3 world-space flag and 4 interpolator.
			base.Init(args.GetOrDefault(0, 0f), Vector3.zero, args.GetOrDefault(3, false), args.GetOrDefault<Interpolator>(4,null));
			StartTransform = args.GetOrDefault<Transform>(1);
			EndTransform = args.GetOrDefault<Transform>(2);
		}

		public override void Cleanup() {
			StartTransform = null;
			EndTransform = null;
			base.Cleanup();
		}

		protected override void PerformActionLogic() {
			// Storing the positions in the Vector2 fields drops z. The base step keeps the
			// object's own z.
			initialPosition = absolut ? StartTransform.position : StartTransform.localPosition;
			finalPosition = absolut ? EndTransform.position : EndTransform.localPosition;

			base.PerformActionLogic();
		}

		public static NodeActionMoveBetween Create(float duration, Transform startTransform, Transform endTransform, bool absolut = false, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionMoveBetween>(duration, startTransform, endTransform, absolut, interpolator);
		}
	}
}
