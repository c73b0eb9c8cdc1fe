/*
 * Lowers a Node's opacity from 1 to 0 over the action's duration. The Node component is taken from
 * the GameObject, and one is added if it is missing.
 */
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionFadeOut : NodeAction {

		private Node node;

		protected override void FetchNodeProperties() {
			node = this.GameObject.GetOrAddComponent<Node>();
		}

		protected override void PerformActionLogic() {
			if(node == null) {
				PSLog.W(CommonLogCategories.NodeActions)(PSLog.Format("NodeActionFadeOut action can only be applied to Nodes!"));
				return;
			}
			// Subtracts the eased 0-to-1 value from 1. If Eval returns 0.25, the opacity is 0.75.
			node.SetOpacity(1-Interpolator.Eval(0f, 1f, Percent));
		}

		public static NodeActionFadeOut Create(float duration, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionFadeOut>(duration, interpolator);
		}
	}
}
