/*
 * Moves a GameObject along a spline over the action's duration. Eased progress is mapped into a
 * parameter window on the curve. The object can optionally turn to face the spline's direction at
 * that point.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio {
	
public class NodeActionFollowSpline : NodeAction {
	public BSpline Spline;
	public bool LookAt;

	public float StartTime;
	public float EndTime;

	public float CurrentTime;

	/// <summary>
	/// The base always receives a null interpolator. Arguments are 0 duration, 1 spline, 2 look-at
	/// flag, 3 start parameter (default 0) and 4 end parameter (default 1).
	/// </summary>
	public override void Init(params object[] args) {
		base.Init(args.GetOrDefault(0, 0f), null);
		Spline   = args.GetOrDefault<BSpline>(1, null);
		LookAt   = args.GetOrDefault<bool>(2, false);
		StartTime = args.GetOrDefault<float>(3, 0f);
		EndTime   = args.GetOrDefault<float>(4, 1f);
	}

	/// <summary>
	/// Drops the spline reference before the base cleanup.
	/// </summary>
	public override void Cleanup() {
		Spline = null;
		base.Cleanup();
	}

	protected override void PerformActionLogic() {
		// The bool test skips the whole step when no spline is set.
		if(Spline) {
			// Eases Percent first, then maps it into the StartTime to EndTime window. With 0.2 and
			// 0.6 and an eased value of 0.5, CurrentTime is 0.4.
			CurrentTime = Mathf.Lerp(StartTime, EndTime, Interpolator.Eval(Percent));
			var pos = Spline.GetPoint(CurrentTime);
			this.GameObject.transform.position = pos;

			if(LookAt) {
				// Faces a point one direction vector ahead of the new position.
				this.GameObject.transform.LookAt2D(pos + Spline.GetDirection(CurrentTime));
			}
		}
	}

	public static NodeActionFollowSpline Create(float duration, BSpline spline, bool lookAt = false, float startTime = 0f, float endTime = 1f) {
		return NodeActionFactory.BuildNodeAction<NodeActionFollowSpline>(duration, spline, lookAt, startTime, endTime);
	}
}
}
