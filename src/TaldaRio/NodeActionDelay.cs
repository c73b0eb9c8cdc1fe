/*
 * Runs for a given duration without changing anything, since its per-step logic is empty.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionDelay : NodeAction {
		/// <summary>
		/// Reads only argument 0, the duration, which defaults to 0.
		/// </summary>
		public override void Init(params object[] args) {
			base.Init(args.GetOrDefault(0, 0f));
		}

		protected override void PerformActionLogic()  {
		}

		public static NodeActionDelay Create(float duration) {
			return NodeActionFactory.BuildNodeAction<NodeActionDelay>(duration);
		}
	}
}
