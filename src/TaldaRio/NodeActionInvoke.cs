/*
 * Calls a stored delegate and ends at once, with a duration of 0.
 */
using System;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionInvoke : NodeAction {

		private Action func;

		public override void Init(params object[] args) {
			base.Init(0);
			func = args.GetOrDefault<Action>(0);
		}

		public override void Cleanup() {
			func = null;
			base.Cleanup();
		}

		/// <summary>
		/// End follows the call, so the action finishes on the same step that runs the delegate.
		/// </summary>
		protected override void PerformActionLogic()  {
			func();
			End();
		}

		public static NodeActionInvoke Create(Action func) {
			return NodeActionFactory.BuildNodeAction<NodeActionInvoke>(func);
		}
	}
}
