/*
 * Raises a Node's opacity from 0 to 1 over the action's duration. The Node component is taken from
 * the GameObject, and one is added if it is missing.
 */
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionFadeIn : NodeAction {
		private Node node;

		/// <summary>
		/// Does not call base.FetchNodeProperties.
		/// </summary>
		protected override void FetchNodeProperties() {
			node = this.GameObject.GetOrAddComponent<Node>();
		}

		protected override void PerformActionLogic() {
			if(node == null) {
				PSLog.W(CommonLogCategories.NodeActions)(PSLog.Format("NodeActionFadeIn action can only be applied to Nodes!"));
				return;
			}
			node.SetOpacity(Interpolator.Eval(0f, 1f, Percent));
		}

		/// <summary>
		/// Init is not overridden, so the base Init receives duration then interpolator.
		/// </summary>
		public static NodeActionFadeIn Create(float duration, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionFadeIn>(duration, interpolator);
		}

	}

}
