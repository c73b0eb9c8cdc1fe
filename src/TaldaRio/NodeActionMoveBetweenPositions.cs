/*
 * Moves a GameObject between two fixed positions. MoveTo's start and target are set before each
 * base step, so the object's own position is not used as the start.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	
public class NodeActionMoveBetweenPositions : NodeActionMoveTo {
	public Vector3 StartPos;
	public Vector3 EndTPos;

	public override void Init(params object[] args) {
		// Arguments are 0 duration, 1 start, 2 end, 3 world-space flag and 4 interpolator. The
		// zero base target is replaced on every step.
		base.Init(args.GetOrDefault(0, 0f), Vector3.zero, args.GetOrDefault(3, false), args.GetOrDefault<Interpolator>(4,null));
		StartPos = args.GetOrDefault(1, Vector3.zero);
		EndTPos = args.GetOrDefault(2, Vector3.zero);
	}

	protected override void PerformActionLogic() {
		// Only x and y survive the Vector2 fields; the z of both positions is dropped.
		initialPosition = StartPos;
		finalPosition = EndTPos;

		base.PerformActionLogic();
	}

	public static NodeActionMoveBetweenPositions Create(float duration, Vector3 startPos, Vector3 endPos, bool absolut = false, Interpolator interpolator = null) {
		return NodeActionFactory.BuildNodeAction<NodeActionMoveBetweenPositions>(duration, startPos, endPos, absolut, interpolator);
	}
}
}
